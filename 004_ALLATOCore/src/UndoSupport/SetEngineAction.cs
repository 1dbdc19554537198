/*
 * Undoable action that switches a variant's processing engine and product id between an old pair
 * and a new pair. Do writes the new engine and product id. Undo writes the old pair and, when a
 * defaults set was supplied, also restores those defaults. Both steps read the owner's Settings at
 * call time and do nothing when it is null.
 */
using ALLATO.Core.Resources;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.UndoSupport
{
    internal class SetEngineAction : UndoableAction
    {
        private readonly CoProcessingEngine m_oldValue;
        private readonly CoProcessingEngine m_newValue;
        private readonly Variant m_owner;
        private readonly IReadOnlyPropertySet m_defaultsBeforeUpdate;
        private readonly string m_oldProductId;
        private readonly string m_newProductId;

        public SetEngineAction(Variant argOwner, CoProcessingEngine argOldValue, CoProcessingEngine argNewValue
                               , string argOldProductId, string argNewProductId
                               , IReadOnlyPropertySet argDefaultsToRevertTo)
        {
            m_oldProductId = argOldProductId;
            m_newProductId = argNewProductId;
            m_newValue = argNewValue;
            m_oldValue = argOldValue;
            m_owner = argOwner;
            m_defaultsBeforeUpdate = argDefaultsToRevertTo;
        }

        public override string Name => I18N.UNDO_ACTION_PROCESSING_ENGINE_UPGRADE;

        public override void Do()
        {
            VariantSettings varSet = m_owner.Settings;
            // The cast to object makes this a reference null check that ignores any == operator
            // defined for VariantSettings.
            if ((object)varSet != null)
            {
                varSet.ProcessingEngine = m_newValue;
                varSet.ProductId = m_newProductId;
            }
        }

        public override void Undo()
        {
            VariantSettings varSet = m_owner.Settings;
            if ((object)varSet != null)
            {
                varSet.ProcessingEngine = m_oldValue;
                varSet.ProductId = m_oldProductId;
                // A null set means no defaults are restored. Do never writes defaults, so a redo
                // does not reapply anything here.
                if (m_defaultsBeforeUpdate != null)
                {
                    varSet.SetDefaults(m_defaultsBeforeUpdate, false);
                }
            }
        }
    }
}
