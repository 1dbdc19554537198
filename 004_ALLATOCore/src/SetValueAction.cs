/*
 * Undoably assigns one keyed value in a property set. Do records whether the key already had a
 * value, and what it was, before writing. Undo puts that prior state back, removing the key if it
 * had none.
 */
using System.Runtime.CompilerServices;
using ALLATO.ModelEntities;

namespace ALLATO.Core;

internal sealed class SetValueAction<TValue> : UndoableAction
{
    public SetValueAction(IPropertySet argSet, string argKey, TValue? argValue)
    {
        m_set  = argSet;
        m_key        = argKey;
        m_doValue    = argValue;
    }

    readonly IPropertySet   m_set;
    readonly string        m_key;
    TValue?                m_doValue;
    bool                        m_undoValueExists;
    TValue?                m_undoValue;

    public override void Do()
    {
        m_undoValueExists = m_set.TryGetValue(m_key, out m_undoValue!);
        m_set.SetValue(m_key, m_doValue!);
    }

    public override void Undo()
    {
        // Reads the current value back into the do value before restoring, so a later Do reapplies
        // whatever the key held just before this undo.
        m_set.TryGetValue(m_key, out m_doValue!);
        if (m_undoValueExists)
        {
            m_set.SetValue(m_key, m_undoValue!);
        }
        else
        {
            m_set.UnsetValue(m_key);
        }
    }

    public override string Name
    {
        [CoverageExclude]
        get => Localizer.Current.GetSetValueActionName(m_key);
    }
    public override string ToString() => $"{nameof(SetValueAction<TValue>)}: {Name}";
}
