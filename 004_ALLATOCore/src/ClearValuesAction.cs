/*
 * An undoable action that empties a property set, after first keeping a snapshot of its values so
 * Undo can put them back.
 */
#pragma warning disable MA0048
using ALLATO.Common;
using ALLATO.ModelEntities;

namespace ALLATO.Core;

internal sealed class ClearValuesAction : UndoableAction
{
    private readonly IPropertySet m_set;
    /// <summary>
    /// Stays null until Do runs, so Undo is only meaningful after Do.
    /// </summary>
    private          IReadOnlyPropertySet? m_undoValues = null;

    public ClearValuesAction(IPropertySet @set)
    {
        m_set = @set;
    }

    public override void Do()
    {
        // The snapshot has to be taken before Clear, because afterwards there would be nothing
        // left to restore.
        m_undoValues = ((IReadOnlyPropertySet)m_set).GetValues();
        m_set.Clear();
    }

    public override void Undo()
    {
        m_set.SetValues(m_undoValues);
    }

    public override string Name
    {
        [CoverageExclude]
        get => Localizer.Current.ClearValuesActionName;
    }
}
