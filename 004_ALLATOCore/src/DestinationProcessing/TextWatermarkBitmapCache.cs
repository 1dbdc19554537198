using System;
using System.Drawing;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Utilities;

using ALLATO.Framework;
using ALLATO.Framework.Collections.Concurrent;
using ALLATO.Framework.Drawing;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.DestinationProcessing
{
	/// <summary>
	/// Creates bitmaps from watermark text and caches them for reuse.
	/// </summary>
	public static class TextWatermarkBitmapCache
	{
		/// <summary>
		/// Max memory for the cache, in pixels.
		/// </summary>
		public const uint WATERMARK_CACHE_CAPACITY_IN_PIXELS = 125000000;

		/// <summary>
		/// Max number of cached watermarks.
		/// </summary>
		public const uint WATERMARK_CACHE_CAPACITY_COUNT = 50;

		/// <summary>
		/// Cache of generated watermarks.
		/// </summary>
		private static readonly MemoryCache<CacheKey, TextWatermark> s_bitmapCache =
			new MemoryCache<CacheKey, TextWatermark>(
				WATERMARK_CACHE_CAPACITY_IN_PIXELS, WATERMARK_CACHE_CAPACITY_COUNT);

		/// <summary>
		/// Creates a new <see cref="TextWatermark"/> from the described text,
		/// or retrieves a prior-created one from cache.
		/// </summary>
		public static TextWatermark GetBitmap(
			string argText, Font argFont, Color argColor,
			bool argTextSizeRelative, float argResolutionInches,
			float argScale = 1f, IEventLogger argEventLog = null)
		{
			// Empty text, a zero scale (magnitude below Single.Epsilon) or an infinite scale
			// returns an empty watermark and never reaches the cache.
			if(String.IsNullOrEmpty(argText) || Math.Abs(argScale) < Single.Epsilon || Single.IsInfinity(argScale))
			{
				return new TextWatermark(null, 0, false);
			}

			// Lookup, rendering and Add share one lock, so two callers asking for the same key
			// cannot both render and add it. Rendering runs while the lock is held, so other
			// callers wait for it.
			lock(s_bitmapCache)
			{
				var key = new CacheKey(argText, argFont, argColor, argTextSizeRelative, argResolutionInches, argScale);
				if(s_bitmapCache.TryGet(key, false, out var ret))
				{
					// Item was already found in cache.
					return ret;
				}

				ret = TextWatermark.CreateTextWatermark(argText, argFont, argColor, argTextSizeRelative, argResolutionInches, argScale);
				// The cost is the pixel area, counted against WATERMARK_CACHE_CAPACITY_IN_PIXELS.
				// For example, a 2000x500 bitmap uses 1,000,000 of 125,000,000.
				s_bitmapCache.Add(key, ret, ret.Size.GetArea());
				if(ret.Cropped)
				{
					// The warning is logged only when the bitmap is first rendered. Later cache
					// hits return the cropped result without logging.
					argEventLog?.LogWarning("Text watermark size exceeded limit.", $"Generating a watermark for text '{argText}' exceeded the size limit", false);
				}
				return ret;
			}
		}

		/// <summary>
		/// Returns the Area of a Size, useful for Cache Volume.
		/// </summary>
		public static uint GetArea(this Size argSize)
		{
			// The product is taken as int before the cast; 400x300 gives 120000.
			return (uint)(argSize.Height * argSize.Width);
		}

		/// <summary>
		/// Unique key for watermark cache.
		/// </summary>
		private class CacheKey
		{
			/// <summary>
			/// Creates a new <see cref="CacheKey"/>
			/// </summary>
			public CacheKey(string argText, Font argFont, Color argColor, bool argTextSizeRelative, float argResolutionInches, float argScale)
			{
				Text = argText;
				Font = argFont;
				Color = argColor;
				TextSizeRelative = argTextSizeRelative;
				ResolutionInches = argResolutionInches;
				Scale = argScale;
			}

			/// <summary>
			/// The original <see cref="Text"/>
			/// </summary>
			public string Text { get; }

			/// <summary>
			/// The original <see cref="Font"/>
			/// </summary>
			public Font Font { get; }

			/// <summary>
			/// The original <see cref="Color" />
			/// </summary>
			public Color Color { get; }

			/// <summary>
			/// The source icc profile path, if any.
			/// </summary>
			public string SourceIccPath { get; }

			/// <summary>
			/// The destination icc profile path, if any.
			/// </summary>
			public string DestinationIccPath { get; }

			/// <summary>
			/// True to make the text size relative to the jobs resolution
			/// </summary>
			public bool TextSizeRelative { get; }

			/// <summary>
			/// Resolution in Inches for scaling text.
			/// </summary>
			public float ResolutionInches { get; }

			/// <summary>
			/// Generic Scaling factor.
			/// </summary>
			public float Scale { get; }
			

			/// <summary>
			/// Creates a hash code for the information in this object.
			/// </summary>
			public override int GetHashCode()
			{
				// Equals and GetHashCode read the same fields, so keys that compare equal always
				// hash alike.
				return 17 * (23 + (Text?.GetHashCode() ?? 0)) * (23 + (Font?.GetHashCode() ?? 0)) * (23 + Color.GetHashCode()) *
				       (23 + (SourceIccPath?.GetHashCode() ?? 0)) * (23 + (DestinationIccPath?.GetHashCode() ?? 0)) * (23 + TextSizeRelative.GetHashCode()) * (23 + ResolutionInches.GetHashCode()) * (23 + Scale.GetHashCode());
			}

			/// <summary>
			/// Compares two <see cref="CacheKey"/> objects for equality.
			/// </summary>
			public override bool Equals(object argObj)
			{
				if(!(argObj is CacheKey key))
				{
					return false;
				}

				// Object.Equals copes with null fields. Floats are compared exactly, so a scale of
				// 1f and 1.0000001f make separate entries.
				return Object.Equals(key.Text, Text) &&
				       Object.Equals(key.Font, Font) && Object.Equals(key.Color, Color) &&
				       Object.Equals(key.SourceIccPath, SourceIccPath) && Object.Equals(key.DestinationIccPath, DestinationIccPath) &&
				       Object.Equals(key.TextSizeRelative, TextSizeRelative) && Object.Equals(key.ResolutionInches, ResolutionInches) && Object.Equals(key.Scale, Scale);
			}
		}

		/// <summary>
		/// Result of generating or retrieving a watermark bitmap from text, with metadata describing it.
		/// </summary>
		public class TextWatermark
		{
			/// <summary>
			/// The bitmap to use.
			/// </summary>
			public ImageCoreBitmap Bitmap { get; }
			
			/// <summary>
			/// Id of the bitmap in graphics system.
			/// </summary>
			public int Id { get; }

			/// <summary>
			/// Size of the bitmap in pixels.
			/// </summary>
			public Size Size { get; }

			/// <summary>
			/// Whether the bitmap was cropped to fit restrictions.
			/// </summary>
			public bool Cropped { get; }

			/// <summary>
			/// Creates a new <see cref="TextWatermark"/>
			/// </summary>
			public TextWatermark(ImageCoreBitmap argBitmap, int argId, bool argCropped)
			{
				Bitmap = argBitmap;
				Id = argId;
				// With no bitmap the size is Size.Empty, so its area is 0.
				Size = argBitmap != null ? new Size(argBitmap.Width, argBitmap.Height) : Size.Empty;
				Cropped = argCropped;
			}

			/// <summary>
			/// Constructs a <see cref="TextWatermark"/> from the given text, font, and color.
			/// </summary>
			public static TextWatermark CreateTextWatermark(string argText, Font argFont, Color argColor,
															bool argTextSizeRelative, float argResolutionInches, float argScale)
			{
				BitmapHelper.TextBitmapResult bitmapResult = BitmapHelper.CreateBitmapFromText(argText, argFont, argColor,
					argTextSizeRelative, argResolutionInches, 100000000, argScale);
				// Every newly rendered watermark takes a fresh id, while cache hits share the id
				// of the stored one. A null bitmap result still takes an id and reports Cropped as
				// false.
				return new TextWatermark(bitmapResult != null ? new ImageCoreBitmap(bitmapResult.Bitmap, true) : null, BitmapCacheIdManager.GetNextFreeCacheId(), bitmapResult?.Cropped ?? false);
			}
		}
	}
}
