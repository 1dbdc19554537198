using System;
using ImgCore;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Keeps a clone of the mask taken before refinement, so each refine starts from the original
    /// and RevertMaskToOriginal can restore it.
    /// </summary>
    public class RefineMaskOperation : IRefineMaskOperation
    {
        /// <summary>
        /// The minimum radius value that will be passed to ImgCore function <c>IC_MaskRefine</c>.
        /// </summary>
        public const float RadiusMinimumInclusive = 0;

        /// <summary>
        /// The maximum radius value that will be passed to ImgCore function <c>IC_MaskRefine</c>.
        /// </summary>
        public const float RadiusMaximumInclusive = 300;

        /// <summary>
        /// The image handle and process settings are passed to IC_MaskRefine on every call.
        /// </summary>
        [NotNull] private readonly ImageCoreImageHandle m_imageHandle;
        // Must be non-readonly to be passed ref
        private IC_ProcessSettings m_processSettings;

        [NotNull] private readonly LocalAdjustmentsMask m_inputMask;
        [NotNull] private readonly LocalAdjustmentsMaskHandle m_originalMaskHandleClone;

        private RefineMaskOperation(
            [NotNull] ImageCoreImageHandle argImageHandle,
            ref IC_ProcessSettings argProcessSettings,
            [NotNull] LocalAdjustmentsMask argMask,
            [NotNull] LocalAdjustmentsMaskHandle argOriginalMaskHandleClone)
        {
            this.m_imageHandle = argImageHandle;
            this.m_processSettings = argProcessSettings;
            this.m_inputMask = argMask;
            this.m_originalMaskHandleClone = argOriginalMaskHandleClone;
        }

        /// <summary>
        /// Creates an instance of this class or returns null if it is not possible to create an instance with the provided arguments.
        /// </summary>
        [CanBeNull]
        public static RefineMaskOperation Create([NotNull] ICoreImage argOwningImage,
            ref IC_ProcessSettings argProcessSettings, [NotNull] LocalAdjustmentsMask argMask)
        {
            // Take a copy of the handle of the mask before manipulation
            LocalAdjustmentsMaskHandle clonedMaskHandle = argMask.GetHandle()?.Clone();
            // Null when the mask has no handle; no operation can be built without the original to
            // refine from.
            if (clonedMaskHandle == null)
            {
                return null;
            }

            ImageCoreImageHandle imageHandle = argOwningImage.Handle?.Handle;
            if (imageHandle == null)
            {
                return null;
            }

            return new RefineMaskOperation(imageHandle, ref argProcessSettings, argMask, clonedMaskHandle);
        }

        public static bool IsValidRadius(float argRadius)
        {
            // The NaN check is needed because comparisons with NaN are false, and it keeps NaN out
            // of the native call.
            return argRadius >= RadiusMinimumInclusive
                   && argRadius <= RadiusMaximumInclusive
                   && !float.IsNaN(argRadius);
        }

        /// <summary>
        /// Executes the refinement of the mask using the provided radius.
        /// </summary>
        /// <param name="argRadius">
        /// The radius parameter for the underlying ImgCore function <c>IC_MaskRefine</c>.
        /// Must be within the bounds of <see cref="RadiusMinimumInclusive"/> and <see cref="RadiusMaximumInclusive"/>.
        /// </param>
        /// <returns>True if the operation was successful, otherwise false.</returns>
        public bool RefineMask(float argRadius)
        {
            if (!IsValidRadius(argRadius))
            {
                Log.LogLineAndDebugFail(
                    Log.TraceLevel.Error,
                    Log.TraceTag.General,
                    $"{nameof(RefineMaskOperation)}: Invalid radius. {nameof(argRadius)}: {argRadius}");
                return false;
            }

            IC_MaskRefineParam refineMaskParameters = CreateRefineMaskParameters(argRadius);

            // The source is always the clone of the original mask, not the current one, so
            // repeated calls with different radii do not build on each other.
            IC_Result result = ImgCoreDll.IC_MaskRefine(
                m_originalMaskHandleClone,
                out LocalAdjustmentsMaskHandle lMaskHandle,
                m_imageHandle,
                ref m_processSettings,
                ref refineMaskParameters);

            if (result != IC_Result.resOK)
            {
                Log.LogLineAndDebugFail(
                    Log.TraceLevel.Error,
                    Log.TraceTag.General,
                    $"{nameof(RefineMaskOperation)}: Failed ImgCoreDll.IC_MaskRefine(): {result}");
                return false;
            }

            // A successful result code can still come with a null or invalid output handle, which
            // is treated as failure.
            if (lMaskHandle == null || lMaskHandle.IsInvalid)
            {
                Log.LogLineAndDebugFail(
                    Log.TraceLevel.Error,
                    Log.TraceTag.General,
                    $"{nameof(RefineMaskOperation)}: Failed ImgCoreDll.IC_MaskRefine(): outputMaskPtr == IntPtr.Zero");
                return false;
            }
            // The new handle is marked not dirty before it is attached to the mask.
            lMaskHandle.IsDirty = false;

            IC_MaskCoverParameters lCoverParameters = m_inputMask.GetCoverParameters();
            // Cover parameters are copied onto the new handle only when there are some, so a heal
            // layer's cover state survives the refinement.
            if (lCoverParameters.count > 0)
            {
                LocalAdjustmentsMask.UpdateHealLayerCoverParameters(m_imageHandle, lMaskHandle, lCoverParameters);
            }

            // The input mask now holds the refined handle; the clone stays for later refines or
            // reverts.
            m_inputMask.SetHandle(lMaskHandle, false);

            return true;
        }

        /// <summary>
        /// Reverts the mask to the original.
        /// </summary>
        public void RevertMaskToOriginal()
        {
            // The mask is given the saved clone itself, so a later RefineMask reads from the same
            // handle the mask now holds.
            m_inputMask.SetHandle(this.m_originalMaskHandleClone, false);
        }

        private static IC_MaskRefineParam CreateRefineMaskParameters(float argRadius)
        {
            return new IC_MaskRefineParam
            {
                radius = argRadius,
            };
        }
    }
}
