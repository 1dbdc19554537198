/*
 * Copies the lens light fall-off amount, and from a stand-alone property set also its curve, then
 * pastes them onto a variant or a style property set. Pasting onto a variant or a style layer
 * requires a core image with lens correction support, and the variant paste sets only the amount.
 */
using System.Drawing;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardLensLightFallOff : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// Set by the property-set copy, after which the amount is pasted only when it is not
		/// default; after a variant copy the amount is always pasted.
		/// </summary>
		private bool copiedFromPropertySet;

		private bool amountDefault;
		private float amount;
		private bool m_curveCopied;
		private PointF[] m_curve;

		public AdjustmentsClipboardLensLightFallOff() : base("LensLightFallOff") { }

		public override System.Collections.Generic.IEnumerable<string> AffectedProperties => new[] { "LensLightFallOffAmount" };

		public override void Copy(ICoreVariant argV)
		{
			copiedFromPropertySet = false;
			amount = argV.LensLightFallOffAmount;

			IsDefaultValue = !argV.Settings.Contains(nameof(ICoreVariant.LensLightFallOffAmount), argIncludeDefaults: false);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			copiedFromPropertySet = true;
			amountDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensLightFallOffAmount), out amount);

			// The curve is read only when no variant is given, that is, from a stand-alone
			// property set.
			if (argV == null)
				m_curveCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensLightFallOffCurve), out m_curve);

			IsDefaultValue = amountDefault && !m_curveCopied;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			if (!amountDefault || (!copiedFromPropertySet))
				argTargetLayer.SetValue(nameof(ICoreVariant.LensLightFallOffAmount), amount);

			// The curve reaches style property sets only; Paste onto a variant never sets it.
			if (m_curveCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensLightFallOffCurve), m_curve);
		}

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
					argV.LensLightFallOffAmount = amount;
			}
		}
	}
}
