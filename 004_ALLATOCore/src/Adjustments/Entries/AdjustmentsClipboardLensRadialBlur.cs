/*
 * Copies lens radial blur settings: the amount, and from a stand-alone property set also the
 * radial and transverse curves. Style pastes write the amount and whichever curves were copied,
 * while the variant paste sets only the amount. Both paste paths that take a variant need a core
 * image with lens correction support.
 */
using System.Drawing;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardLensRadialBlur : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// True after the property-set copy, where the amount is pasted only if it is not default;
		/// after a variant copy the amount is always pasted.
		/// </summary>
		private bool copiedFromPropertySet;

		private bool amountDefault;
		private float amount;
		private bool m_curveCopied;
		private PointF[] m_curve;
		private bool m_transverseCurveCopied;
		private PointF[] m_transverseCurve;

		public AdjustmentsClipboardLensRadialBlur() : base("LensRadialBlur") { }

		public override System.Collections.Generic.IEnumerable<string> AffectedProperties => new[] { "LensRadialBlurAmount" };

		public override void Copy(ICoreVariant argV)
		{
			copiedFromPropertySet = false;

			amount = argV.LensRadialBlurAmount;

			IsDefaultValue = !argV.Settings.Contains(nameof(ICoreVariant.LensRadialBlurAmount), argIncludeDefaults: false);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			copiedFromPropertySet = true;
			amountDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensRadialBlurAmount), out amount);

			// With no variant given, both curves are read as well, and each flag is true when its
			// value was not default.
			if (argV == null)
			{
				m_curveCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensRadialBlurRadialCurve), out m_curve);
				m_transverseCurveCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensRadialBlurTransverseCurve), out m_transverseCurve);
			}

			// Default only when the amount is default and neither curve was taken.
			IsDefaultValue = amountDefault && !m_curveCopied && !m_transverseCurveCopied;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			if (!amountDefault || (!copiedFromPropertySet))
				argTargetLayer.SetValue(nameof(ICoreVariant.LensRadialBlurAmount), amount);

			if (m_curveCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensRadialBlurRadialCurve), m_curve);

			if (m_transverseCurveCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensRadialBlurTransverseCurve), m_transverseCurve);
		}

		/// <summary>
		/// Delegates to the stand-alone paste, so copied curves also reach the layer.
		/// </summary>
		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
			if ((argReadOnlyVariant != null) && (argReadOnlyVariant.CoreImage != null)
#pragma warning disable 618
				&& (argReadOnlyVariant.IsLensCorrectionSupported))
#pragma warning restore 618
				PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData: false);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			if ((argV != null) && (argV.CoreImage != null)
#pragma warning disable 618
				&& (argV.IsLensCorrectionSupported))
#pragma warning restore 618
			{
				if (!amountDefault || (!copiedFromPropertySet))
					argV.LensRadialBlurAmount = amount;
			}
		}
	}
}
