/*
 * Wraps an action behind the mask drawing interface without drawing anything. Draw always throws,
 * and HandleUndoGrouping runs the stored action on the given WPF Dispatcher.
 */
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ImgCore;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal class UndoGroupingAction : IMaskDrawingAction
{
    private Action m_action;
    public Dispatcher Dispatcher { get; }

    public UndoGroupingAction(Action argActionToDo, Dispatcher argDispatcher)
    {
        m_action = argActionToDo;
        Dispatcher = argDispatcher;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSett, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, [CanBeNull] out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        Log.LogLineAndDebugFail($"DrawShould not be called on class {GetType().Name}");
        throw new Exception();
    }

    public void HandleUndoGrouping()
    {
        // Dispatcher.Invoke runs the action synchronously on the dispatcher's thread and blocks
        // the caller until it finishes.
        Dispatcher.Invoke(m_action);
    }
}
