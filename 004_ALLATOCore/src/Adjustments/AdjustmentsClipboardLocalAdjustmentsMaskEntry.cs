/*
 * Carries a local adjustments mask as a cloned native mask handle. Copy reads the mask from a
 * property set, or from the variant itself, and clones its handle. The layer collection entry
 * reads CopiedMaskHandle to check compatibility before pasting. Paste sets a mask built from the
 * copied handle, but only when there is no image handle to check or the image reports a match.
 */
using ALLATO.Core.LocalAdjustments;
using System.Collections.Generic;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardLocalAdjustmentsMaskEntry : AdjustmentsClipboardEntry
    {
        public ImgCore.LocalAdjustmentsMaskHandle CopiedMaskHandle { get; private set; }

        public AdjustmentsClipboardLocalAdjustmentsMaskEntry() : base("LocalAdjustmentsMask") {}

        public override IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { "LocalAdjustmentsMask" };
            }
        }

        public override void Copy(ICoreVariant argV)
        {
            Copy(argV, argV);
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // Default until a handle is cloned. A variant without a core image returns early and
            // leaves CopiedMaskHandle as it was.
            IsDefaultValue = true;
            LocalAdjustmentsMask mask = argPs.GetValue<LocalAdjustmentsMask>("LocalAdjustmentsMask");
            if (argV?.CoreImage == null)
                return;

            var handle = mask?.GetHandle();

            if (handle == null)
            {
                CopiedMaskHandle = null;
                return;
            }
            
            // Cloned so the entry holds its own handle apart from the source mask.
            CopiedMaskHandle = handle.Clone();
            IsDefaultValue = false;
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            PasteToStyleLayer(argV, argV, argOperation);
        }

        public override void PasteToStyleLayer(ICoreVariant argVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (CopiedMaskHandle is null)
                return;

            var matchingResult = argVariant?.CoreImage?.Handle?.Handle;
            // With no image handle, as in a style property-set paste, the match check is skipped.
            // A failed match returns silently here, whereas the layer collection throws for it.
            if (!(matchingResult is null) && ImgCore.ImgCoreDll.IC_MaskMatch(matchingResult, CopiedMaskHandle) < 1)
                return;

            if(CopiedMaskHandle.Clone() is null)
                return;

            LocalAdjustmentsMask mask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(CopiedMaskHandle);
            argTargetLayer.SetValue("LocalAdjustmentsMask", mask);
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            PasteToStyleLayer(null, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply);
        }
    }
}
