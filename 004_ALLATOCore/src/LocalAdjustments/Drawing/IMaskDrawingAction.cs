/*
 * Contract for a mask drawing step: given a mask handle and a blocking executor, it returns
 * success and an output handle, which may be null when false.
 */
using System.Diagnostics.CodeAnalysis;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal interface IMaskDrawingAction
{
    bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings, ref IC_ProcessSettings argIcProcSett, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, [MaybeNullWhen(false)] out LocalAdjustmentsMaskHandle argOutputHandle);
}
