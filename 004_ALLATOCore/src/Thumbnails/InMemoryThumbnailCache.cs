/*
 * Keeps processed thumbnails in a CacheWithHandles keyed by long handles and sized by a maximum
 * item count. A ConditionalWeakTable maps each variant to the handle of its latest thumbnail, so a
 * variant can be looked up without being kept alive. AddToCache wraps a processed bitmap with its
 * profile, version and crop before storing it. Readers receive a ThreadSafeThumbnail. It holds the
 * cached bitmap itself when nothing must change, or a private copy taken under a lock on the
 * cached bitmap and then cropped and color-converted. Every reader locks on that cached bitmap
 * object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;
using ALLATO.Common.ColorProfiles;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Threading;
using GARTARO.ResharperAnnotations;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using Rectangle = System.Drawing.Rectangle;
using ColorTransformHelper = ALLATO.Common.ColorTransformHelper;
using System.Linq;

namespace ALLATO.Core.Thumbnails
{
	public class InMemoryThumbnailCache
	{
		[NotNull]
		private readonly CacheWithHandles<BitmapWithProfile> m_thumbnailCache;

		/// <summary>
		/// The handle is boxed in a class because ConditionalWeakTable needs a reference-type
		/// value, and AddToCache then overwrites Id in place.
		/// </summary>
		private class ReferenceCacheId
		{
			public long Id;
		}

		/// <summary>
		/// Keys are held weakly, so a collected variant drops its entry. If the stored handle is no
		/// longer in the cache, the handle lookup simply returns null.
		/// </summary>
		[NotNull]
		readonly ConditionalWeakTable<ICoreVariant, ReferenceCacheId> m_variantToThumbnailCache = new ConditionalWeakTable<ICoreVariant, ReferenceCacheId>();

		public InMemoryThumbnailCache(uint argMaxNumberOfItems)
		{
			m_thumbnailCache = new CacheWithHandles<BitmapWithProfile>(argMaxNumberOfItems);
		}

		public void ChangeCacheSize(uint argMaxNumberOfItems)
		{
			m_thumbnailCache.ChangeCacheSize(argMaxNumberOfItems);
		}

		// This represents the main workflow for getting an image in the cache and returning it.
		// The workflow is the following:
		// 1. Get the cache item from the cache.
		// 2. Make a deep copy of the cached bitmap to avoid locking requirements.
		// 3. If the caller specified a profile different than that of the image in the cache (normally sRGB), then convert the deep copy to match the specified profile.
		// 4. If the caller ask a cropped version (since the image is not displayed in full in the canvas), then do a deep crop to get the thumb with the desired size.
		// 5. Return a deep copy of BitmapSource (WPF) or Bitmap (non-WPF).
		[CanBeNull]
		public ThreadSafeThumbnail TryGetCachedThumb([CanBeNull] ICoreVariant argVariant, [CanBeNull] string argDesiredProfile, bool argShowInCanvasMode)
		{
			// A null variant, an unknown variant or a null box all give null. Otherwise the lookup
			// continues through the handle overload.
			if (argVariant != null && m_variantToThumbnailCache.TryGetValue(argVariant, out var referenceCacheId) && referenceCacheId != null)
				return TryGetCachedThumb(referenceCacheId.Id, argDesiredProfile, argShowInCanvasMode);

			return null;
		}

		[CanBeNull]
		public ThreadSafeThumbnail TryGetCachedThumb(long argHandle, [CanBeNull] string argDesiredProfile, bool argShowInCanvasMode)
		{
			if (!m_thumbnailCache.TryGetValue(argHandle, out BitmapWithProfile bitmap))
				return null;

			return bitmap != null ? MakeThreadSafeThumbnail(argDesiredProfile, argShowInCanvasMode, bitmap) : null;
		}

		[CanBeNull]
		public Size? TryGetCachedThumbSize(long argHandle)
		{
			// Returns null when the handle is absent or its entry has no bitmap. The size is read
			// under the same bitmap lock that every reader takes.
			if (!m_thumbnailCache.TryGetValue(argHandle, out BitmapWithProfile thumb))
				return null;

			var theBitmap = thumb?.Bitmap;

			if (theBitmap == null)
				return null;

			lock (theBitmap)
				return theBitmap.Size;
		}

		/// <summary>
		/// With no profile change and no crop, the result wraps the cached bitmap itself with
		/// mustDisposeBitmap false, so disposing the thumbnail leaves the cache entry intact.
		/// </summary>
		[NotNull]
		private static ThreadSafeThumbnail MakeThreadSafeThumbnail(string argDesiredProfile, bool argShowInCanvasMode,
			BitmapWithProfile argThumb)
		{
			var outBitmap         = argThumb.Bitmap;
			var mustDisposeBitmap = false;

			// Conversion happens only when both profiles are known and differ. A null on either
			// side keeps the pixels unchanged.
			var shouldTransformColorProfile = argDesiredProfile != null && argThumb.ColorProfile != null &&
											  argDesiredProfile != argThumb.ColorProfile;
			// Canvas mode always gets the full bitmap, and a crop with zero width or height means
			// no crop. For example, a 120×80 crop on a 160×120 thumbnail outside canvas mode
			// yields a new 120×80 bitmap.
			var shouldCropImage = !argShowInCanvasMode && argThumb.Crop.Width > 0 && argThumb.Crop.Height > 0;

			if (shouldTransformColorProfile || shouldCropImage)
			{
				// Lock the bitmap to make a deep copy because of later color transformation.
				lock (argThumb.Bitmap)
				{
					if (shouldCropImage)
					{
						// The copy keeps the source pixel format. DrawImage maps the Crop
						// rectangle of the source onto the whole new bitmap at pixel scale, so
						// only the cropped area is copied.
						outBitmap         = new Bitmap(argThumb.Crop.Width, argThumb.Crop.Height, argThumb.Bitmap.PixelFormat);
						mustDisposeBitmap = true;

						using (var graphics = Graphics.FromImage(outBitmap))
							graphics.DrawImage(argThumb.Bitmap, new Rectangle(Point.Empty, outBitmap.Size), argThumb.Crop, GraphicsUnit.Pixel);
					}
					else
					{
						// A profile change without a crop still needs a private copy, because
						// TransformBitmap writes into outBitmap and must not alter the cached
						// bitmap.
						outBitmap         = new Bitmap(argThumb.Bitmap);
						mustDisposeBitmap = true;
					}
				}

				// This step runs outside the lock because outBitmap is now a private copy. It
				// converts from the stored profile to the requested one with perceptual intent on
				// both sides.
				if (shouldTransformColorProfile && argThumb.ColorProfile != null && argDesiredProfile != null)
					using (var transform = new ColorTransformHelper(new[]
					       {
						       new ColorTransformHelper.ProfileAndIntent(argThumb.ColorProfile, RenderingIntentEnum.Perceptual),
						       new ColorTransformHelper.ProfileAndIntent(argDesiredProfile, RenderingIntentEnum.Perceptual)
					       }, false))
					{
						transform.TransformBitmap(outBitmap);
					}
			}

			return new ThreadSafeThumbnail(outBitmap, argThumb.Crop, mustDisposeBitmap);
		}

		/// <summary>
		/// A non-empty argKeyToReplace passes its handle to the cache as the key to replace;
		/// otherwise the cache assigns a handle. The variant's boxed handle is created or
		/// overwritten with the returned one. The result carries that handle, the entry's version
		/// and the task's quality.
		/// </summary>
		public CachedThumbHandleAndVersionNumber AddToCache(
			[CanBeNull] ICoreVariant                             argVariant,
			ProcessedThumbnailTask                 argProcessedThumbnail,
			string                                 argColorProfile,
			CachedThumbHandleAndVersionNumber.VersionInfo                 argVersion,
			[CanBeNull] CachedThumbHandleAndVersionNumber.ThumbnailCacheHandle argKeyToReplace)
		{
			var thumbnail = new BitmapWithProfile(argProcessedThumbnail.SrgbData, argColorProfile, argVersion, argProcessedThumbnail.Crop);

			// The comparison with false also turns a null argKeyToReplace into null, because the
			// null-conditional operator yields null there.
			var ret = m_thumbnailCache.AddToCache(thumbnail, argKeyToReplace?.IsEmpty == false ? (long?) argKeyToReplace.Handle : null);

			if (argVariant != null)
				m_variantToThumbnailCache.GetOrCreateValue(argVariant).Id = ret;

			return new CachedThumbHandleAndVersionNumber(new CachedThumbHandleAndVersionNumber.ThumbnailCacheHandle(ret), thumbnail.Version, argProcessedThumbnail.Quality);
		}

		public bool Contains(long argHandle)
		{
			return m_thumbnailCache.Contains(argHandle);
		}

		/// <summary>
		/// Wraps either the cached bitmap or a private copy. Every access locks the bitmap, and
		/// m_shouldDisposeBitmap decides whether Dispose frees it.
		/// </summary>
		public class ThreadSafeThumbnail : IDisposable
		{
			public Rectangle Crop { get; }

			[NotNull]
			private readonly Bitmap m_bitmap;

			private bool m_shouldDisposeBitmap;
			/// <summary>
			/// The WPF source made from the bitmap, typed object so the class loads where WPF does not.
			/// </summary>
			[CanBeNull]
			private object m_alreadyConvertedBitmapSource;

			public ThreadSafeThumbnail([NotNull] Bitmap argBitmap, Rectangle argCrop, bool argShouldDisposeBitmap)
			{
				Crop                 = argCrop;
				m_bitmap             = argBitmap;
				m_shouldDisposeBitmap = argShouldDisposeBitmap;
			}

			public Size Size
			{
				get
				{
					lock (m_bitmap)
						return m_bitmap.Size;
				}
			}

			public ImageCoreBitmap DeepCopyToAnImageCoreBitmap()
			{
				lock (m_bitmap)
					return new ImageCoreBitmap(m_bitmap, true); // This clones the Bitmap internally.
			}

			/// <summary>
			/// The first 32bpp conversion is kept and returned on later calls. Other pixel formats
			/// go through BitmapHelper on every call and are not kept. On the 32bpp path the new
			/// source is built from m_bitmap, so m_shouldDisposeBitmap is cleared and Dispose no
			/// longer frees it. Freeze makes the source usable from other WPF threads.
			/// </summary>
			public BitmapSource DeepCopyToBitmapSource()
			{
				if (m_alreadyConvertedBitmapSource != null)
					return (BitmapSource)m_alreadyConvertedBitmapSource;

				lock (m_bitmap)
				{
					// For untested bitmaps, fall back to the slow path.
					if (m_bitmap.PixelFormat != PixelFormat.Format32bppPArgb && m_bitmap.PixelFormat != PixelFormat.Format32bppRgb)
						return BitmapHelper.BitmapToBitmapSource(m_bitmap, 96d);

					var bitmap = new SystemDrawingBitmapBitmapSource(m_bitmap);

					m_shouldDisposeBitmap = false;

					bitmap.Freeze();

					m_alreadyConvertedBitmapSource = bitmap;

					return bitmap;
				}
			}

			public void DrawImage([NotNull] Graphics argGraphics, Rectangle argThumbDrawRectangle, double argDpiScalingFactor)
			{
				// These fast settings stay on argGraphics after the call returns.
				argGraphics.CompositingMode = CompositingMode.SourceOver;
				argGraphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
				argGraphics.CompositingQuality = CompositingQuality.HighSpeed;
				argGraphics.SmoothingMode = SmoothingMode.None;

				lock (m_bitmap)
				{
					// Default interpolation is used only when the target is at least
					// argDpiScalingFactor times the bitmap width. For example, with a factor of
					// 1.5 and a 100 px bitmap, a 200 px target gives 2.0, so Default is chosen; a
					// 120 px target gives 1.2, so NearestNeighbor is chosen.
					argGraphics.InterpolationMode = argThumbDrawRectangle.Width / (double)m_bitmap.Size.Width >= argDpiScalingFactor ? InterpolationMode.Default : InterpolationMode.NearestNeighbor;
					argGraphics.DrawImage(m_bitmap, argThumbDrawRectangle);
				}
			}

			public void Dispose()
			{
				// Only a bitmap this wrapper owns is freed. The cached bitmap, or one handed to a
				// BitmapSource, is left alone.
				if (m_shouldDisposeBitmap)
				{
					lock (m_bitmap)
						m_bitmap.Dispose();
				}
			}
		}

		/// <summary>
		/// A cache entry holds the bitmap, the profile of its pixels, its version, and its crop
		/// clamped to the bitmap size.
		/// </summary>
		private class BitmapWithProfile
		{
			[NotNull]
			public readonly Bitmap Bitmap;

			public readonly string ColorProfile;

			[NotNull]
			public readonly CachedThumbHandleAndVersionNumber.VersionInfo Version;

			public readonly Rectangle Crop;

			public BitmapWithProfile([NotNull] Bitmap argBitmap, string argColorProfile, CachedThumbHandleAndVersionNumber.VersionInfo argVersion, Rectangle argCrop)
			{
				NormalizeCrop(argBitmap, ref argCrop);

				Bitmap       = argBitmap;
				ColorProfile = argColorProfile;
				Version      = argVersion;
				Crop         = argCrop;
			}

			/// <summary>
			/// Only width and height are clamped; X and Y stay as given. For example, a 300×200
			/// crop on a 256×256 bitmap becomes 256×200.
			/// </summary>
			private static void NormalizeCrop(System.Drawing.Image argBitmap, ref Rectangle argCrop)
			{
				if (argBitmap == null)
					return;

				argCrop.Width  = Math.Min(argCrop.Width,  argBitmap.Width);
				argCrop.Height = Math.Min(argCrop.Height, argBitmap.Height);
			}
		}
	}
}
