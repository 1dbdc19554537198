namespace ALLATO.Common.ImageCore
{
    using System;
    using System.Reflection;
    using System.Drawing;
    using ALLATO.Framework;

    /// <summary>
    /// Cached (post-processed) thumbs, identified by the <see cref="Id"/> value,
    /// which is a true number from the point of .NET perspective
    /// (to avoid ImageCoreSharedBitmapHandle being wrappable in a SafeHandle in
    /// case the cached item is released).
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public class ImageCoreCachedThumb
    {
        private ulong cacheId;

        /// <summary>
        /// Create the instance of ImageCoreCachedThumb.
        /// </summary>
        /// <param name="cacheId">Id of the item uncached.</param>
        [CLSCompliant(false)]
        public ImageCoreCachedThumb(ulong cacheId)
        {
            this.cacheId = cacheId;
        }

        /// <summary>
        /// Cached (post-processed) thumb ID.
        /// </summary>
        [CLSCompliant(false)]
        public ulong Id
        {
            get
            {
                return this.cacheId;
            }
        }

        /// <summary>
        /// Gets the post processed thumb from the cache.
        /// </summary>
        /// <param name="lowres"><see langword="true" /> to get a low res version of the thumb.</param>
        /// <param name="intendedSize">Intended size for the 'black border prevention algorithm'.</param>
        /// <returns>the post processed image (thumb) or null if not found.</returns>
        private ImageCoreBitmap GetProcessedThumb(bool lowres, Size intendedSize)
        {
            ImgCore.ImageCoreSharedBitmapHandle bh;
            // Fills bh only on success. Callers must hold the cache lock (see
            // GetCopyOfBitmapFromIC_Cache), because the shared bitmap belongs to the cache.
            ImgCore.IC_Result res = ImgCore.ImgCoreDll.ICP_GetProcessedThumb(this.cacheId, lowres, intendedSize.Width, intendedSize.Height, out bh);
            if (res == ImgCore.IC_Result.resOK)
            {
                return new ImageCoreBitmap((ImgCore.ImageCoreBitmapHandle)bh);
            }

            // An abort is logged as a failure. Any other non-OK result quietly gives null.
            if (ImgCore.IC_Result.resAborted == res)
            {
                Log.LogLineAndDebugFail("Error: Failed getting processed thumb: resAborted");
            }

            return null;
        }

        /// <summary>
        /// Lock the processed thumb cache.
        /// </summary>
        /// <returns>Error code as defined in <see cref="ImgCore.IC_Result"/>.</returns>
        private static ImgCore.IC_Result LockProcessedThumbCache()
        {
            return ImgCore.ImgCoreDll.ICP_LockProcessedThumbCache();
        }

        /// <summary>
        /// Unlock the processed thumb cache.
        /// </summary>
        /// <returns>Error code as defined in <see cref="ImgCore.IC_Result"/>.</returns>
        private static ImgCore.IC_Result UnlockProcessedThumbCache()
        {
            return ImgCore.ImgCoreDll.ICP_UnlockProcessedThumbCache();
        }

        /// <summary>
        /// Returns a copy of bmp from provided cache data. The caller is responsible for disposing the returned <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        /// <param name="cacheId">The ID of the cached thumb.</param>
        /// <param name="lowres"><see langword="true" /> to get a low res version of the image</param>
        /// <param name="size">Intended image size (may be required for black borders removal)</param>
        /// <returns>Image (or null).</returns>
        public static Bitmap GetCopyOfBitmapFromIC_Cache(ImageCoreCachedThumb.CachedThumbData cacheId, bool lowres, Size size)
        {
            // An image thumb takes precedence over a movie thumb when both are set.
            if (cacheId.ImageThumb != null)
            {
                try
                {
                    // The lock stays held until the bitmap has been cloned. The clone is
                    // independent of the cache, so disposing the shared bitmap afterwards is fine.
                    // The unlock in finally runs on every exit, including the early null return.
                    LockProcessedThumbCache();
                    using (ImageCoreBitmap bmp = cacheId.ImageThumb.GetProcessedThumb(lowres, size))
                    {
                        // The caller is responsible for disposing the Bitmap.
                        if (bmp == null)
                        {
                            return null;
                        }

                        Bitmap copyOfBitmap = bmp.ToClonedBitmap();
                        return copyOfBitmap;
                    }
                }
                finally
                {
                    UnlockProcessedThumbCache();
                }
            }
            else if (cacheId.MovieThumb != null)
            {
                // The caller is responsible for disposing the Bitmap.
                return (Bitmap)cacheId.MovieThumb.Clone();
            }

            return null;
        }

        /// <summary>
        /// Queries Image Thumb or Movie Thumb
        /// </summary>
        /// <param name="cacheData">The <see cref="ImageCoreCachedThumb.CachedThumbData"/></param>
        /// <returns>Whether anything's cached, or not</returns>
        public static bool IsInCache(ImageCoreCachedThumb.CachedThumbData cacheData)
        {
            // A movie thumb is held in managed memory, so it needs no cache lock.
            if (cacheData.MovieThumb != null)
            {
                return true;
            }

            if (cacheData.ImageThumb != null)
            {
                try
                {
                    LockProcessedThumbCache();
                    // Fetches the thumb only to test whether it exists, then disposes it at once.
                    // Size.Empty is passed because the output size does not matter here.
                    using (ImageCoreBitmap bmp = cacheData.ImageThumb.GetProcessedThumb(false, Size.Empty))
                    {
                        return bmp != null;
                    }
                }
                finally
                {
                    UnlockProcessedThumbCache();
                }
            }

            return false;
        }

        /// <summary>
        /// Set cache size of the processed thumb cache.
        /// </summary>
        /// <param name="capacity">Size to request.</param>
        /// <returns>Error code as defined in <see cref="ImgCore.IC_Result"/>.</returns>
        public static ImgCore.IC_Result SetProcessedThumbCacheSize(int capacity)
        {
            return ImgCore.ImgCoreDll.ICP_SetProcessedThumbCacheSize(capacity);
        }

        /// <summary>
        /// Carries at most one of two sources: a cached image thumb id or an in-memory movie
        /// bitmap. Both null means nothing is cached.
        /// </summary>
        public struct CachedThumbData
        {
            public ImageCoreCachedThumb ImageThumb;

            public Bitmap MovieThumb;
        }
    }
}
