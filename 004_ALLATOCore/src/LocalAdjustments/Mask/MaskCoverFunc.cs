/*
 * Reads the cover parameters the engine keeps with a mask, and ends interactive mode for repair
 * layer masks by recomputing their arrows. EndMaskInteractiveModeIfNeeded resolves the image
 * handle from the owning image and hands off to EndMaskInteractiveMode. That method checks the
 * mask and then calls MaskArrowOperations.UpdateArrows.
 */
#pragma warning disable 1591    // Disable missing xml comments for public API's
#pragma warning disable 1573    // Disable missing xml comments for function params

using ImgCore;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    internal static class MaskCoverFunc
    {
        /// <summary>
        /// The cover (type and clone/heal positions) the engine keeps with the mask.
        /// </summary>
        internal static IC_MaskCoverParameters GetCoverParameters([NotNull] LocalAdjustmentsMaskHandle argMaskHandle)
        {
            // The native result goes to IcException.ThrowOnError together with the call and method
            // names, and the out struct is returned after that check.
            IcException.ThrowOnError(ImgCoreDll.IC_MaskCoverGet(argMaskHandle, out IC_MaskCoverParameters parameters), nameof(ImgCoreDll.IC_MaskCoverGet), nameof(GetCoverParameters));
            return parameters;
        }

        internal static bool EndMaskInteractiveModeIfNeeded
        (
            [NotNull] ICoreImage argOwningImage,
            [NotNull] LocalAdjustmentsMaskHandle argMaskHandle
        )
        {
            // Non-repair masks need nothing here and count as success.
            if (argMaskHandle.GetMaskType().IsRepairLayerMask())
            {
                // Either the wrapper or its inner handle may be null; both cases become a null
                // image handle and a false result.
                ImageCoreImageHandle imageHandle = argOwningImage.Handle?.Handle;
                if (imageHandle == null)
                {
                    Log.LogLineAndDebugFail("Error: EndMaskInteractiveModeIfNeeded failed because image handle is null");
                    return false;
                }
                return EndMaskInteractiveMode(imageHandle, argMaskHandle);
            }
            return true;
        }

        internal static bool EndMaskInteractiveMode
        (
            [NotNull] ImageCoreImageHandle argImageHandle,
            [NotNull] LocalAdjustmentsMaskHandle argMaskHandle
        )
        {
            // Unlike the method above, this treats a non-repair mask as a failure and returns
            // false.
            if (!argMaskHandle.GetMaskType().IsRepairLayerMask())
            {
                Log.LogLineAndDebugFail("Warning: EndMaskInteractiveMode called for non-repair layer. There is no reason" +
                                        " for this, as this functionality only applies to repair layers.");
                return false;
            }

            if (argMaskHandle.IsInvalid)
            {
                Log.LogLineAndDebugFail("Error: EndMaskInteractiveMode failed because mask handle is invalid");
                return false;
            }

            try
            {
                // Only LocalAdjustmentsMaskException is turned into false; any other exception
                // propagates to the caller.
                MaskArrowOperations.UpdateArrows(argImageHandle, argMaskHandle);
            }
            catch (LocalAdjustmentsMaskException e)
            {
                Log.LogLineAndDebugFail($"Error when {nameof(EndMaskInteractiveMode)}: '{e.Message}'");
                return false;
            }

            return true;
        }
    }
}
