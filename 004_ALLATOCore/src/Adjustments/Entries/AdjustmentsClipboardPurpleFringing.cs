using ALLATO.ModelEntities;
using ALLATO.Framework;

namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// This is a float clipboard entry for PurpleFringingAmount. It is pasted only to variants that
	/// support lens correction.
	/// </summary>
	public class AdjustmentsClipboardPurpleFringing :
		AdjustmentsClipboardSimpleEntry<float>
	{
		#region Constructor
		public AdjustmentsClipboardPurpleFringing() :
			base("PurpleFringingAmount")
		{
		}
		#endregion

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
			// Check for lens correction support, it must be supported to enable this adjustment

			if (argReadOnlyVariant != null && argReadOnlyVariant.IsLensCorrectionSupported)
				PasteToStylePropertySet(argTargetLayer, false);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			// Check for lens correction support, it must be supported to enable this adjustment

			if (argV != null && argV.IsLensCorrectionSupported)
				base.Paste(argV, argOperation);

		}
	}
}
