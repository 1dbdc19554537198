/*
 * Checks proposed ruler data against fixed limits: a user length from 0 to 100 inches in any unit,
 * a ruler at least 50 pixels long, and a positive resolution no greater than a per-unit maximum.
 */
using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class RulerValidator {
		private const double c_maxUserLenghtInches = 100;
		private const double c_minRulerLengthPixels = 50;
		private const double c_maxResolutionPixelsPerIn = 10160;
		private const double c_maxResolutionPixelsPerCm = 4000;
		private const double c_maxResolutionPixelsPerMm = 400;

		public bool ValidateLength([NotNull] IRulerData argData) {
			if (argData.Length.Value < 0)
				return false;
			// Converting to inches lets one limit cover every unit; for example, 300 cm is about
			// 118 in and is rejected.
			if (UnitConverter.GetLength(argData.Length.Value, argData.Length.Unit, LengthUnit.Inches) > c_maxUserLenghtInches)
				return false;

			if (argData.Ruler.Length < c_minRulerLengthPixels)
				return false;

			return true;
		}

		public bool ValidateResolution([NotNull] IRulerData argData) {
			if (argData.Resolution.Value <= 0)
				return false;

			if (argData.Ruler.Length < c_minRulerLengthPixels)
				return false;

			// Zero or negative resolutions and short rulers are rejected before the maximum is
			// checked.
			return !IsResolutionTooBig(argData);
		}

		public bool IsResolutionTooBig([NotNull] IRulerData argData) {
			// Unknown units throw ArgumentOutOfRangeException instead of returning false.
			switch (argData.Resolution.Unit) {
				case LengthUnit.Inches:
					return argData.Resolution.Value > c_maxResolutionPixelsPerIn;

				case LengthUnit.Centimeters:
					return argData.Resolution.Value > c_maxResolutionPixelsPerCm;

				case LengthUnit.Millimeters:
					return argData.Resolution.Value > c_maxResolutionPixelsPerMm;

				default:
					throw new ArgumentOutOfRangeException(nameof(argData.Resolution.Unit), argData.Resolution.Unit,
						null);
			}
		}
	}
}
