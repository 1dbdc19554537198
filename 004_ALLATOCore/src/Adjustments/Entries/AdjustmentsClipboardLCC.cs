/*
 * Carries a lens cast calibration profile between images and styles: copying keeps a reference to
 * the profile taken from the variant or from a property set, and every paste path does nothing
 * unless a profile was copied. Pastes onto a variant or a style layer also require that the target
 * image allows lens cast calibration and that the profile is compatible with it, while the
 * stand-alone property-set paste writes the profile without those checks.
 */
using ALLATO.Core.Lens;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// A clipboard entry specifically designed to deal with LCC profiles.
	/// </summary>
	public class AdjustmentsClipboardLCC : AdjustmentsClipboardSimpleEntry<bool>
	{
		/// <summary>
		/// Null means nothing was copied, and every paste path then returns early.
		/// </summary>
		private McLCCProfile m_lccData;

		public AdjustmentsClipboardLCC() : base("LCCSideCarInMemory") { }

		public override void Copy(ICoreVariant argV)
		{
			m_lccData = argV.LCCSideCar;
			IsDefaultValue = m_lccData == null;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			// Whatever TryGetValue leaves in the field decides IsDefaultValue, so a missing key
			// counts as default only when the field is left null.
			argPs.TryGetValue("LCCSideCarInMemory", out m_lccData);
			IsDefaultValue = m_lccData == null;
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
#pragma warning disable 618
			if ((argReadOnlyVariant?.CoreImage == null) || !argReadOnlyVariant.CoreImage.IsLensCastCalibrationPossible)
#pragma warning restore 618
				return;

			if (m_lccData == null)
				return;

#pragma warning disable 618
			if (LccManager.IsProfileCompatible(argReadOnlyVariant.CoreImage, m_lccData))
#pragma warning restore 618
				LccManager.ApplyLccidProfileFromImageToStyleLayer(argReadOnlyVariant, argTargetLayer, m_lccData);
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			if (m_lccData == null)
				return;

			argTargetLayer.SetValue("LCCSideCarInMemory", m_lccData);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
#pragma warning disable 618
			if ((argV?.CoreImage == null) || !argV.CoreImage.IsLensCastCalibrationPossible)
#pragma warning restore 618
				return;

			if (m_lccData == null)
				return;

#pragma warning disable 618
			if (LccManager.IsProfileCompatible(argV.CoreImage, m_lccData))
#pragma warning restore 618
				LccManager.ApplyLCCToVariant(argV, argV, m_lccData, false, false);
		}
	}
}
