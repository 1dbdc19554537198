/*
 * Undoable action that swaps a variant's annotations for a given value: the constructor keeps both
 * the new value and the current one, Do writes the new value and Undo writes the kept one, both
 * via SetAnnotationsNoUndo.
 */
using ALLATO.Core.Resources;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport
{
    using I18N = ALLATO.Core.Resources.I18N;

    public class SetAnnotationsAction : UndoableAction
    {
        [NotNull]
        private readonly VariantSettings m_owner;

        private readonly Annotations m_newValue;

        private readonly Annotations m_oldValue;

        public SetAnnotationsAction([NotNull] VariantSettings argOwner, Annotations argNewValue)
        {
            m_owner = argOwner;
            m_newValue = argNewValue;
            // Both values are fixed at construction, so repeated Do and Undo switch between the
            // same two objects.
            m_oldValue = argOwner.Annotations;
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
    }
}
