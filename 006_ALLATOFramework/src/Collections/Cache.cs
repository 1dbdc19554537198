using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// Class for caching values. This class uses an LRU algorithm for retirig old entries from the cache.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class Cache<TKey, TValue>
    {
        [NotNull] private readonly object                                             m_sync = new object();
        /// <summary>
        /// The dictionary gives lookup by key; the list keeps recency order, most recently used at
        /// the head.
        /// </summary>
        [NotNull] private readonly Dictionary<TKey, LinkedListNode<CacheEntry>>       m_dict = new Dictionary<TKey, LinkedListNode<CacheEntry>>();
        [NotNull] private readonly LinkedList<CacheEntry>                             m_list = new LinkedList<CacheEntry>();
        /// <summary>
        /// With zero capacity, every Add immediately evicts the entry it just inserted.
        /// </summary>
        private readonly           uint                                               m_maxCapacity;
        [CanBeNull]                private readonly Action<TValue> m_valueDisposeAction;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argMaxCapacity">The maximum number of entries in the cache</param>
        /// <param name="argValueDisposeAction">An action to be performed with any value (if not null) that is removed from the cache (e.g IDisposable.Dispose). Null if nothing should be done.</param>
        public Cache(uint argMaxCapacity, [CanBeNull] Action<TValue> argValueDisposeAction = null)
        {
            m_maxCapacity = argMaxCapacity;
            m_valueDisposeAction = argValueDisposeAction;
    }

        /// <summary>
        /// Adds a value under the key. If the key already exists, the existing value is overwritten.
        /// </summary>
        /// <param name="argKey"></param>
        /// <param name="argValue"></param>
        public void Add([NotNull] TKey argKey, TValue argValue)
        {
            lock (m_sync)
            {
                LinkedListNode<CacheEntry> node;

                if (m_dict.TryGetValue(argKey, out node) && node != null)
                {
                    // The node is unlinked so AddFirst below can move it to the head; AddFirst
                    // rejects a node still in a list.
                    m_list.Remove(node);

                    // Overwriting does not pass the replaced value to the dispose action.
                    if (node.Value != null)
                        node.Value.Value = argValue;
                }
                else
                {
                    node = new LinkedListNode<CacheEntry>(
                        new CacheEntry
                        {
                            Key   = argKey,
                            Value = argValue
                        });
                }

                m_list.AddFirst(node);
                m_dict[argKey] = node;

                // Check if we're hitting the cache capacity
                if (m_list.Count > m_maxCapacity)
                {
                    // Capacity exceeded: Trim cache
                    // Remove tail
                    LinkedListNode<CacheEntry> tail = m_list.Last;
                    m_list.RemoveLast();

                    if (tail?.Value != null)
                    {
                        // Do dictionary cleanup, too
                        m_dict.Remove(tail.Value.Key);

                        // Do disposal
                        m_valueDisposeAction?.Invoke(tail.Value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to retrieve a value for the specified key.
        /// </summary>
        /// <param name="argKey"></param>
        /// <param name="argRemoveEntryFromCache"></param>
        /// <param name="argValue"></param>
        /// <returns></returns>
        public bool TryGet(TKey argKey, bool argRemoveEntryFromCache, out TValue argValue)
        {
            // Dictionary throws on a null key, so null is answered as a miss up front.
            if (argKey == null)
            {
                argValue = default(TValue);

                return false;
            }

            lock (m_sync)
            {
                try
                {
                    LinkedListNode<CacheEntry> node;

                    if (m_dict.TryGetValue(argKey, out node))
                    {
                        // Moved to the head on a hit so the entry counts as most recently used.
                        m_list.Remove(node);

                        if (argRemoveEntryFromCache)
                        {
                            // An entry removed this way is handed back to the caller and not
                            // passed to the dispose action.
                            m_dict.Remove(argKey);
                        }
                        else
                        {
                            m_list.AddFirst(node);
                        }

                        argValue = node.Value == null ? default(TValue) : node.Value.Value;

                        return true;
                    }

                    argValue = default(TValue);

                    return false;
                }
                catch (ArgumentNullException)
                {
                    argValue = default(TValue);

                    return false;
                }
            }
        }

        /// <summary>
        /// Determines wether the cache contains the specified key
        /// </summary>
        /// <param name="argKey">The key to check for existence in the cache</param>
        /// <returns></returns>
        public bool Contains(TKey argKey)
        {
            if (argKey == null)
                return false;

            lock (m_sync)
                return m_dict.ContainsKey(argKey);
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void Clear()
        {
            lock (m_sync)
            {
                foreach (KeyValuePair<TKey, LinkedListNode<CacheEntry>> kvp in m_dict)
                {
                    if (kvp.Value != null)
                    {
                        try
                        {
                            m_list.Remove(kvp.Value);
                        }
                        catch
                        {
                            // Do nothing
                        }

                        if (kvp.Value.Value != null)
                            m_valueDisposeAction?.Invoke(kvp.Value.Value.Value);

                        kvp.Value.List?.Clear();
                    }
                }

                m_dict.Clear();
                m_list.Clear();
            }
        }

        /// <summary>
        /// The cache entry, a little struct storing key and value. It's key is
        /// needed for key removal in the cache's dictionary during cache trimming.
        /// </summary>
        private class CacheEntry
        {
            /// <summary>
            /// Stored so eviction from the list tail can also remove the matching dictionary entry.
            /// </summary>
            [NotNull] public TKey Key;
            public         TValue Value;
        }
    }
}
