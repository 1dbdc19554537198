/*
 * Runs an action once per list item after a delay without waiting for it, and wraps one optional
 * reference as a read-only list that treats null as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
    public static class DelayInterweavedInvoker
    {
        public static void Invoke<T>([NotNull] List<T> argItemsToIterate, [NotNull] Action<T> argActionToInvoke, int argDelay)
        {
            if (argItemsToIterate.Count > 0)
            {
                foreach (var item in argItemsToIterate)
                {
                    // Each delay starts as the loop reaches it, so every action runs about
                    // argDelay milliseconds after the call rather than one after another; nothing
                    // awaits these tasks, so their exceptions never reach the caller.
                    Task.Delay(argDelay)
                        .ContinueWith(t =>
                        {
                            argActionToInvoke(item);
                        });
                }
            }
        }
    }
}

namespace ALLATO.Framework.Collections
{
    public class SingleItemReadOnlyList<T> : IReadOnlyList<T> where T : class
    {
        private readonly short m_count;
        private readonly T m_item;
        private readonly bool m_isItemNotNull;

        public SingleItemReadOnlyList(T argItem)
        {
            m_item = argItem;
            // A null item gives Count 0, an empty enumeration, and an indexer that throws for
            // every index; otherwise Count is 1 and only index 0 is valid.
            if (m_item != null)
            {
                m_count = 1;
                m_isItemNotNull = true;
            }
            else
            {
                m_count = 0;
                m_isItemNotNull = false;
            }
        }

        public int Count => m_count;
        public T this[int argIndex]
        {
            get
            {
                if (!m_isItemNotNull || argIndex != 0)
                    throw new IndexOutOfRangeException();
                return m_item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (m_isItemNotNull)
                yield return m_item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the stored item directly, which is null exactly when the list is empty.
        /// </summary>
        public T FirstOrDefault()
        {
            return m_item;
        }
    }

    public interface IIndexable<T>
    {
        int Count { get;}
        T this[int argIdx] { get;}
    }
}
