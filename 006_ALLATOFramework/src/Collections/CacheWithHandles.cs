using System;
using System.Threading;
using ALLATO.Framework.Collections.Concurrent;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    public class CacheWithHandles<TValue> where TValue : class
    {
        [NotNull]
        private readonly Cache<long, TValue> m_cache;

        private long m_uniqueHandleCounter;

        public CacheWithHandles(uint argMaxCapacity)
        {
            m_cache = new Cache<long, TValue>(argMaxCapacity, null);
        }

        public long AddToCache(TValue argValue, long? argKeyToReplace)
        {
            // Interlocked.Increment keeps generated handles unique across threads, the first being
            // 1. A given argKeyToReplace is used as is and does not advance the counter.
            long handle = argKeyToReplace ?? (Interlocked.Increment(ref m_uniqueHandleCounter));
            m_cache.Add(handle, argValue);
            return handle;
        }

        public bool TryGetValue(long argHandle, out TValue argValue)
        {
            return m_cache.TryGet(argHandle, false, out argValue);
        }

        /// <summary>
        /// Check if item is in the cache
        /// </summary>
        /// <param name="argHandle">key to check</param>
        /// <returns>True if in cache, false if no</returns>
        public bool Contains(long argHandle)
        {
            return m_cache.Contains(argHandle);
        }

        /// <summary>
        /// Find an existing item
        /// </summary>
        /// <param name="argIsFound">Predicate which identifies if the value is found</param>
        public TValue FindValue([NotNull] Func<TValue, bool> argIsFound)
        {
            return m_cache.FindValue(argIsFound);
        }

        public void ChangeCacheSize(uint argMaxNumberOfItems)
        {
            m_cache.ChangeCacheSize(argMaxNumberOfItems);
        }
    }
}
