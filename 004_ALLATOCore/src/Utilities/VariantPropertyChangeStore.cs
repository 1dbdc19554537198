using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Utilities
{
    /// <summary>
    /// Depending on current parser configuration, it is possible that properties of a model are changed a few times for a request, e.g. ReadOnly -> true, -> false.
    /// </summary>
    internal class VariantPropertyChangeStore : IEnumerable<KeyValuePair<IVariant, Dictionary<string, VariantPropertyChangeStore.OldNewValuePair>>>
    {
        /// <summary>
        /// Also the lock object for every access, so the map is only touched under this lock.
        /// </summary>
        [NotNull]
        private readonly Dictionary<IVariant, Dictionary<string, OldNewValuePair>> m_variantPropertyChanges = new Dictionary<IVariant, Dictionary<string, OldNewValuePair>>();

        internal class OldNewValuePair
        {
            public object OldValue { get; }
            public object NewValue { get; }

            public OldNewValuePair(object argOldValue, object argNewValue)
            {
                OldValue = argOldValue;
                NewValue = argNewValue;
            }
        }

        /// <summary>
        /// If a property of a variant is changed, it is stored here.
        /// </summary>
        /// <param name="argVariant">Variant to be modified</param>
        /// <param name="argPropertyName">Name of property (=field) to be modified</param>
        /// <param name="argOldVal">Value before modification</param>
        /// <param name="argNewVal">Value after modification</param>
        public void Add([CanBeNull] IVariant argVariant, string argPropertyName, object argOldVal, object argNewVal)
        {
            if (argVariant == null || argPropertyName == null)
            {
                return;
            }

            // Keeps the first old value and the latest new value, so true -> false -> true records
            // old true, new true.
            lock (m_variantPropertyChanges)
            {
                if (m_variantPropertyChanges.ContainsKey(argVariant))
                {
                    Dictionary<string, OldNewValuePair> fieldPairs = m_variantPropertyChanges[argVariant];
                    if (fieldPairs.ContainsKey(argPropertyName))
                    {
                        OldNewValuePair oldNewPair = fieldPairs[argPropertyName];
                        fieldPairs[argPropertyName] = new OldNewValuePair(oldNewPair.OldValue, argNewVal);
                    }
                    else
                    {
                        fieldPairs.Add(argPropertyName, new OldNewValuePair(argOldVal, argNewVal));
                    }
                }
                else
                {
                    m_variantPropertyChanges.Add(argVariant, new Dictionary<string, OldNewValuePair> { { argPropertyName, new OldNewValuePair(argOldVal, argNewVal) } });
                }
            }
        }

        public void Clear()
        {
            lock (m_variantPropertyChanges)
            {
                m_variantPropertyChanges.Clear();
            }
        }

        public IEnumerator<KeyValuePair<IVariant, Dictionary<string, OldNewValuePair>>> GetEnumerator()
        {
            // The lock is held until enumeration finishes or the enumerator is disposed; Add or
            // Clear on another thread waits until then. The inner dictionaries are handed out
            // unlocked.
            lock (m_variantPropertyChanges)
            {
                foreach (KeyValuePair<IVariant, Dictionary<string, OldNewValuePair>> keyValuePair in m_variantPropertyChanges)
                {
                    yield return keyValuePair;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
