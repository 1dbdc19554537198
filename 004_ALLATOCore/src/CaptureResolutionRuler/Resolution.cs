/*
 * Resolution in pixels per unit length: the ruler's pixel length divided by the user length
 * converted to the resolution unit, then rounded per DecimalLimits.
 */
using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class Resolution {
		public Resolution(double argLengthInPixels, [NotNull] UserLength argUserLength, LengthUnit argUnit) {
			// A zero user length gives a resolution of 0 instead of dividing by zero. For example,
			// 300 px over 2 in gives 150 px/in.
			if (Math.Abs(argUserLength.Value - 0) < Double.Epsilon)
				Value = 0;
			else {
				Value = argLengthInPixels / UnitConverter.GetLength(argUserLength.Value,
					argUserLength.Unit, argUnit);
				int allowedNumbersOfDecimalsForResolution = argUnit.GetAllowedNumbersOfDecimalsForResolution();
				Value = Math.Round(Value, allowedNumbersOfDecimalsForResolution);
			}

			Unit = argUnit;
		}

		public double Value { get; }
		public LengthUnit Unit { get; }
	}
}
