/*
 * Converts a length between inches, centimeters and millimeters by switching on the target unit
 * and then on the source unit, using 2.54 cm and 25.4 mm per inch.
 */
using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler {
	public static class UnitConverter {
		[NotNull]
		public static double GetLength([NotNull] this double argCurrentLength, LengthUnit argCurrentUnit,
			LengthUnit argDesiredUnit) {

			// The same unit returns the input unchanged. For example, 5 in to cm gives 12.7, and
			// 12.7 cm back to in gives 5.
			switch (argDesiredUnit) {
				case LengthUnit.Inches:
					switch (argCurrentUnit) {
						case LengthUnit.Inches:
							return argCurrentLength;

						case LengthUnit.Centimeters:
							return argCurrentLength / 2.54;

						case LengthUnit.Millimeters:
							return argCurrentLength / 25.4;

						default:
							// An unknown source unit throws without naming the argument, while an
							// unknown target unit throws from the outer default.
							throw new ArgumentOutOfRangeException();
					}

				case LengthUnit.Centimeters:
					switch (argCurrentUnit) {
						case LengthUnit.Inches:
							return argCurrentLength * 2.54;

						case LengthUnit.Centimeters:
							return argCurrentLength;

						case LengthUnit.Millimeters:
							return argCurrentLength * 0.1;

						default:
							throw new ArgumentOutOfRangeException();
					}

				case LengthUnit.Millimeters:
					switch (argCurrentUnit) {
						case LengthUnit.Inches:
							return argCurrentLength * 25.4;

						case LengthUnit.Centimeters:
							return argCurrentLength * 10;

						case LengthUnit.Millimeters:
							return argCurrentLength;

						default:
							throw new ArgumentOutOfRangeException();
					}

				default:
					throw new ArgumentOutOfRangeException(nameof(argDesiredUnit), argDesiredUnit, null);
			}
		}
	}
}
