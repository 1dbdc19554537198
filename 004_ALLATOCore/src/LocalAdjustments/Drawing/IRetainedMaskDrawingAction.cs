using ImgCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    /// <summary>
    /// Retained mask drawing operations that can be applied to a mask through its native handle.
    /// </summary>
    internal interface IRetainedMaskDrawingAction
    {
        /// <summary>
        /// Applies this action to the mask, defined by the given handle.
        /// </summary>
        /// <param name="argHandle">MaskHandle to draw in</param>
        /// <param name="argICProcSett">Processing settings</param>
        /// <returns>True if the operation succeeded, and false otherwise.</returns>
        bool Draw(
            [NotNull]
            LocalAdjustmentsMaskHandle argHandle,
            ref IC_ProcessSettings argICProcSett);
    }
}
