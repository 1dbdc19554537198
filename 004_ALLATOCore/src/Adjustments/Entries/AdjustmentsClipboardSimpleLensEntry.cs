using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries
{

	/// <summary>
	/// Contains values of the <see cref="IVariantNotSealed.Settings"/> Variant node
	/// for use in <see cref="AdjustmentsClipboard"/> <see cref="Copy(ALLATO.Core.ICoreVariant,ALLATO.ModelEntities.IReadOnlyPropertySet)"/> and paste through
	/// <see cref="PasteToStylePropertySet"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
	/// and <see cref="PasteToStyleLayer"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
	/// operations, and <see cref="Copy(ALLATO.Core.ICoreVariant)"/> and
	/// <see cref="Paste"/> operation.
	/// It is the implementation of <see cref="AdjustmentsClipboardEntry"/>
	/// for properties that can be shared between variants without any additional logic.
	/// </summary>
	/// <typeparam name="T">The type of the entry variable</typeparam>
	public class AdjustmentsClipboardSimpleLensEntry<T> : AdjustmentsClipboardSimpleEntry<T>
	{
		/// <summary>
		/// Only a key is accepted here, so lens entries always use the base class's
		/// local-adjustment support and are never forced unchecked.
		/// </summary>
		public AdjustmentsClipboardSimpleLensEntry( string property ) : base( property ) { }

		public override void Copy( ICoreVariant argV ) => base.Copy( argV );
		public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs ) => base.Copy( argV, argPs );

		public override void PasteToStyleLayer( ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation )
		{
			// Lens values are pasted only when the target image allows lens cast calibration and
			// its variant supports lens correction; a null variant or image skips the paste, and
			// PasteToStylePropertySet is not gated this way.
			if (argReadOnlyVariant?.CoreImage != null && argReadOnlyVariant.CoreImage.IsLensCastCalibrationPossible && argReadOnlyVariant.IsLensCorrectionSupported)
				base.PasteToStyleLayer( argReadOnlyVariant, argTargetLayer, argOperation );
		}

        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation )
        {
			if (argV?.CoreImage != null && argV.CoreImage.IsLensCastCalibrationPossible && argV.IsLensCorrectionSupported)
				base.Paste( argV, argOperation );
		}
	}
}
