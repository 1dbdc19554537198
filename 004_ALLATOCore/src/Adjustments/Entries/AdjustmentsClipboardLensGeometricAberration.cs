/*
 * Copies lens geometric aberration settings and pastes them onto a variant or a style property
 * set. A variant copy takes only the amount; a property-set copy also takes the curve, scale and
 * type when no variant is given, and records for each whether it was copied. Style pastes write
 * the amount plus whichever extra values were copied, while the variant paste sets only the
 * amount. Both paste paths that take a variant require a core image with lens correction support.
 */
using System.Drawing;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardLensGeometricAberration : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// True after the property-set copy, where the amount is pasted only when it was not
		/// default; after a variant copy the amount is always pasted.
		/// </summary>
		private bool copiedFromPropertySet;

		private bool amountDefault;
		private float amount;
		private float scale;
		private SetCropType type;
		private PointF[] m_curve;

		private bool m_curveCopied;
		private bool m_scaleCopied;
		private bool m_typeCopied;

		public AdjustmentsClipboardLensGeometricAberration() : base(" LensGeometricAberration") { }

		public override System.Collections.Generic.IEnumerable<string> AffectedProperties => new[] { "LensGeometricAberrationAmount" };

		public override void Copy(ICoreVariant argV)
		{
			// The extra-value flags are cleared so that a paste after a variant copy writes only
			// the amount.
			copiedFromPropertySet = false;
			m_curveCopied = false;
			m_scaleCopied = false;
			m_typeCopied = false;

			amount	= argV.LensGeometricAberrationAmount;

			// Default here means the variant's settings hold no explicit, non-default amount.
			IsDefaultValue = !argV.Settings.Contains(nameof(ICoreVariant.LensGeometricAberrationAmount), argIncludeDefaults: false);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			copiedFromPropertySet = true;
			m_curveCopied = false;
			m_scaleCopied = false;
			m_typeCopied = false;
			amountDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensGeometricAberrationAmount), out amount);

			// Curve, scale and type are taken only from a stand-alone property set (no variant);
			// otherwise the copied flags stay cleared.
			if (argV == null)
			{
				m_curveCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensGeometricAberrationCurve), out m_curve);
				m_scaleCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensGeometricAberrationScale), out scale);
				m_typeCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensGeometricAberrationType), out type);
			}

			// Default only if the amount is default and none of the curve, scale or type was
			// taken.
			IsDefaultValue = amountDefault && !m_curveCopied && !m_scaleCopied && !m_typeCopied;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			if (!amountDefault || (!copiedFromPropertySet))
				argTargetLayer.SetValue(nameof(ICoreVariant.LensGeometricAberrationAmount), amount);

			if (m_curveCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensGeometricAberrationCurve), m_curve);

			if (m_scaleCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensGeometricAberrationScale), scale);

			if (m_typeCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensGeometricAberrationType), type);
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
					argV.LensGeometricAberrationAmount = amount;
			}
		}
	}
}
