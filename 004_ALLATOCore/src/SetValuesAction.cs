/*
 * Undoably assigns a bulk of values: the keys set in the given values are captured once at
 * construction. Do snapshots those keys from the target before writing. Undo snapshots them again,
 * so a redo reapplies them, and then restores the earlier snapshot; it therefore needs Do to have
 * run first.
 */
using System.Linq;
using ALLATO.ModelEntities;

namespace ALLATO.Core;

internal sealed class SetValuesAction : UndoableAction
{
    public SetValuesAction(IPropertySet argSet, IReadOnlyPropertySet argValues)
    {
        set    = argSet;
        values = argValues;
        keys   = values.GetSetKeys().ToArray();
    }

    IPropertySet                set;
    string[]                   keys;
    IReadOnlyPropertySet        values;
    IReadOnlyPropertySet?       undoValues;

    public override void Do()
    {
        undoValues = set.GetValues(keys);
        set.SetValues(values);
    }

    public override void Undo()
    {
        values = set.GetValues(keys);
        set.SetValues(undoValues!);
    }

    public override string Name
    {
        [CoverageExclude]
        get => Localizer.Current.SetValuesActionName;
    }
}
