/*
 * Extension methods that give how many decimals a length or a resolution may keep in each unit.
 * Any other enum value throws.
 */
using System;

namespace ALLATO.Core.CaptureResolutionRuler {
	public static class DecimalLimits {
		/// <summary>
		/// Lengths keep more decimals in larger units: 2 for inches, 1 for centimeters, 0 for
		/// millimeters.
		/// </summary>
		public static int GetAllowedNumbersOfDecimalsForLength(this LengthUnit argUnit) {
			switch (argUnit) {
				case LengthUnit.Inches:
					return 2;

				case LengthUnit.Centimeters:
					return 1;

				case LengthUnit.Millimeters:
					return 0;

				default:
					throw new ArgumentOutOfRangeException(nameof(argUnit), argUnit, null);
			}
		}

		/// <summary>
		/// This is the reverse order of lengths: pixels per inch are rounded to whole numbers, and
		/// pixels per millimeter to 2 decimals.
		/// </summary>
		public static int GetAllowedNumbersOfDecimalsForResolution(this LengthUnit argUnit) {
			switch (argUnit) {
				case LengthUnit.Inches:
					return 0;

				case LengthUnit.Centimeters:
					return 1;

				case LengthUnit.Millimeters:
					return 2;

				default:
					throw new ArgumentOutOfRangeException(nameof(argUnit), argUnit, null);
			}
		}
	}
}
