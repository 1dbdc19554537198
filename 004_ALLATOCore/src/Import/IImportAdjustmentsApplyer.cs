/*
 * Contract for copying all image and variant settings from one image to another under a given undo
 * manager.
 */
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.Import
{
    public interface IImportAdjustmentsApplyer
    {
        void CopyImageSettingsAndVariantSettingsCompletely(UndoManager argUndoManager, ICoreImage argSrcImage, ICoreImage argDestImage);
    }
}
