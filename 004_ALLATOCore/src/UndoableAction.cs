using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core;

/// <summary>
/// Base class for undoable actions. OO style.
/// </summary>
public abstract class UndoableAction : IUndoableAction
{
    public abstract void Do();
    public abstract void Undo();

    /// <summary>
    /// By default the name is the ToString text.
    /// </summary>
    public virtual string Name => ToString();

    /// <summary>
    /// Derived actions may override this to refuse undo.
    /// </summary>
    public virtual bool CanUndo  => true;
}
