/*
 * Scales watermark bitmaps and keeps the results in a shared static memory cache. The cache is
 * keyed by the source bitmap instance together with the scale. GetBitmap answers from the cache
 * when it can. Otherwise it scales the watermark, capping the area of the result, logs an event
 * when the cap was applied and stores the result with its pixel area as the cost. A zero or
 * infinite scale gives an empty watermark that is never cached.
 */
using System;
using System.Windows.Media.Imaging;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.Framework;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Collections.Concurrent;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Utilities;

namespace ALLATO.Core.DestinationProcessing
{
    static class ImageWatermarkBitmapCache
    {
        /// <summary>
        /// Largest pixel area, width times height, that a scaled watermark may have; larger
        /// requests are shrunk to this area.
        /// </summary>
        private const double MAX_AREA_SCALED_WATERMARK_DIMENSIONS = 1e8;
        /// <summary>
        /// Size limit handed to the shared cache together with the item limit below; each entry's
        /// cost is its pixel area.
        /// </summary>
        private const uint WatermarkMaxCacheSizeBytes = 125000000;
        private const uint WatermarkMaxCacheItems = 50;

        /// <summary>
        /// Immutable result holding the scaled image, a cache id and its size. Cropped marks that
        /// the requested scale was reduced to respect the area cap.
        /// </summary>
        public class ScaledWatermark
        {
            public ImageCoreBitmap ScaledImage { get; }
            public int Id { get; }
            public System.Drawing.Size Size { get; }
            public bool Cropped { get; }

            public ScaledWatermark(ImageCoreBitmap argScaledWatermark, int argId, bool argCropped)
            {
                ScaledImage = argScaledWatermark;
                Id = argId;
                Cropped = argCropped;
                // A null image, as used for zero or infinite scales, gives Size.Empty.
                Size = argScaledWatermark != null ? new System.Drawing.Size(argScaledWatermark.Width, argScaledWatermark.Height) : System.Drawing.Size.Empty;
            }

            /// <summary>
            /// Scales with the requested factor unless the result would exceed the area cap.
            /// Example: 20000 x 10000 at scale 1 gives 2e8 pixels, so scale becomes sqrt(1e8 / 2e8)
            /// = 0.7071 and the result is ceil(14142.1) x ceil(7071.07) = 14143 x 7072.
            /// </summary>
            public static ScaledWatermark ScaleWatermark(BitmapSource argWatermark, double argScale)
            {
                var scaleWatermarkSizeExceededMaxAllowedSize = false;
                var origWatermarkSize = new System.Drawing.Size(argWatermark.PixelWidth, argWatermark.PixelHeight);
                var newWatermarkWidth = Math.Ceiling((origWatermarkSize.Width * argScale));
                var newWatermarkHeight = Math.Ceiling((origWatermarkSize.Height* argScale));

                if (newWatermarkWidth * newWatermarkHeight > MAX_AREA_SCALED_WATERMARK_DIMENSIONS)
                {
                    // Computed from the original area so that the new size just meets the cap
                    // while keeping the aspect ratio.
                    argScale = Math.Sqrt(MAX_AREA_SCALED_WATERMARK_DIMENSIONS / ((double)origWatermarkSize.Width * (double)origWatermarkSize.Height));
                    scaleWatermarkSizeExceededMaxAllowedSize = true;
                }

                var scaledWatermark =
                    BitmapHelper.ScaleBitmap(argWatermark,
                        (int)(Math.Ceiling(origWatermarkSize.Width * argScale)),
                        (int)(Math.Ceiling(origWatermarkSize.Height * argScale)));

                if (scaledWatermark == null)
                {
                    // If we fail to scale the watermark, we just use the unscaled one.
                    scaledWatermark = argWatermark;
                    Log.LogLineAndDebugFail("Warning: Couldn't scale the watermark - using unscaled version");
                }

                // Each new scaled watermark gets a fresh id from BitmapCacheIdManager. Cropped
                // stays true even when scaling failed and the unscaled bitmap is used.
                return new ScaledWatermark(new ImageCoreBitmap(scaledWatermark), BitmapCacheIdManager.GetNextFreeCacheId(), scaleWatermarkSizeExceededMaxAllowedSize);
            }
        }

        /// <summary>
        /// Process-wide cache shared by all callers of GetBitmap.
        /// </summary>
        private static readonly MemoryCache<CacheKey, ScaledWatermark> s_bitmapCache = new MemoryCache<CacheKey, ScaledWatermark>(WatermarkMaxCacheSizeBytes, WatermarkMaxCacheItems);
        
        public static ScaledWatermark GetBitmap(BitmapSource argWatermark, float argScale, IEventLogger argEventLog = null)
        {
            // Zero and infinite scales get an empty result with id 0 and are not added to the
            // cache.
            if (Math.Abs(argScale) < float.Epsilon || float.IsInfinity(argScale))
                return new ScaledWatermark(null, 0, false);

            var cachedKey = new CacheKey(argWatermark, argScale);

            ScaledWatermark result;

            if (s_bitmapCache.TryGet(cachedKey, false, out result))
                return result;

            result = ScaledWatermark.ScaleWatermark(argWatermark, argScale);
            // The warning is logged only when an event logger is given; the capped result is still
            // cached and returned.
            if (result.Cropped && argEventLog != null)
            {
                // Create the event
                argEventLog.LogWarning("Watermark size exceeded limit.", "Scaling a watermark exceeded the size limit. The size has been clipped", false);
            }

            s_bitmapCache.Add(cachedKey, result, TextWatermarkBitmapCache.GetArea(result.Size));

            return result;
        }

        /// <summary>
        /// Cache key that matches only the same bitmap instance at exactly the same float scale;
        /// equal-looking bitmaps from different instances are cached separately.
        /// </summary>
        private class CacheKey
        {
            public BitmapSource Bitmap { get; }

            public float Scale { get; }

            public CacheKey(BitmapSource argBitmap, float argScale)
            {
                Bitmap = argBitmap;
                Scale = argScale;
            }

            public override int GetHashCode()
            {
                return Bitmap.GetHashCode() ^ Scale.GetHashCode();
            }

            public override bool Equals(object argObj)
            {
                var other = argObj as CacheKey;

                if (other == null)
                    return false;

                return ReferenceEquals(other.Bitmap, Bitmap) && other.Scale == Scale;
            }
        }
    }
}
