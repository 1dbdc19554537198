#pragma warning disable 1591    // Don't require public class/api to be documented
#pragma warning disable 1587    // Don't require internal class/api to be documented
#pragma warning disable 1573    // Don't require documenting internal function params

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Localization;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    /// <summary>RefineMaskOperation modifies the input mask</summary>
    public class RefineMaskOperation : IMaskOperation<float>, IMaskOperationRevertable
    {
        #region Field and Properties

        /// <summary>
        /// Radius has a specific range, which is validated when this operation is invoked.
        /// This corresponds to the maximum value of radius.
        /// </summary>
        public const float RADIUS_MAXIMUM_INCLUSIVE = 300;

        /// <summary>
        /// Radius has a specific range, which is validated when this operation is invoked.
        /// This corresponds to the minimum value of radius.
        /// </summary>
        public const float RADIUS_MINIMUM_INCLUSIVE = 0f;

        private readonly ImageCoreImageHandle m_imageHandle;
        /// <summary>
        /// Not readonly because it is handed to IC_MaskRefine by ref, which a readonly field would
        /// not allow.
        /// </summary>
        private IC_ProcessSettings m_processSettings;

        /// <summary>
        /// Position of this mask within the process settings that the native refine works on.
        /// </summary>
        private readonly int m_maskIndexInProcSettings;

        // This is used to update the mask within the viewmodel mask after RefineMask has been invoked
        private readonly LocalAdjustmentsMask m_inputMask;

        // This relates to a clone of the original input mask, and is required to make this operation revertable.
        private readonly LocalAdjustmentsMaskHandle m_originalMaskHandleClone;
        /// <summary>
        /// Rasterized once in Create and reused as the input of every Execute, so running again
        /// with a new radius always starts from the unrefined mask and never from an earlier
        /// result.
        /// </summary>
        private readonly LocalAdjustmentsMaskHandle m_rasterizedMaskBeforRefine;

        #endregion

        #region Constructor

        private RefineMaskOperation
        (
            ImageCoreImageHandle argImageHandle,
            ref IC_ProcessSettings argProcessSettings,
            LocalAdjustmentsMask argMask,
            LocalAdjustmentsMaskHandle argOriginalMaskHandleClone,
            LocalAdjustmentsMaskHandle argRasterizedMaskBeforRefine,
            int argMaskIndexInProcSettings
        )
        {
            m_imageHandle = argImageHandle;
            m_processSettings = argProcessSettings;
            m_inputMask = argMask;
            m_originalMaskHandleClone = argOriginalMaskHandleClone;
            m_rasterizedMaskBeforRefine = argRasterizedMaskBeforRefine;
            m_maskIndexInProcSettings = argMaskIndexInProcSettings;
        }

        #endregion

        /// <summary>
        /// Creates the RefineMaskOperation class. Will return null in the following scenario:
        /// 
        /// 1. image contents is null
        /// 2. rasterizing the input mask fails
        /// 
        /// </summary>
        public static RefineMaskOperation Create
        (
            ICoreImage argOwningImage,
            ref IC_ProcessSettings argProcessSettings,
            LocalAdjustmentsMask argMask,
            int argMaskIndexInProcSettings
        )
        {
            // The clone is what Revert puts back, so later changes to the live handle cannot reach
            // it.
            LocalAdjustmentsMaskHandle originalMaskHandleClone = argMask.GetHandle()?.CloneWithLogging(nameof(Create));
            if (originalMaskHandleClone == null) return null;

            ImageCoreImageHandle imageHandle = argOwningImage.Handle?.Handle;
            if (imageHandle == null) return null;

            // This rasterized mask is the one that is used to be refined, and the rasterized mask is kept around
            // in case the operation is invoked again (with a new radius)
            originalMaskHandleClone.RasterizeMask(false, out LocalAdjustmentsMaskHandle rasterizedMask);
            // A failed rasterize gives no output handle; Create then returns null, as it does when
            // the clone or the image handle is missing.
            if (rasterizedMask == null) return null;

            return new RefineMaskOperation(imageHandle, ref argProcessSettings, argMask, originalMaskHandleClone, rasterizedMask, argMaskIndexInProcSettings);
        }

        /// <summary>
        /// Accepts 0 to 300 inclusive. The NaN test is needed because every comparison with NaN is
        /// false, though the range tests already reject it.
        /// </summary>
        public static bool IsValidRadius(float argRadius) =>
            (argRadius >= 0 && argRadius <= RADIUS_MAXIMUM_INCLUSIVE && !float.IsNaN(argRadius));

        /// <summary>
        /// An invalid radius or a failed native call logs and returns with the input mask left as
        /// it was, so Revert is still meaningful.
        /// </summary>
        public void Execute(float argRadius)
        {
            if (!IsValidRadius(argRadius))
            {
                Log.LogLineAndDebugFail($"{nameof(RefineMaskOperation)}: Invalid radius. {nameof(argRadius)}: {argRadius}");
                return;
            }

            // IC_MaskRefine works on rasterized masks only; this guards the invariant that Create
            // set up.
            if (m_rasterizedMaskBeforRefine.IsParametricMask())
            {
                Log.LogLineAndDebugFail("Cannot refine a parametric mask. Mask should be rasterized before invoking this method.");
                return;
            }

            // Invoke native dll to refine the mask
            IC_Result refineResult = m_rasterizedMaskBeforRefine.PerformOperationOnMainMask
            (
                nameof(RefineMaskOperation), 
                out LocalAdjustmentsMaskHandle refinedMaskHandle,
                (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
                {
                    // Built inside the callback so it uses the radius passed to this call.
                    IC_MaskRefineParam refineMaskParameters = CreateRefineMaskParameters(argRadius);
                    return ImgCoreDll.IC_MaskRefine
                    (
                        argInput,
                        out argOutput,
                        m_imageHandle,
                        ref m_processSettings, // pass by ref for performance, don't want to copy the entire struct
                        ref refineMaskParameters,
                        m_maskIndexInProcSettings
                    );
                }
            );

            if (refineResult != IC_Result.resOK)
            {
                Log.LogLineAndDebugFail($"{nameof(RefineMaskOperation)}: Failed ImgCoreDll.IC_MaskRefine(): {refineResult}");
                return;
            }

            // A success result can still come with no usable output handle, so both are checked
            // before the mask is replaced.
            if (refinedMaskHandle == null || refinedMaskHandle.IsInvalid)
            {
                Log.LogLineAndDebugFail($"{nameof(RefineMaskOperation)}: Failed ImgCoreDll.IC_MaskRefine(): outputMaskPtr == {nameof(IntPtr)}.{nameof(IntPtr.Zero)}");
                return;
            }

            // Set to false after a successful refine.
            refinedMaskHandle.IsDirty = false;

            // If this is a repair layer mask, the repair arrows need to be updated, as IC_MaskRefine() 
            // may have added nodes to the GroupMarks.
            // In case the arrows are not synced with the repair arrow marks (which happens if contours are added,
            // or contours are changed) then the next call to IC_MaskBeginPath() which is part of BeginBrushing()
            // will fail, as part of IC_TryGetRepairGroupMark() in RepairMask.cpp.
            if (m_inputMask.TryGetMaskType(out CoreCloneMethod maskType) && maskType.IsRepairLayerMask())
            {
                m_inputMask.UpdateArrowsBuffered(MaskArrowUpdateMode.Calculate);
            }

            // Always update the mask, even for non-repair layers, as the mask returned by IC_MaskRefine
            // may have some internals updated, such as a new ChangeOffset().
            // Note that the mask returned by ImgCoreDLL.IC_MaskRefine() may differ from
            // m_rasterizedMaskBeforRefine (on the unmanaged side), e.g. the repair/manual arrows may receive
            // a new contour, which would be reflected in the arrow mark group.
            // 
            // However it's recommended to not rely on mask units being the same as the input mask in case
            // different operations are invoked by ImgCoreDLL.IC_MaskRefine() in the future.
            m_inputMask.SetHandle(refinedMaskHandle, false, m_inputMask.GeneratedMaskContents, m_inputMask.SkinMaskOptions);
        }

        /// <summary>
        /// Puts the clone taken in Create back, whether Execute ran once, several times or not at
        /// all.
        /// </summary>
        public void Revert()
        {
            // The generated mask contents should have not been changed by this operation since we're just replacing the
            // handle with our cloned handle, however it's probably closer to how this function was originally intended
            // to be re-used, so might as well pass the current param to SetHandle().
            m_inputMask.SetHandle(m_originalMaskHandleClone, false, m_inputMask.GeneratedMaskContents, m_inputMask.SkinMaskOptions);
        }

        private static IC_MaskRefineParam CreateRefineMaskParameters(float argRadius)
        {
            return new IC_MaskRefineParam()
            {
                radius = argRadius
            };
        }
    }
}
