/*
 * Length entered by the user, rounded at construction to the decimals its unit allows; for
 * example, 1.234 cm becomes 1.2.
 */
using System;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class UserLength {
		public double Value { get; }
		public LengthUnit Unit { get; }

		public UserLength(double argValue, LengthUnit argUnit) {
			int allowedNumbersOfDecimalsForLength = argUnit.GetAllowedNumbersOfDecimalsForLength();
			Value = Math.Round(argValue, allowedNumbersOfDecimalsForLength);
			Unit = argUnit;
		}
	}
}
