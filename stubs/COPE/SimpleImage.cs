// Stand-in for SimpleImage of the COPE processing engine library (GARTARO.COPE.Core), which the WIC codec
// decodes through. It reads what the file's TIFF container says (the sizes of the images it holds) and
// takes its pixel buffers from the image engine's stand-in (ImgCore.ImgCoreDll), which renders nothing:
// the pixels stay blank.
using System;
using System.Collections.Generic;
using System.Drawing;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ImgCore;

namespace GARTARO.COPE.Core
{
	public partial class SimpleImage : IDisposable
	{
		/// <summary>
		/// The raw formats that are TIFF containers, by extension.
		/// </summary>
		private static readonly string[] s_tiffContainers = { "MOS", "IIQ", "TIF", "TIFF" };

		/// <summary>
		/// Width and height of each image in the file, in file order.
		/// </summary>
		private readonly List<Size> m_images;

		public enum ProcessQuality
		{
			Original,
			NoAdvancedInterpolationHighSpeed
		}

		/// <summary>
		/// A rectangle by its edges; right and bottom are exclusive.
		/// </summary>
		public struct CropRectangle
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			public CropRectangle(int argLeft, int argTop, int argRight, int argBottom)
			{
				left = argLeft;
				top = argTop;
				right = argRight;
				bottom = argBottom;
			}

			public int X => left;

			public int Y => top;

			public int Width => right - left;

			public int Height => bottom - top;

			public bool IsEmpty => Width <= 0 || Height <= 0;

			public bool Contains(CropRectangle argOther)
			{
				return argOther.left >= left && argOther.top >= top && argOther.right <= right && argOther.bottom <= bottom;
			}

			public CropRectangle Scale(double argScale)
			{
				return new CropRectangle((int)Math.Round(left * argScale), (int)Math.Round(top * argScale),
					(int)Math.Round(right * argScale), (int)Math.Round(bottom * argScale));
			}
		}

		/// <summary>
		/// Opens the image in the stream as one of the given formats (extensions without the dot).
		/// Throws InvalidDataException when it is none of them.
		/// </summary>
		public SimpleImage(IStream argStream, string[] argExtensions)
		{
			if (argExtensions == null || !argExtensions.Any(e => s_tiffContainers.Contains(e, StringComparer.OrdinalIgnoreCase)))
			{
				throw new InvalidDataException("Not a format this engine reads: " + string.Join(", ", argExtensions ?? new string[0]));
			}
			IStreamHelpers.Seek(argStream, 0, SeekOrigin.Begin);
			using (var content = new MemoryStream())
			{
				var buffer = new byte[1 << 16];
				int read;
				while ((read = IStreamHelpers.Read(argStream, buffer)) > 0)
				{
					content.Write(buffer, 0, read);
				}
				m_images = ReadTiffImageSizes(content.ToArray());
			}
		}

		/// <summary>
		/// Reads the ImageWidth and ImageLength of every IFD in the chain of a TIFF container.
		/// </summary>
		private static List<Size> ReadTiffImageSizes(byte[] argFile)
		{
			if (argFile.Length < 8 || !((argFile[0] == 'I' && argFile[1] == 'I') || (argFile[0] == 'M' && argFile[1] == 'M')))
			{
				throw new InvalidDataException("No TIFF container");
			}
			bool little = argFile[0] == 'I';
			Func<long, int, uint> read = (offset, size) =>
			{
				if (offset < 0 || offset + size > argFile.Length)
				{
					throw new InvalidDataException("TIFF container is cut off");
				}
				uint value = 0;
				for (int i = 0; i < size; i++)
				{
					value |= (uint)argFile[offset + (little ? i : size - 1 - i)] << (8 * i);
				}
				return value;
			};
			if (read(2, 2) != 42)
			{
				throw new InvalidDataException("No TIFF container");
			}
			var sizes = new List<Size>();
			var seen = new HashSet<uint>();
			for (uint ifd = read(4, 4); ifd != 0 && seen.Add(ifd); ifd = read(ifd + 2 + 12 * read(ifd, 2), 4))
			{
				uint width = 0, height = 0;
				for (uint entry = 0; entry < read(ifd, 2); entry++)
				{
					long at = ifd + 2 + 12 * entry;
					uint tag = read(at, 2);
					uint value = read(at + 2, 2) == 3 ? read(at + 8, 2) : read(at + 8, 4);
					if (tag == 256)
					{
						width = value;
					}
					else if (tag == 257)
					{
						height = value;
					}
				}
				if (width > 0 && height > 0)
				{
					sizes.Add(new Size((int)width, (int)height));
				}
			}
			if (sizes.Count == 0)
			{
				throw new InvalidDataException("The TIFF container holds no image");
			}
			return sizes;
		}

		private Size FullSize => m_images.OrderByDescending(s => (long)s.Width * s.Height).First();

		/// <summary>
		/// The size of the full image; every variant is the same image.
		/// </summary>
		public void GetSize(int argVariant, out int argWidth, out int argHeight)
		{
			argWidth = FullSize.Width;
			argHeight = FullSize.Height;
		}

		/// <summary>
		/// The smallest image the file holds.
		/// </summary>
		public Bitmap GetEmbeddedThumbnail()
		{
			var thumbnail = m_images.OrderBy(s => (long)s.Width * s.Height).First();
			return EngineBitmap(thumbnail.Width, thumbnail.Height);
		}

		public Bitmap ProcessToBitmap(ProcessQuality argQuality, float argScale)
		{
			return EngineBitmap(Math.Max(1, (int)Math.Round(FullSize.Width * argScale)), Math.Max(1, (int)Math.Round(FullSize.Height * argScale)));
		}

		/// <summary>
		/// argSourceRect is in full-image pixels; the result is that region at argScale.
		/// </summary>
		public IEnumerable<Bitmap> ProcessToBitmap(CropRectangle argSourceRect, ProcessQuality argQuality, float argScale, int argVariant)
		{
			if (argSourceRect.IsEmpty)
			{
				return new Bitmap[0];
			}
			return new[] { EngineBitmap(Math.Max(1, (int)Math.Round(argSourceRect.Width * argScale)), Math.Max(1, (int)Math.Round(argSourceRect.Height * argScale))) };
		}

		/// <summary>
		/// The engine renders into sRGB; no profile file goes with it here.
		/// </summary>
		public string GetProcessToBitmapOutputProfile()
		{
			return null;
		}

		/// <summary>
		/// A bitmap over a pixel buffer of the image engine.
		/// </summary>
		private static Bitmap EngineBitmap(int argWidth, int argHeight)
		{
			using (var buffer = ImgCoreDll.ICB_CreateARGB8(argWidth, argHeight))
			{
				if (buffer.IsInvalid)
				{
					throw new OutOfMemoryException("No pixel buffer of " + argWidth + " x " + argHeight);
				}
				using (var view = new Bitmap(argWidth, argHeight, ImgCoreDll.ICB_GetStride(buffer), PixelFormat.Format32bppRgb, ImgCoreDll.ICB_GetData(buffer)))
				{
					return view.Clone(new Rectangle(0, 0, argWidth, argHeight), PixelFormat.Format32bppRgb);
				}
			}
		}

		public void Dispose()
		{
			m_images.Clear();
		}
	}
}
