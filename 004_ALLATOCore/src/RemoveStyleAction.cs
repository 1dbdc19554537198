/*
 * Removes a style from a variant's settings as an undoable step. The first Do snapshots the
 * settings before and after the real removal, a redo reapplies the after-snapshot, and Undo
 * reapplies the before-snapshot, each for the style's keys. Lens UI properties are readjusted
 * whenever the style touched lens keys.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.ModelCoreWrapper;
namespace ALLATO.Core
{
    public class RemoveStyleAction : UndoableAction
    {
        protected IStyle Style;
        protected ICoreVariant m_variant;
        private McVariantManagedHandle m_undoValues;
        private McVariantManagedHandle m_doValues;
        private readonly IEnumerable<string> m_styleKeys;
        private readonly bool m_areCurvesTouched;

        public RemoveStyleAction(ICoreVariant argVariant, IStyle argStyle)
        {
            m_variant = argVariant;
            Style = argStyle;
            m_styleKeys = argStyle.GetSetKeys();
            m_undoValues = null;
            m_doValues = null;
            // Computed once from the keys the style had set at construction, so later edits to the
            // style do not change it.
            m_areCurvesTouched = AddStyleAction.LensProperties.Any(k => m_styleKeys.Contains(k));
        }

        public override void Do()
        {
            // A null after-snapshot marks the first run, where the removal really happens.
            if (m_doValues == null)
            {
                m_undoValues = m_variant.Settings.GetMcVariantDeepCopy();
                m_variant.Settings.RemoveStyle(Style, true);
                m_doValues = m_variant.Settings.GetMcVariantDeepCopy();
            }
            else
            {
                m_variant.Settings.SetMcRepresentation(m_doValues, m_styleKeys);
            }
            if (m_areCurvesTouched)
            {
                m_variant.AdjustLensValidOnlyUIProperties();
            }
        }

        public override void Undo()
        {
            m_variant.Settings.SetMcRepresentation(m_undoValues, m_styleKeys);
            if (m_areCurvesTouched)
            {
                m_variant.AdjustLensValidOnlyUIProperties();
            }
        }

        public override string Name => Style.GetValue<string>("StyleName");
    }
}
