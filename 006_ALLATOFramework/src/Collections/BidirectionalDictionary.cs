/*
 * Keeps a one-to-one map between keys and values in two dictionaries, one for each direction, so a
 * lookup from either side is a single hash lookup. Add and both RemoveBy methods change the two
 * maps together. Every write, including each indexer setter, goes through Add, so a key or value
 * that is already present makes it throw instead of replacing the entry.
 */
using System.Collections;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    public class BidirectionalDictionary<TKey, TValue> : IEnumerable
    {
        [NotNull]
        private readonly Dictionary<TKey, TValue> m_key2Value = new Dictionary<TKey, TValue>();

        [NotNull]
        private readonly Dictionary<TValue, TKey> m_value2Key = new Dictionary<TValue, TKey>();

        public TValue this[TKey argKey]
        {
            get { return m_key2Value[argKey]; }
            set { Add(argKey, value); }
        }

        public TKey this[TValue argValue]
        {
            get { return m_value2Key[argValue]; }
            set { Add(value, argValue); }
        }

        /// <summary>
        /// Writes the reverse map first. If the key is a duplicate, the forward Add throws, the new
        /// reverse entry is removed and the exception is rethrown, so the two maps never disagree.
        /// Example: with (1,"a") stored, Add(1,"b") adds "b"→1, fails on key 1, then removes "b"
        /// again. A duplicate value fails on the first Add, before anything has changed.
        /// </summary>
        public void Add(TKey argKey, TValue argValue)
        {
            m_value2Key.Add(argValue, argKey);
            try
            {
                m_key2Value.Add(argKey, argValue);
            }
            catch
            {
                m_value2Key.Remove(argValue);
                throw;
            }
        }

        public bool TryGetByKey([NotNull] TKey argKey, out TValue argValue)
        {
            return m_key2Value.TryGetValue(argKey, out argValue);
        }

        public bool TryGetByValue([NotNull] TValue argValue, out TKey argKey)
        {
            return m_value2Key.TryGetValue(argValue, out argKey);
        }

        public bool RemoveByKey(TKey argKey)
        {
            TValue localValue;
            if (m_key2Value.TryGetValue(argKey, out localValue) == false)
            {
                return false;
            }

            m_value2Key.Remove(localValue);
            m_key2Value.Remove(argKey);
            return true;
        }

        public bool RemoveByValue(TValue argValue)
        {
            TKey localKey;
            if (m_value2Key.TryGetValue(argValue, out localKey) == false)
            {
                return false;
            }

            m_value2Key.Remove(argValue);
            m_key2Value.Remove(localKey);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return m_key2Value.GetEnumerator();
        }
    }
}
