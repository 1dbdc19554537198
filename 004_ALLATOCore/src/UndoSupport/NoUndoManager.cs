using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Framework;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport;

#nullable enable
/// <summary>
/// The undo manager for not supporting undo/redo for anything - useful to have an undo manager in unit tests or cases where
/// undo should not be possible.
/// This class uses strategy pattern to implement delegating between temporary undo manager not to use
/// and a no undo anything handler.
/// </summary>
public sealed class NoUndoManager : IUndoManager, IGroupingUndoManager, INotifyPropertyChanged
{
    /// <summary>
    /// Creates a NoUndoManager for temporary use. This functions as a placeholder, indicating that the real implementation is missing.
    /// </summary>
    /// <returns>A new instance of <see cref="NoUndoManager"/> configured for temporary use.</returns>
    /// <param name="argCreatorName">The name of the member that created the undo manager.</param>
    public static NoUndoManager CreateForTemporaryUse([CallerMemberName] string? argCreatorName = null) =>
        new(()=> HandleForTemporaryUse(argCreatorName ?? "NULL"));

    /// <summary>
    /// Creates a NoUndoManager for no undo support.
    /// </summary>
    /// <returns>A new instance of <see cref="NoUndoManager"/> configured for no undo support.</returns>
    public static NoUndoManager CreateForNoUndo([CallerMemberName] string? argCreatorName = null) =>
        new(() => HandleForNoUndo(argCreatorName ?? "NULL"));

    /// <summary>
    /// Initializes a new instance of the <see cref="NoUndoManager"/> class.
    /// </summary>
    /// <param name="argHandleUndoAction">
    /// The action to handle undo operations.
    /// </param>
    private NoUndoManager(Action argHandleUndoAction)
    {
        // This handler is invoked on most calls to the manager. CanUndo and the other state
        // getters never call it.
        m_handleUndoAction = argHandleUndoAction;
    }

    public bool CanRedo => false;
    public bool CanUndo => false;
    public bool IsRedoing => false;
    public bool IsUndoing => false;
    public bool TryCanRedo => false;
    public bool TryCanUndo => false;
    public string TryGetRedoActionName
    {
        get
        {
            m_handleUndoAction();
            return string.Empty;
        }
    }

    public string TryGetUndoActionName
    {
        get
        {
            m_handleUndoAction();
            return string.Empty;
        }
    }

    public int GroupingLevel
    {
        get
        {
            m_handleUndoAction();
            return 0;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Together with NoUndoScope, this is one of the only grouping calls that never invoke the
    /// handler. Suppressing undo therefore never logs, even on a temporary manager.
    /// </summary>
    public IGroupingActionCounter BeginUndoGroupingKeepNoActions(string argName) =>
        NoopGroupingScope.Instance.GroupingActionCount;

    public IGroupingActionCounter BeginUndoGroupingKeepAll(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance.GroupingActionCount;
    }

    public IGroupingActionCounter BeginUndoGroupingKeepFirstActionOnly(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance.GroupingActionCount;
    }

    public IGroupingActionCounter BeginUndoGroupingKeepFirstActions(string argName, int argActionCount)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance.GroupingActionCount;
    }

    public IGroupingActionCounter BeginUndoGroupingKeepLastActionOnly(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance.GroupingActionCount;
    }

    /// <summary>
    /// Runs the action at once and keeps nothing, so Undo can never reverse it.
    /// </summary>
    public void Do(IUndoableAction argAction) => argAction.Do();

    /// <summary>
    /// Ending a grouping only invokes the handler. There is no grouping level to unwind, and
    /// GroupingLevel is always 0.
    /// </summary>
    public void EndUndoGrouping() => m_handleUndoAction();

    public void Redo() => m_handleUndoAction();

    public void Reset() => m_handleUndoAction();

    private void NoUndoManager_PropertyChanged(object? sender, PropertyChangedEventArgs e) => m_handleUndoAction();

    /// <summary>
    /// Both Undo overloads ignore their arguments and only invoke the handler.
    /// </summary>
    public void Undo(bool argAllowRedo = true) => m_handleUndoAction();

    public void Undo(bool argUndoCurrentGrouping, bool argAllowRedo = true) => m_handleUndoAction();

    /// <summary>
    /// Returns the shared no-op scope without invoking the handler.
    /// </summary>
    public IGroupingScope NoUndoScope(string? argName = null) => NoopGroupingScope.Instance;

    public IGroupingScope UndoGroupingKeepAllScope(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance;
    }

    public IGroupingScope UndoGroupingKeepFirstActionOnlyScope(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance;
    }

    public IGroupingScope UndoGroupingKeepLastActionOnlyScope(string argName)
    {
        m_handleUndoAction();
        return NoopGroupingScope.Instance;
    }

    /// <summary>
    /// Does nothing, so a manager made by CreateForNoUndo is silent on every call.
    /// </summary>
    private static void HandleForNoUndo(string argCreatorName)
    {
        //no-op by design.
    }

    /// <summary>
    /// Every guarded call on a manager made by CreateForTemporaryUse logs and debug-fails. The
    /// creator name is filled in by CallerMemberName, or is "NULL" if none was given.
    /// </summary>
    private static void HandleForTemporaryUse(string argCreatorName)
    {
        Log.LogLineAndDebugFail("Temporary undomanager is not intended to be used, but replaced by a \"real\" undo manager OR create a NoUndoManager for no undo support eg. for tests or other cases where undoing is not needed. Creator: " + argCreatorName);
    }

    /// <summary>
    /// A function to be called for every call to the undo manager.
    /// </summary>
    private readonly Action m_handleUndoAction;
}
