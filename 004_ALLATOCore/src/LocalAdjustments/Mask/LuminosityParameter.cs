using ImgCore;
using System;
using System.Linq;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    /// <summary>
    /// Immutable set of luma range slider values. Equality compares them within a small tolerance.
    /// </summary>
    public class LuminosityParameter : IEquatable<LuminosityParameter>
    {
		/// <summary>
		/// Value used to calculate equality without rounding errors
		/// </summary>
		private const double c_epsilon = 0.00001;

		public LuminosityParameter(
			double argShadow,
			double argShadowFallOff,
			double argHighlight,
			double argHighlightFallOff,
			double argSoftness,
			double argSensitivity,
			bool argInvertRange
		)
		{
			Shadow = argShadow;
			ShadowFalloff = argShadowFallOff;
			Highlight = argHighlight;
			HighlightFalloff = argHighlightFallOff;
			Softness = argSoftness;
			Sensitivity = argSensitivity;
			InvertRange = argInvertRange;
		}

		/// <summary>
		/// IsValid requires 0 &lt;= ShadowFalloff &lt;= Shadow &lt;= Highlight &lt;=
		/// HighlightFalloff &lt;= 255, Softness in 0..300 and Sensitivity in 0..100. Each bound is
		/// loosened by c_epsilon.
		/// </summary>
		private double Shadow { get; }

		private double ShadowFalloff { get; }

		private double Highlight { get; }

		private double HighlightFalloff { get; }

		private bool InvertRange { get; }

		private double Softness { get; }

		private double Sensitivity { get; }

		/// <summary>
		/// Determines whether or not the set of sliders describe a valid range
		/// </summary>
		public bool IsValid =>
			IsInRange(ShadowFalloff, Highlight, Shadow) &&
			IsInRange(LuminosityConstants.MIN, Shadow, ShadowFalloff) &&
			IsInRange(Shadow, HighlightFalloff, Highlight) &&
			IsInRange(Highlight, LuminosityConstants.MAX, HighlightFalloff) &&
			IsInRange(0, 300, Softness) &&
			IsInRange(0, 100, Sensitivity);

		public IC_MaskRangeParametersLuma ToIcParameter()
		{
			// Doubles are narrowed to float, and Softness becomes the core Radius.
			return new IC_MaskRangeParametersLuma
			{
				RangeLo = (float)Shadow,
				RangeHi = (float)Highlight,
				FalloffLo = (float)ShadowFalloff,
				FalloffHi = (float)HighlightFalloff,
				Invert = InvertRange,
				Radius = (float)Softness,
				Sensitivity = (float)Sensitivity
			};
		}

		/// <summary>
		/// Implementation of the <see cref="IEquatable{T}"/> interface for this class.
		/// See the documentation for that interface for more information.
		/// </summary>
		/// <param name="argOther">An object used for comparison with <c>this</c> object</param>
		/// <returns>
		/// True if the object values are sufficiently equal, false if otherwise
		/// </returns>
		public bool Equals(LuminosityParameter argOther)
		{
			if (argOther == null)
			{
				return false;
			}

			// Values up to twice c_epsilon apart, 0.00002, count as equal. InvertRange must match
			// exactly.
			return EqualsWithEpsilon(argOther.Shadow, Shadow) &&
				EqualsWithEpsilon(argOther.ShadowFalloff, ShadowFalloff) &&
				EqualsWithEpsilon(argOther.Highlight, Highlight) &&
				EqualsWithEpsilon(argOther.HighlightFalloff, HighlightFalloff) &&
				argOther.InvertRange == InvertRange &&
				EqualsWithEpsilon(argOther.Softness, Softness) &&
				EqualsWithEpsilon(argOther.Sensitivity, Sensitivity);
		}

		/// <summary>
		/// Implementation of the <see cref="IEquatable{T}"/> interface for this class.
		/// See the documentation for that interface for more information.
		/// </summary>
		/// <param name="argObj">An object used for comparison with <c>this</c> object</param>
		/// <returns>
		/// True if the object values are sufficiently equal, false if otherwise
		/// </returns>
		public override bool Equals(object argObj)
		{
			// Any other type, or null, becomes null and compares unequal.
			var other = argObj as LuminosityParameter;
			return Equals(other);
		}

		/// <summary>
		/// Computes a hash code from the parameter values.
		/// </summary>
		public override int GetHashCode()
		{
			// Combines the exact field values by multiply-and-add. Overflow wraps in the default
			// unchecked context.
			var hashCode = 636659540;
			hashCode = hashCode * -1521134295 + Shadow.GetHashCode();
			hashCode = hashCode * -1521134295 + ShadowFalloff.GetHashCode();
			hashCode = hashCode * -1521134295 + Highlight.GetHashCode();
			hashCode = hashCode * -1521134295 + HighlightFalloff.GetHashCode();
			hashCode = hashCode * -1521134295 + InvertRange.GetHashCode();
			hashCode = hashCode * -1521134295 + Sensitivity.GetHashCode();
			hashCode = hashCode * -1521134295 + Softness.GetHashCode();
			return hashCode;
		}

		public override string ToString()
		{
			// Only the range values are shown. The builder defaults print 0->20 235->255.
			return $"{ShadowFalloff}->{Shadow} {Highlight}->{HighlightFalloff}";
		}

		/// <summary>
		/// Performs a simple bounding check to see if the given value falls within the given bounds
		/// </summary>
		/// <param name="argMin">Min value of the bounds</param>
		/// <param name="argMax">Max value of the bounds</param>
		/// <param name="argValue">Value to check for presence inside the bounds</param>
		/// <returns>True if the value falls between the bounds, false otherwise</returns>
		private bool IsInRange(double argMin, double argMax, double argValue)
		{
			// Inclusive at both ends with c_epsilon slack, so 255.000005 still counts as at most
			// 255.
			return argMin - c_epsilon <= argValue && argValue <= argMax + c_epsilon;
		}

		/// <summary>
		/// Compares two values, whereby they are considered equal if they are within some epsilon of each other
		/// </summary>
		/// <param name="argA">First value to compare</param>
		/// <param name="argB">Second value to compare</param>
		/// <returns>True if neither of the values falls outside the epsilon bounds of the other, false otherwise</returns>
		private bool EqualsWithEpsilon(double argA, double argB)
		{
			// The slack is applied twice here, so argB passes if it lies within argA plus or minus
			// 2 * c_epsilon.
			return IsInRange(argA - c_epsilon, argA + c_epsilon, argB);
		}
    }
}
