/*
 * Refreshes the arrows of a mask against an image through MaskArrowOperations.UpdateArrows. In
 * PositionFromImage mode the update runs through the caller's blocking executor, and a null result
 * means failure. In every other mode it runs directly, and a LocalAdjustmentsMaskException means
 * failure. On failure the output handle stays the input handle.
 */
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class UpdateArrowsMaskDrawingAction : IMaskDrawingAction
{
    [NotNull]
    private readonly ImageCoreImageHandle m_imageHandle;
    private readonly MaskArrowUpdateMode m_updateMode;
    [NotNull]
    private readonly ExecuteBlockingDrawOperationParameters m_drawOperationParameters;

    internal UpdateArrowsMaskDrawingAction([NotNull] ImageCoreImageHandle argImageHandle,
        MaskArrowUpdateMode argUpdateMode, [NotNull] ExecuteBlockingDrawOperationParameters argDrawOperationParameters)
    {
        m_imageHandle = argImageHandle;
        m_updateMode = argUpdateMode;
        m_drawOperationParameters = argDrawOperationParameters;
    }

    public bool Draw([NotNull] LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSettings, [NotNull] Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        argOutputHandle = argInputHandle;

        if (m_updateMode == MaskArrowUpdateMode.PositionFromImage)
        {
            // Set inside the delegate, so it is non-null only if the executor ran the delegate
            // before returning; an exception thrown inside is not caught here.
            LocalAdjustmentsMaskHandle outputHandle = null;
            argExecuteBlockingDrawingOperation.Invoke(delegate
            {
                outputHandle = MaskArrowOperations.UpdateArrows(m_imageHandle, argInputHandle, m_updateMode);
            }, m_drawOperationParameters);

            if (outputHandle == null)
            {
                return false;
            }
            argOutputHandle = outputHandle;
        }
        else
        {
            try
            {
                // Only LocalAdjustmentsMaskException is caught; other exceptions pass to the
                // caller.
                argOutputHandle = MaskArrowOperations.UpdateArrows(m_imageHandle, argInputHandle, m_updateMode);
            }
            catch (LocalAdjustmentsMaskException e)
            {
                Log.LogLineAndDebugFail(e.Message);
                return false;
            }
        }

        return true;
    }

    public override string ToString() => GetType().Name +
                                         $" UpdateMode: {m_updateMode}";
}
