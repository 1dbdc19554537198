/*
 * Generates a radial gradient mask from a stored native parameter struct. Draw runs
 * IC_MaskRadialGradientMake inside the input handle's PerformOperationOnMainMask and treats a
 * non-OK result, a null handle or an invalid handle as failure. NotifyIcError then logs, reports
 * the parameters to analytics and calls the optional error callback. ToString prints the same
 * parameters for tracing.
 */
using System.Diagnostics.CodeAnalysis;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class RadialSetMaskGeneratingParameters : IMaskDrawingAction
{
    /// <summary>
    /// Not readonly, because the struct is passed by ref to the native call from a lambda, and C#
    /// does not allow a readonly field to be passed by ref outside a constructor.
    /// </summary>
    private IC_RadialGradientParameters m_radialGradientParameters;
    private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

    internal RadialSetMaskGeneratingParameters(IC_RadialGradientParameters argRadialGradientParameters,
        Action<IC_Result> argErrorCallbackBeginDrawFailed)
    {
        m_radialGradientParameters = argRadialGradientParameters;
        m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSettings, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, [MaybeNullWhen(false)] out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        var result = argInputHandle.PerformOperationOnMainMask(nameof(RadialSetMaskGeneratingParameters), out argOutputHandle, (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle pixelMask) =>
            ImgCoreDll.IC_MaskRadialGradientMake(argInput, out pixelMask, ref m_radialGradientParameters));

        // ReSharper disable once InvertIf
        if (result != IC_Result.resOK || argOutputHandle == null || argOutputHandle.IsInvalid)
        {
            // Unlike the linear gradient action, the output handle is left as the operation set it
            // and is not cleared on failure.
            NotifyIcError(nameof(ImgCoreDll.IC_MaskRadialGradientMake), result);
            return false;
        }

        return true;
    }

    public override string ToString()
    {
        var sb = GetType().Name;
        sb += " Center: " + Format(m_radialGradientParameters.center);
        sb += $" Fill: {m_radialGradientParameters.fill}";
        sb += $" InnerScale: {m_radialGradientParameters.innerScale:0.00}";
        sb += " Locus0: " + Format(m_radialGradientParameters.locus0);
        sb += " Locus1: " + Format(m_radialGradientParameters.locus1);

        return sb;
    }

    private void NotifyIcError(string argOperationName, IC_Result argIcResult)
    {
        Log.LogLineAndDebugFail(Log.TraceLevel.Warning, Log.TraceTag.Masking, $"Warning: {nameof(RadialSetMaskGeneratingParameters)} failed when {argOperationName}: " + argIcResult);
        MaskAnalyticsReporter.Instance.TrackRadialSetMaskGeneratingParameters(argIcResult,
            m_radialGradientParameters.fill, m_radialGradientParameters.innerScale,
            m_radialGradientParameters.center, m_radialGradientParameters.locus0, m_radialGradientParameters.locus1);
        m_errorCallbackBeginDrawFailed?.Invoke(argIcResult);
    }

    /// <summary>
    /// Two decimals per axis using the current culture, e.g. (1.5, 2) prints as "1.50,2.00" where
    /// the decimal mark is a dot.
    /// </summary>
    private static string Format(IC_POINTF argPoint) => $"{argPoint.x:0.00},{argPoint.y:0.00}";
}
