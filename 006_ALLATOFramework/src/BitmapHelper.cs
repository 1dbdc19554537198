using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ALLATO.Framework
{
	/// <summary>Copies, scales, loads and renders bitmaps (System.Drawing; WPF for BitmapSource results).</summary>
	public static class BitmapHelper
	{
		private const int c_propertyTagExifUserComment = 0x9286;

		public class TextBitmapResult
		{
			public Bitmap Bitmap { get; set; }

			/// <summary>True when the text had to be drawn smaller to stay within the pixel limit.</summary>
			public bool Cropped { get; set; }
		}

		/// <summary>
		/// Draws the text on a transparent bitmap just large enough for it. The font size is in points at
		/// argResolutionInches pixels per inch, or in pixels when argTextSizeRelative; argScale scales it.
		/// A result above argMaxPixels pixels is drawn smaller to fit, and reported as cropped.
		/// </summary>
		public static TextBitmapResult CreateBitmapFromText(string argText, Font argFont, Color argColor, bool argTextSizeRelative,
			float argResolutionInches, int argMaxPixels, float argScale)
		{
			if (string.IsNullOrEmpty(argText) || argFont == null)
			{
				return null;
			}

			var pixelSize = (argTextSizeRelative ? argFont.Size : argFont.SizeInPoints * argResolutionInches / 72f) * argScale;
			var size = MeasureText(argText, argFont, pixelSize);
			var cropped = false;
			if (argMaxPixels > 0 && (double)size.Width * size.Height > argMaxPixels)
			{
				pixelSize *= (float)Math.Sqrt(argMaxPixels / ((double)size.Width * size.Height));
				size = MeasureText(argText, argFont, pixelSize);
				cropped = true;
			}

			var bitmap = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1), PixelFormat.Format32bppArgb);
			using (var font = new Font(argFont.FontFamily, Math.Max(pixelSize, 0.1f), argFont.Style, GraphicsUnit.Pixel))
			using (var graphics = Graphics.FromImage(bitmap))
			using (var brush = new SolidBrush(argColor))
			{
				graphics.Clear(Color.Transparent);
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				graphics.DrawString(argText, font, brush, 0, 0, StringFormat.GenericTypographic);
			}

			return new TextBitmapResult { Bitmap = bitmap, Cropped = cropped };
		}

		public static Bitmap CreateBitmapFromText(string argText, Font argFont, Color argColor, bool argTextSizeRelative,
			float argResolutionInches, int argMaxPixels)
		{
			return CreateBitmapFromText(argText, argFont, argColor, argTextSizeRelative, argResolutionInches, argMaxPixels, 1f)?.Bitmap;
		}

		/// <summary>A new bitmap of the given size drawn with high-quality scaling; null when it cannot be made.</summary>
		public static Bitmap ScaleBitmap(Bitmap argSource, int argWidth, int argHeight)
		{
			try
			{
				var scaled = new Bitmap(argWidth, argHeight, PixelFormat.Format32bppArgb);
				using (var graphics = Graphics.FromImage(scaled))
				{
					graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
					graphics.DrawImage(argSource, new Rectangle(0, 0, argWidth, argHeight));
				}

				return scaled;
			}
			catch (Exception ex)
			{
				Log.LogException(Log.TraceLevel.Warning, Log.TraceTag.Application, ex, "Unable to scale a bitmap");
				return null;
			}
		}

		/// <summary>The WPF image scaled to the given size; null when it cannot be made.</summary>
		public static BitmapSource ScaleBitmap(BitmapSource argSource, int argWidth, int argHeight)
		{
			try
			{
				var scaled = new TransformedBitmap(argSource, new ScaleTransform((double)argWidth / argSource.PixelWidth, (double)argHeight / argSource.PixelHeight));
				scaled.Freeze();
				return scaled;
			}
			catch (Exception ex)
			{
				Log.LogException(Log.TraceLevel.Warning, Log.TraceTag.Application, ex, "Unable to scale a bitmap");
				return null;
			}
		}

		/// <summary>A frozen BGRA copy of the bitmap with the given resolution.</summary>
		public static BitmapSource BitmapToBitmapSource(Bitmap argBitmap, double argDpi)
		{
			var data = argBitmap.LockBits(new Rectangle(0, 0, argBitmap.Width, argBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				var source = BitmapSource.Create(data.Width, data.Height, argDpi, argDpi, PixelFormats.Bgra32, null, data.Scan0, data.Stride * data.Height, data.Stride);
				source.Freeze();
				return source;
			}
			finally
			{
				argBitmap.UnlockBits(data);
			}
		}

		/// <summary>Loads the file without keeping it open; argComment gets its EXIF user comment, if any.</summary>
		public static Bitmap LoadBitmapFromFile(string argFilePath, ref string argComment)
		{
			// The stream must live as long as the bitmap, so it is handed to it.
			var bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(argFilePath)));
			foreach (var property in bitmap.PropertyItems)
			{
				if (property.Id == c_propertyTagExifUserComment && property.Value != null)
				{
					argComment = Encoding.UTF8.GetString(property.Value).TrimEnd('\0');
				}
			}

			return bitmap;
		}

		/// <summary>
		/// Decodes the image and converts it to the colour space of the ICC profile at argIccPath (when
		/// given); argMaxPixelCount above 0 scales larger images down to that many pixels.
		/// </summary>
		public static BitmapSource LoadImageAndConvertToColorSpace(string argPath, string argIccPath, int argMaxPixelCount)
		{
			var decoder = BitmapDecoder.Create(new Uri(Path.GetFullPath(argPath)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
			BitmapSource image = decoder.Frames[0];
			if (argMaxPixelCount > 0 && (double)image.PixelWidth * image.PixelHeight > argMaxPixelCount)
			{
				var scale = Math.Sqrt(argMaxPixelCount / ((double)image.PixelWidth * image.PixelHeight));
				image = new TransformedBitmap(image, new ScaleTransform(scale, scale));
			}

			if (!string.IsNullOrEmpty(argIccPath) && File.Exists(argIccPath))
			{
				var sourceContext = new ColorContext(image.Format);
				image = new ColorConvertedBitmap(image, sourceContext, new ColorContext(new Uri(Path.GetFullPath(argIccPath))), PixelFormats.Bgra32);
			}

			image.Freeze();
			return image;
		}

		/// <summary>A new bitmap holding a copy of native pixel rows of the given stride.</summary>
		public static Bitmap DeepCopyBitmap(int argWidth, int argHeight, int argStride, IntPtr argData, PixelFormat argPixelFormat)
		{
			var bitmap = new Bitmap(argWidth, argHeight, argPixelFormat);
			CopyDataIntoImage(argWidth, argHeight, argStride, argData, argPixelFormat, bitmap);
			return bitmap;
		}

		/// <summary>Copies native pixel rows of the given stride into the bitmap, row by row.</summary>
		public static void CopyDataIntoImage(int argWidth, int argHeight, int argStride, IntPtr argData, PixelFormat argPixelFormat, Bitmap argTarget)
		{
			var data = argTarget.LockBits(new Rectangle(0, 0, argWidth, argHeight), ImageLockMode.WriteOnly, argPixelFormat);
			try
			{
				var rowBytes = Math.Min(argStride, data.Stride);
				var row = new byte[rowBytes];
				for (var y = 0; y < argHeight; y++)
				{
					Marshal.Copy(argData + y * argStride, row, 0, rowBytes);
					Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, rowBytes);
				}
			}
			finally
			{
				argTarget.UnlockBits(data);
			}
		}

		public static void ZeroMemory(IntPtr argMemory, int argSize)
		{
			Marshal.Copy(new byte[argSize], 0, argMemory, argSize);
		}

		private static Size MeasureText(string argText, Font argFont, float argPixelSize)
		{
			using (var font = new Font(argFont.FontFamily, Math.Max(argPixelSize, 0.1f), argFont.Style, GraphicsUnit.Pixel))
			using (var scratch = new Bitmap(1, 1))
			using (var graphics = Graphics.FromImage(scratch))
			{
				var size = graphics.MeasureString(argText, font, PointF.Empty, StringFormat.GenericTypographic);
				return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}
	}
}
