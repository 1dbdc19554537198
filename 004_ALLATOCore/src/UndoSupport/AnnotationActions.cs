/*
 * Two undoable actions change a variant's annotation lines, one adding a line and one removing a
 * line at an index. The change to the line list is made in the constructor. The owner's
 * annotations are stored as both the old and the new value, and Do and Undo each pass one of the
 * two stored values back through SetAnnotationsNoUndo.
 */
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport;
    using I18N = ALLATO.Core.Resources.I18N;


/// <summary>
/// The undoable action for adding an <see cref="AnnotationsLine"/>.
/// </summary>
public class AddAnnotationsLineAction : UndoableAction
{
    public AddAnnotationsLineAction([NotNull] VariantSettings argOwner, AnnotationsLine argAddedStroke)
    {
        m_owner = argOwner;
        m_oldValue = argOwner.Annotations;
        m_newValue = argOwner.Annotations;
        // When the owner has no annotations, the conditional access skips the add, and Do later
        // sets null on the owner.
        m_newValue?.Lines.Add(argAddedStroke);
    }

    public override string Name => I18N.UNDO_ACTION_DRAW_ANNOTATIONS;

    public override void Do()
    {
        m_owner.SetAnnotationsNoUndo(m_newValue);
    }

    public override void Undo()
    {
        m_owner.SetAnnotationsNoUndo(m_oldValue);
    }

    [NotNull]
    private readonly VariantSettings m_owner;
    private readonly GARTARO.ModelCoreWrapper.Annotations? m_newValue;
    private readonly GARTARO.ModelCoreWrapper.Annotations? m_oldValue;
}

/// <summary>
/// The undoable action for removing an <see cref="AnnotationsLine"/> by index.
/// </summary>
public class RemoveAnnotationsLineAction : UndoableAction
{
    public RemoveAnnotationsLineAction([NotNull] VariantSettings argOwner, int argIndex)
    {
        m_owner = argOwner;
        m_oldValue = argOwner.Annotations;
        m_newValue = argOwner.Annotations;
        // The index is applied once, at construction, against the line list as it is then; with no
        // annotations the removal is skipped.
        m_newValue?.Lines.RemoveAt(argIndex);
    }

    public override string Name => I18N.UNDO_ACTION_ERASE_ANNOTATIONS;

    public override void Do()
    {
        m_owner.SetAnnotationsNoUndo(m_newValue);
    }

    public override void Undo()
    {
        m_owner.SetAnnotationsNoUndo(m_oldValue);
    }

    [NotNull]
    private readonly VariantSettings m_owner;
    private readonly GARTARO.ModelCoreWrapper.Annotations? m_newValue;
    private readonly GARTARO.ModelCoreWrapper.Annotations? m_oldValue;
}
