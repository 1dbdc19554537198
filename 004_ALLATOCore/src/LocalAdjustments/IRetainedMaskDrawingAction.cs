/*
 * Contract for a retained mask drawing step: drawing it with mask, image and settings handles, and
 * asking whether it is closed.
 */
using ALLATO.Framework;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments {
    interface IRetainedMaskDrawingAction {
        bool Draw(LocalAdjustmentsMaskHandle argHandle, ImageCoreImageHandle argImgHandle, ref IC_MaskDrawParameters argMaskDrawParameters, ref IC_ProcessSettings argProcSetts);

        bool IsClosed();
    }
}
