/*
 * Exercises an in-memory thumbnail cache that holds two entries. A helper wraps a new bitmap of a
 * given size and crop in a processed-thumbnail task and adds it to the cache, optionally in place
 * of an existing handle. The test reads one entry back cropped and whole, replaces it, and then
 * adds two more so the oldest has to leave.
 */
using System.Drawing;
using ALLATO.Core;
using ALLATO.Core.Thumbnails;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class ThumbnailMemoryCacheTests
    {
        /// <summary>
        /// Each call adds a fresh bitmap with the sRGB profile name and version 0; argReplace, when
        /// given, is the handle the new entry takes the place of.
        /// </summary>
        private static CachedThumbHandleAndVersionNumber Add(InMemoryThumbnailCache argCache, Size argSize, Rectangle argCrop,
            CachedThumbHandleAndVersionNumber.ThumbnailCacheHandle argReplace = null)
        {
            var task = new ProcessedThumbnailTask(ProcessThumbnailTaskResult.CreatedBrandNewBestQualityThumb, new Bitmap(argSize.Width, argSize.Height),
                new VariantSettings.ProcessCounters(), argCrop, CachedThumbHandleAndVersionNumber.ThumbnailQualitiesEnum.processed);
            return argCache.AddToCache(null, task, "sRGB.icc", new CachedThumbHandleAndVersionNumber.VersionInfo(null, 0), argReplace);
        }

        [Fact]
        public void CachedThumbnailsComeBackCroppedOrWholeAndTheOldestLeavesWhenFull()
        {
            var cache = new InMemoryThumbnailCache(2);
            var first = Add(cache, new Size(100, 80), new Rectangle(10, 10, 50, 40));

            // With a profile name and false, the 100 by 80 thumb comes back as its 50 by 40 crop;
            // with null and true it comes back whole.
            using (var cropped = cache.TryGetCachedThumb(first.ThumbnailHandle.Handle, "sRGB.icc", false))
                Assert.Equal(new Size(50, 40), cropped.Size);
            using (var whole = cache.TryGetCachedThumb(first.ThumbnailHandle.Handle, null, true))
                Assert.Equal(new Size(100, 80), whole.Size);

            var replaced = Add(cache, new Size(60, 60), Rectangle.Empty, first.ThumbnailHandle);
            Assert.Equal(new Size(60, 60), cache.TryGetCachedThumbSize(replaced.ThumbnailHandle.Handle));

            // With capacity 2, adding second and then third pushes out the replaced entry, the
            // oldest one left, and keeps both new ones.
            var second = Add(cache, new Size(30, 20), Rectangle.Empty);
            var third = Add(cache, new Size(40, 20), Rectangle.Empty);
            Assert.False(cache.Contains(replaced.ThumbnailHandle.Handle));
            Assert.True(cache.Contains(second.ThumbnailHandle.Handle) && cache.Contains(third.ThumbnailHandle.Handle));
        }
    }
}
