/*
 * Undoable action that empties a variant's annotations: Do installs a fresh Annotations object and
 * Undo puts back the one captured at construction, both writing through SetAnnotationsNoUndo on
 * the owning settings.
 */
using ALLATO.Core.Resources;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport
{
    using I18N = ALLATO.Core.Resources.I18N;

    public class ResetAnnotationsAction : UndoableAction
    {
        [NotNull] private readonly VariantSettings m_owner;
        private readonly Annotations m_oldValue;

        public ResetAnnotationsAction([NotNull] VariantSettings argOwner)
        {
            m_owner = argOwner;
            // The snapshot is taken here, so the action must be created before the annotations
            // change.
            m_oldValue = argOwner.Annotations;
        }

        public override string Name => I18N.UNDO_ACTION_RESET_ANNOTATIONS;

        public override void Do()
        {
            m_owner.SetAnnotationsNoUndo(new Annotations());
        }

        public override void Undo()
        {
            m_owner.SetAnnotationsNoUndo(m_oldValue);
        }
    }
}
