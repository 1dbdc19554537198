/*
 * Builds a linear gradient mask between two raw image coordinates with a given midpoint. Draw runs
 * the native IC_MaskLinearGradientMake through the handle's PerformOperationOnMainMask after
 * converting both points to native points; the mask index, process settings and blocking executor
 * are not used. On failure it logs, passes the result to the optional error callback and returns
 * false with a null output handle.
 */
using System.Diagnostics.CodeAnalysis;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class LinearGradientMaskGeneratingDrawingAction : IMaskDrawingAction
{
    private readonly RawCoordinate m_p1;
    private readonly RawCoordinate m_p2;
    private readonly float m_midpoint;
    private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

    internal LinearGradientMaskGeneratingDrawingAction(RawCoordinate argP1, RawCoordinate argP2, float argMidpoint, Action<IC_Result> argErrorCallbackBeginDrawFailed)
    {
        m_p1 = argP1;
        m_p2 = argP2;
        m_midpoint = argMidpoint;
        m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSettings, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, [MaybeNullWhen(false)] out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        var result = MakeLinearGradientMask(argInputHandle, m_p1, m_p2, out argOutputHandle, m_midpoint);
        // Both checks are needed: resOK with a null handle still counts as failure, and the
        // callback then receives resOK; a non-OK result clears any handle that was returned.
        if (result == IC_Result.resOK && argOutputHandle != null)
            return true;

        Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Masking,
            "Warning: MakeLinearGradientMask failed: " + result);

        m_errorCallbackBeginDrawFailed?.Invoke(result);
        argOutputHandle = null;
        return false;
    }

    private static IC_Result MakeLinearGradientMask(LocalAdjustmentsMaskHandle argHandle, RawCoordinate argStart,
        RawCoordinate argStop, out LocalAdjustmentsMaskHandle argResultHandle, float argMidpoint) => argHandle.PerformOperationOnMainMask("LinearGradientMaskGeneratingDrawingAction", out argResultHandle, (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
    {
        // Start, stop and midpoint go into one parameter struct passed by ref to the native call.
        var linearGradientParameters = new IC_LinearGradientParameters { start = argStart.ToIcPointF(), stop = argStop.ToIcPointF(), midpoint = argMidpoint };
        return ImgCoreDll.IC_MaskLinearGradientMake(argInput, out argOutput, ref linearGradientParameters);
    });

    public override string ToString() => GetType().Name +
                                         $" GARTARO: {m_p1}" +
                                         $" P2: {m_p2}";
}
