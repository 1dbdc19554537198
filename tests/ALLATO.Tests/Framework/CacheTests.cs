/*
 * Checks that Cache and MemoryCache hand each value they drop to the callback given to their
 * constructor, here a list that records it, whether the value is dropped by eviction or by Clear.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework.Collections.Concurrent;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class CacheTests
    {
        [Fact]
        public void TheLeastRecentlyUsedEntryIsEvictedAndDisposed()
        {
            var disposed = new List<string>();
            var cache = new Cache<int, string>(2, disposed.Add);
            cache.Add(1, "one");
            cache.Add(2, "two");
            // Reading key 1 marks it as used, so with a capacity of two, key 2 becomes the least
            // recently used.
            Assert.True(cache.TryGet(1, false, out _));

            // A third key over capacity evicts key 2 and passes "two" to the callback.
            cache.Add(3, "three");

            Assert.True(cache.Contains(1));
            Assert.False(cache.Contains(2));
            Assert.Equal(new[] { "two" }, disposed);
        }

        [Fact]
        public void ClearingTheCacheDisposesEveryValue()
        {
            var disposed = new List<string>();
            var cache = new Cache<int, string>(2, disposed.Add);
            cache.Add(1, "one");
            cache.Add(2, "two");

            cache.Clear();

            Assert.False(cache.Contains(1));
            // Sorted, so the check does not depend on the order in which Clear disposes the
            // values.
            Assert.Equal(new[] { "one", "two" }, disposed.OrderBy(v => v));
        }

        [Fact]
        public void ClearingTheMemoryCacheDisposesEveryValue()
        {
            var disposed = new List<string>();
            var cache = new MemoryCache<int, string>(100, 0, disposed.Add);
            cache.Add(1, "one", 10);
            cache.Add(2, "two", 10);

            cache.Clear();

            Assert.False(cache.Contains(1));
            Assert.Equal(new[] { "one", "two" }, disposed.OrderBy(v => v));
        }
    }
}
