using ImgCore;
using System;
using System.Linq;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    /// <summary>
    /// Implements the <see cref="ILuminosityParameterBuilder"/> to allow users to build up
    /// a new <see cref="LuminosityParameter"/>
    /// </summary>
    public class LuminosityParameterBuilder : ILuminosityParameterBuilder
    {
		/// <summary>
		/// Shadow range
		/// </summary>
		private double m_shadow;

		/// <summary>
		/// Shadow fall off
		/// </summary>
		private double m_shadowFallOff;

		/// <summary>
		/// Highlight range
		/// </summary>
		private double m_highlight;

		/// <summary>
		/// Hightlight fall off
		/// </summary>
		private double m_highlightFallOff;

		/// <summary>
		/// Initializes a new instance of the <see cref="LuminosityParameterBuilder"/> class
		/// </summary>
		public LuminosityParameterBuilder()
		{
			// The defaults already satisfy 0 <= shadow falloff <= shadow <= highlight <= highlight
			// falloff <= 255.
			m_shadow = LuminosityConstants.DEFAULT_SHADOW;
			m_shadowFallOff = LuminosityConstants.DEFAULT_SHADOW_FALLOFF;
			m_highlight = LuminosityConstants.DEFAULT_HIGHLIGHT;
			m_highlightFallOff = LuminosityConstants.DEFAULT_HIGHLIGHT_FALLOFF;
			Softness = LuminosityConstants.DEFAULT_SOFTNESS;
			Sensitivity = LuminosityConstants.DEFAULT_SENSITIVITY;
			InvertRange = LuminosityConstants.DEFAULT_INVERT_RANGE;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LuminosityParameterBuilder"/> class based
		/// on an initial parameter
		/// </summary>
		/// <param name="argInitialParameter">Initial luminosity parameter</param>
		public LuminosityParameterBuilder(IC_MaskRangeParametersLuma argInitialParameter)
		{
			// Copied without clipping, so an out-of-order input stays out of order until a setter
			// or Set method runs.
			m_shadow = argInitialParameter.RangeLo;
			m_shadowFallOff = argInitialParameter.FalloffLo;
			m_highlight = argInitialParameter.RangeHi;
			m_highlightFallOff = argInitialParameter.FalloffHi;
			Sensitivity = argInitialParameter.Sensitivity;
			Softness = argInitialParameter.Radius;
			InvertRange = argInitialParameter.Invert;
		}

		/// <summary>
		/// Gets or sets the sensitivity of the luminosity parameter
		/// </summary>
		public double Sensitivity { get; set; }

		/// <summary>
		/// Gets or sets the softness of the luminosity parameter
		/// </summary>
		public double Softness { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the luminosity parameter's range is inverted
		/// </summary>
		public bool InvertRange { get; set; }

		/// <summary>
		/// Gets or sets the shadow range
		/// </summary>
		public double Shadow
		{
			get { return m_shadow; }
			set
			{
				// Each setter clamps between its current neighbours and never moves them. With
				// Highlight at 235, setting Shadow to 240 stores 235.
				var normalized = Clip(m_shadowFallOff, m_highlight, value);
				if (normalized != m_shadow)
				{
					m_shadow = normalized;
				}
			}
		}

		/// <summary>
		/// Gets or sets the shadow falloff
		/// </summary>
		public double ShadowFalloff
		{
			get { return m_shadowFallOff; }
			set
			{
				// Bounded by 0 and the current Shadow, so raising the falloff above Shadow needs
				// SetShadows.
				var normalized = Clip(LuminosityConstants.MIN, m_shadow, value);
				if (normalized != m_shadowFallOff)
				{
					m_shadowFallOff = normalized;
				}
			}
		}

		/// <summary>
		/// Gets or sets the highlight range
		/// </summary>
		public double Highlight
		{
			get { return m_highlight; }
			set
			{
				var normalized = Clip(m_shadow, m_highlightFallOff, value);
				if (normalized != m_highlight)
				{
					m_highlight = normalized;
				}
			}
		}

		/// <summary>
		/// Gets or sets the highlight range's falloff
		/// </summary>
		public double HighlightFalloff
		{
			get { return m_highlightFallOff; }
			set
			{
				// Capped at 255 and floored at the current Highlight.
				var normalized = Clip(m_highlight, LuminosityConstants.MAX, value);
				if (normalized != m_highlightFallOff)
				{
					m_highlightFallOff = normalized;
				}
			}
		}

		/// <summary>
		/// Sets values for the <see cref="m_shadow"/> and <see cref="m_shadowFallOff"/> fields
		/// </summary>
		/// <param name="argRange">Value to set for <see cref="m_shadow"/></param>
		/// <param name="argFalloff">Value to set for <see cref="m_shadowFallOff"/></param>
		public void SetShadows(double argRange, double argFalloff)
		{
			// The falloff is clipped first, against the new range or Highlight if that is lower.
			// The range is then clipped against that falloff, so both can move in one call. From
			// the defaults, SetShadows(50, 30) stores 30 and 50, whereas setting ShadowFalloff to
			// 30 alone would stop at 20.
			m_shadowFallOff = Clip(LuminosityConstants.MIN, Math.Min(argRange, Highlight), argFalloff);
			m_shadow = Clip(m_shadowFallOff, Highlight, argRange);
		}

		/// <summary>
		/// Sets values for the <see cref="m_highlight"/> and <see cref="m_highlightFallOff"/> fields
		/// </summary>
		/// <param name="argRange">Value to set for <see cref="m_highlight"/></param>
		/// <param name="argFalloff">Value to set for <see cref="m_highlightFallOff"/></param>
		public void SetHighlights(double argRange, double argFalloff)
		{
			// Same order, mirrored. The falloff is clipped to at least the new range, or Shadow if
			// that is higher. The range is then clipped between Shadow and that falloff.
			m_highlightFallOff = Clip(
				Math.Max(argRange, Shadow),
				LuminosityConstants.MAX,
				argFalloff);
			m_highlight = Clip(Shadow, m_highlightFallOff, argRange);
		}

		/// <summary>
		/// Sets values for all of the  <see cref="ILuminosityParameterBuilder"/> fields
		/// </summary>
		/// <param name="argShadowRange">Value to set for the <see cref="m_shadow"/></param>
		/// <param name="argShadowFalloff">Value to set for the <see cref="m_shadowFallOff"/></param>
		/// <param name="argHighlightRange">Value to set for the <see cref="m_highlight"/></param>
		/// <param name="argHighlightFalloff">Value to set for the <see cref="m_highlightFallOff"/></param>
		public void SetAllRangeProperties(
			double argShadowRange,
			double argShadowFalloff,
			double argHighlightRange,
			double argHighlightFalloff)
		{
			// Bounds come from the arguments rather than the current values, so a whole new range
			// can replace the old one even when the two do not overlap. For example, from the
			// defaults, (240, 230, 250, 255) stores 230, 240, 250 and 255.
			m_shadowFallOff = Clip(LuminosityConstants.MIN, argShadowRange, argShadowFalloff);
			m_shadow = Clip(m_shadowFallOff, argHighlightRange, argShadowRange);
			m_highlightFallOff = Clip(argHighlightRange, LuminosityConstants.MAX, argHighlightFalloff);
			m_highlight = Clip(m_shadow, m_highlightFallOff, argHighlightRange);
		}

		/// <summary>
		/// Creates a <see cref="LuminosityParameter"/> based on the <see cref="m_shadow"/>, <see cref="m_shadowFallOff"/>,
		/// <see cref="m_highlight"/>, <see cref="m_highlightFallOff"/>, <see cref="Softness"/>,
		/// <see cref="Sensitivity"/>, and <see cref="InvertRange"/> fields
		/// </summary>
		/// <returns>
		/// Returns a new <see cref="LuminosityParameter"/> built with the <see cref="m_shadow"/>,
		/// <see cref="m_shadowFallOff"/>, <see cref="m_highlight"/>, <see cref="m_highlightFallOff"/>, <see cref="Softness"/>,
		/// <see cref="Sensitivity"/>, and <see cref="InvertRange"/>  present on this object
		/// </returns>
		public LuminosityParameter Create()
		{
			return new LuminosityParameter(
				m_shadow,
				m_shadowFallOff,
				m_highlight,
				m_highlightFallOff,
				Softness,
				Sensitivity,
				InvertRange);
		}

		/// <summary>
		/// Used to ensure the the provided value falls within the provided minimum and maximum bounds.
		/// </summary>
		/// <param name="argMin">Minimum that the value should be allowed to take</param>
		/// <param name="argMax">Maximum that the value should be allowed to take</param>
		/// <param name="argValue">Value to test against the bounds</param>
		private double Clip(double argMin, double argMax, double argValue)
		{
			// Both bounds are forced into 0..255 first, so Clip(-10, 300, 280) returns 255.
			var maxPrime = Math.Max(Math.Min(LuminosityConstants.MAX, argMax), LuminosityConstants.MIN);
			var minPrime = Math.Min(Math.Max(LuminosityConstants.MIN, argMin), LuminosityConstants.MAX);

			// The minimum is tested first, so when the bounds cross, a value at or below the
			// minimum gets the minimum.
			if (argValue <= minPrime)
			{
				return minPrime;
			}

			if (argValue >= maxPrime)
			{
				return maxPrime;
			}

			return argValue;
		}
    }
}
