/*
 * Undoably resets a VariantSettings to defaults. Do first snapshots the native variant and the
 * list of keys that were set, then clears the settings. Undo writes that snapshot back with quiet
 * set to false.
 */
using System.Collections.ObjectModel;
using ALLATO.Localization;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport;

#region VariantSettingsClearAction
/// <summary>
/// This undoable action clears settings to default values.
/// </summary>
public class ClearVariantSettingsAction : UndoableAction
{
    /// <summary>
    /// Create the action
    /// </summary>
    /// <param name="argOwner">The object to clear</param>
    public ClearVariantSettingsAction([NotNull] VariantSettings argOwner)
    {
        m_owner = argOwner;
    }

    public override string Name => I18N.RESET_VALUES;

    public override void Do()
    {
        // The deep copy and the set keys must be taken before ClearNoUndo runs, or there would be
        // nothing left to restore from.
        m_mcVariantDeepCopy = m_owner.GetMcVariantDeepCopy(true);
        m_setKeys = m_owner.GetSetKeys();
        m_owner.ClearNoUndo();
    }

    public override void Undo()
    {
        // Both snapshot fields are nulled after a restore, so a second Undo without a new Do
        // returns here and changes nothing.
        if (!CanUndo) { return; }
        m_owner.SetMcRepresentation(m_mcVariantDeepCopy!, m_setKeys!, quiet: false);
        m_mcVariantDeepCopy = null;
        m_setKeys = null;
    }

    public override bool CanUndo => m_mcVariantDeepCopy is not null && m_setKeys is not null;

    [NotNull]
    private readonly VariantSettings m_owner;

    [CanBeNull]
    private McVariantManagedHandle? m_mcVariantDeepCopy;

    [CanBeNull]
    private ReadOnlyCollection<string>? m_setKeys;
}
#endregion
