/*
 * An undo action that removes keys from a property set and restores their earlier values on undo.
 */
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    internal class UnsetValuesAction : UndoableAction
    {
        [NotNull]
        private readonly ALLATO.Core.IPropertySet m_set;
        [NotNull]
        private string[] m_keys;
        private ALLATO.Core.IReadOnlyPropertySet m_undoValues;

        public UnsetValuesAction(ALLATO.Core.IPropertySet argSet, params string[] argKeys)
        {
            m_set = argSet ?? new ALLATO.ModelEntities.PropertySet();
            m_keys = argKeys ?? new string[0];
        }

        public override void Do()
        {
            // Keeps only the keys that are currently set. For example, keys {a, b} with only a set
            // become {a}. This runs again on each Do.
            m_keys = m_set.GetSetKeys().Intersect(m_keys).ToArray();
            m_undoValues = m_set.GetValues(m_keys);
            foreach (string key in m_keys ?? new string[0])
            {
                m_set.UnsetValue(key);
            }
        }

        public override void Undo()
        {
            // When no key was set, there is nothing to restore.
            if (m_keys.Length != 0)
            {
                m_set.SetValues(m_undoValues);
            }
        }

        public override string Name
        {
            [CoverageExclude]
            get { return Localizer.Current.SetValuesActionName; }
        }
    }
}
