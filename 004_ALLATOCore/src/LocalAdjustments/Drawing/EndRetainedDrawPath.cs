/*
 * Closes the mask path currently being drawn by calling the native IC_MaskEndPath on the mask
 * handle. The public Draw routes the call through the caller-supplied blocking executor when
 * auto-masking or magic brushing is on, and runs it directly otherwise. Either way the output
 * handle is the input handle.
 */
using System.Runtime;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class EndRetainedDrawPath : IMaskDrawingAction
{
    private readonly bool m_isAutoMasking;
    private readonly bool m_isMagicBrushing;
    private readonly ExecuteBlockingDrawOperationParameters m_blockingDrawOperationParameters;

    internal EndRetainedDrawPath(bool argIsAutoMasking, bool argIsMagicBrushing, [NotNull] ExecuteBlockingDrawOperationParameters argBlockingMaskDrawOperationParameters)
    {
        m_isMagicBrushing = argIsMagicBrushing;
        m_isAutoMasking = argIsAutoMasking;
        m_blockingDrawOperationParameters = argBlockingMaskDrawOperationParameters;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings, ref IC_ProcessSettings argIcProcSett, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        var success = false;
        argOutputHandle = argInputHandle;

        if (m_isAutoMasking || m_isMagicBrushing)
        {
            // success is set inside the delegate, so the method returns true only if the executor
            // has run the delegate before it returns.
            argExecuteBlockingDrawingOperation.Invoke(delegate { success = Draw(argInputHandle); }, m_blockingDrawOperationParameters);
        }
        else
        {
            success = Draw(argInputHandle);
        }

        return success;
    }

    public override string ToString() => GetType().Name +
                                         $" IsAutoMasking: {m_isAutoMasking}";

    private bool Draw(LocalAdjustmentsMaskHandle argHandle)
    {
        if (argHandle == null || argHandle.IsInvalid)
        {
            Log.LogLineAndDebugFail("Error when EndRetainedDrawPath. Mask handle is NULL or invalid");
            return false;
        }

        IC_Result result = ImgCoreDll.IC_MaskEndPath(argHandle);
        // resOK and resAborted count as success; any other result is logged and reported to
        // analytics, and true is still returned, so only a null or invalid handle makes this
        // method return false.
        if (IsUnexpectedError(result))
        {
            Log.LogLineAndDebugFail($"IC_MaskEndPath failed. Error: {result} IsAutoMasking: {m_isAutoMasking} IsMagicBrushing: {m_isMagicBrushing}");
            MaskAnalyticsReporter.Instance.TrackBrushingFailedByEndPath(result, m_isAutoMasking, m_isMagicBrushing);
            return true; // Return true to avoid "data corrupt" popup
        }
        return true;
    }

    private bool IsUnexpectedError(IC_Result argResult) => argResult != IC_Result.resOK && argResult != IC_Result.resAborted;
}
