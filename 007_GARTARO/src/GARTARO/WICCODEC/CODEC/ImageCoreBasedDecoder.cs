/*
 * Decodes an image from a COM stream through SimpleImage and hands size, thumbnail, preview and
 * cropped 32bpp bitmaps to an IDecoder caller. The static constructor runs a one-time environment
 * setup before COPEEnvironment.Initialize: a host-process check, a search for the color-profile
 * root, log paths and heap size. Each instance reads its unscaled size and fixes one downscale,
 * taken from ZoomSteps, that keeps the pixel count under CodecSettings.MaxNumberOfPixels. GetImage
 * renders the requested crop tile by tile and keeps the last rendered strip in LastProcessCache,
 * so later crops inside that strip are cut from it instead of being rendered again. A nested
 * reader turns metadata tags into PROPVARIANTs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using GARTARO.COPE.Core;
using GARTARO.COPE.Core.Metadata;
using GARTARO.ResharperAnnotations;
using GARTARO.WICCODEC.CODEC.Constants;

namespace GARTARO.WICCODEC.CODEC
{
	internal class ImageCoreBasedDecoder : IDecoder, IDisposable
	{
		/// <summary>
		/// One static lock for all instances: the constructor and GetImage both take it, so image
		/// creation and cropped rendering run one at a time process-wide, while GetPreview and
		/// GetThumbnail run without it.
		/// </summary>
		private static readonly object sSync = new object();

		// NOTICE Three places needs an update if more zoom steps should be added.
		// 1: MainWindow.cs Zoom Steps
		// 2: ImageConstants.ValidZoomSteps
		// 3: ImageCoreBasedDecoder.ZoomSteps
		private static readonly float[] ZoomSteps =
		{
			0.001f,
			0.002f,
			0.003f,
			0.004f,
			0.005f,
			0.007f,
			0.01f,
			0.015f,
			0.02f,
			0.03f,
			0.04f,
			0.05f,
			0.0625f,
			0.083333333f,
			0.125f,
			0.166666667f,
			0.25f,
			0.333333333f,
			0.5f
		};

		/// <summary>
		/// Set once in the constructor to either 1 or one ZoomSteps entry, and returned for every
		/// variant.
		/// </summary>
		private readonly float mFullImageScale;
		/// <summary>
		/// Full-resolution size of variant 0, used as the unscaled size for all variants.
		/// </summary>
		private readonly ImageSize mUnscaledImageSize;
		private string mExt;

		[NotNull]
		private SimpleImage mImg;

		/// <summary>
		/// The single most recent strip render with its rectangle in scaled output coordinates;
		/// each cacheable request disposes the old entry and replaces it.
		/// </summary>
		private LastProcessCache mLastProcessedBitmap;

		/// <summary>
		/// Exceptions are caught and traced, so the type initializer itself does not throw; since
		/// StaticInitialization sets its flag before it can throw, a refused or failed setup is not
		/// tried again.
		/// </summary>
		static ImageCoreBasedDecoder()
		{
			try
			{
				Trace.WriteLine("ImageCoreBasedDecoder: starting static init");
				StaticInitialization();
				Trace.WriteLine("ImageCoreBasedDecoder: done static init");
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: ImageCoreBasedDecoder static init failed: " + e);
			}
		}

		public ImageCoreBasedDecoder(IStream stream, string ext)
		{
			lock (sSync)
			{
				mExt = ext;

				SimpleImage img = null;

				img = new SimpleImage(stream, new string[] {ext});

				if (img == null)
				{
					Trace.WriteLine("Cant create image from stream");
					throw new ArgumentNullException("Cant create image from stream");
				}

				mImg = img;

				// Must run before INITIALIZE_FULL_IMAGE_SCALE, which reads mUnscaledImageSize
				// through GetSize(…, true).
				mImg.GetSize(0, out var width, out var height);
				mUnscaledImageSize = new ImageSize {Width = width, Height = height};

				mFullImageScale = INITIALIZE_FULL_IMAGE_SCALE(0);
			}
		}

		public Guid GetPixelFormat()
		{
			// Matches the Format32bppRgb bitmaps built in ProcessToBitmapInTiles, whose memory
			// layout is BGR plus an unused byte, hence 4 bytes per pixel.
			return NativeMethods.GUID_WICPixelFormat32bppBGR;
		}

		public int GetBytesPerPixel()
		{
			return 4;
		}

		public Bitmap GetThumbnail(int variant)
		{
			// The variant is ignored; the image's embedded thumbnail is returned as it is.
			return mImg.GetEmbeddedThumbnail();
		}

		/// <summary>
		/// Partial functionality for delivering previews by the wic preview api.
		/// </summary>
		public Bitmap GetPreview(int variant)
		{
			// CreatePreviews selects the mode: 2 renders at original quality with the longest side
			// scaled to 800, 1 uses the fast quality with 1000, 0 falls back to the thumbnail, and
			// any other value throws. Example: a 6000x4000 variant in mode 1 gives a factor of
			// 1000/6000 ≈ 0.167.
			if (GARTARO.WICCODEC.CODEC.CodecSettings.CreatePreviews == 2)
			{
				Trace.WriteLine("Getting preview - no proxy");
				var factor = GetScaleFactor(800, variant);

				return mImg.ProcessToBitmap(SimpleImage.ProcessQuality.Original, factor);
			}

			if (GARTARO.WICCODEC.CODEC.CodecSettings.CreatePreviews == 1)
			{
				Trace.WriteLine("Getting preview");
				var factor = GetScaleFactor(1000, variant);

				return mImg.ProcessToBitmap(SimpleImage.ProcessQuality.NoAdvancedInterpolationHighSpeed, factor);
			}

			if (GARTARO.WICCODEC.CODEC.CodecSettings.CreatePreviews == 0)
			{
				Trace.WriteLine("Getting thumbnail instead of preview");

				return GetThumbnail(variant);
			}

			Trace.WriteLine("Unknown CreatePreviews value - Throwing exception instead of preview");

			throw new NotImplementedException("Unknown CreatePreviews value - Throwing exception instead of preview");
		}

		public Bitmap GetImage(int cropLeft, int cropTop, int cropRight, int cropBottom, int variant)
		{
			lock (sSync)
			{
				// Crop coordinates are in the scaled output space reported by GetSize(variant,
				// false); ProcessToBitmapInternal maps them back to source pixels.
				var sourceRect = new SimpleImage.CropRectangle(cropLeft, cropTop, cropRight, cropBottom);

				return ProcessToBitmap(sourceRect, variant);
			}
		}

		public string GetOutputProfile()
		{
			return mImg.GetProcessToBitmapOutputProfile();
		}

		public ImageSize GetSize(int variant, bool unscaledSize)
		{
			if (unscaledSize)
			{
				return mUnscaledImageSize;
			}

			// Example: an 8000x6000 image with scale 0.25 reports 2000x1500; rounding keeps odd
			// sizes within one pixel.
			var scale = FULL_IMAGE_SCALE(variant);

			return new ImageSize
			{
				Width = (int)Math.Round(scale * mUnscaledImageSize.Width),
				Height = (int)Math.Round(scale * mUnscaledImageSize.Height)
			};
		}

		public uint AvailableMetadataBlocksCount(int variant)
		{
			// No metadata blocks are reported, whatever the variant.
			return 0;
		}

		public Guid GetContainerFormat()
		{
			// TIFF is reported as the container regardless of the extension passed to the
			// constructor.
			return Constants.ContainerFormats.GUID_CONTAINERFORMAT_TIFF;
		}


		public NativeMethods.IWICMetadataReader GetBlockReaderByIndex(int variant, int blockIndex)
		{
			throw new NotImplementedException();
		}


		/// <summary>
		/// True only when the folder exists and has a "Color Profiles" subfolder; any file-system
		/// exception counts as false.
		/// </summary>
		private static bool IsAColorProfileRootFolder(string path)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					return false;
				}

				if (!Directory.Exists(Path.Combine(path, "Color Profiles")))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		private static readonly object mStaticInitializationLock = new ();

		/// <summary>
		/// Read and set only under mStaticInitializationLock, which makes StaticInitialization run
		/// its body at most once per process.
		/// </summary>
		private static bool mStaticInitializationCalled = false;

		internal static void StaticInitialization()
		{
			lock (mStaticInitializationLock)
			{
				// Only do a static initialization once
				if (mStaticInitializationCalled)
				{
					return;
				}

				mStaticInitializationCalled = true;

				// A refused host process ends the setup with InitializationFailedException before
				// COPE is initialized; the static constructor catches it.
				using (var currentProcess = Process.GetCurrentProcess())
				{
					Trace.WriteLine("Loading WIC codec into process: " + currentProcess.ProcessName);

					// BriviVel is always refused; Media Pro and ImportSrv are refused only when
					// the registry option is set.
					if (currentProcess.ProcessName.Equals("BriviVel", StringComparison.InvariantCultureIgnoreCase) ||
					    ((CodecSettings.PreventLoadingInC1AndMP) &&
					     (currentProcess.ProcessName.Equals("Media Pro", StringComparison.InvariantCultureIgnoreCase) ||
					      currentProcess.ProcessName.Equals("ImportSrv", StringComparison.InvariantCultureIgnoreCase))))
					{
						string exer = "Warning: Won't initialize GARTARO WIC codec in Media Pro - or BriviVel";

						Trace.WriteLine(exer);

						throw new InitializationFailedException(exer);
					}

					Trace.WriteLine("Allowing WIC loading inside all processes");
				}

				// Looks for the color-profile root first in the assembly folder, then two levels
				// up, then one level up. If none qualifies, the one-level-up path is used anyway
				// without a further check.
				string assemblyDirectory = Path.GetDirectoryName(typeof(ImageCoreBasedDecoder).Assembly.Location);

				string iscDirectory = assemblyDirectory;

				if (assemblyDirectory != null)
				{
					if (!IsAColorProfileRootFolder(iscDirectory))
					{
						// We are started in norm mode.
						// Called from a WIC host.
						iscDirectory = Path.Combine(assemblyDirectory, "..\\..");
					}

					if (!IsAColorProfileRootFolder(iscDirectory))
					{
						// We are started in developer mode:
						iscDirectory = Path.Combine(assemblyDirectory, "..");
					}
				}
				else
				{
					// iscDirectory stays null here and is passed to COPE as is.
					Trace.WriteLine("Error: assemblyDirectory == null - something must be wrong");
				}

				Trace.WriteLine("IC init in WIC codec");

				//LOG PATH
				string logPath = CodecSettings.LogPath;

				// Both log paths stay null when the registry path is blank or not an existing
				// directory.
				string logPathICCore = null;
				string logPathCOPE = null;

				if (!string.IsNullOrWhiteSpace(logPath))
				{
					if (Directory.Exists(logPath))
					{
						Trace.WriteLine("Log file path: " + logPath);

						using (var currentProcess = Process.GetCurrentProcess())
						{
							// Process name and id go into the file names so several host processes
							// log to separate files, e.g. "host - 1234 - CopeLog.txt".
							string baseName = Path.Combine(logPath, currentProcess.ProcessName + " - " + currentProcess.Id + " - ");
							logPathICCore = baseName + "ImgCoreLog.txt";
							logPathCOPE = baseName + "CopeLog.txt";
						}
					}
					else
					{
						Trace.WriteLine("Warning: Log file path not valid: " + logPath);
					}
				}

				// The registry heap size applies only to 32-bit processes; 64-bit processes pass
				// -1.
				int heapSize = Environment.Is64BitProcess ? -1 : CodecSettings.HeapSizeFor32BitIC;
				Trace.WriteLine("Initializing COPE with heap size of: " + heapSize);
				COPEEnvironment.Initialize(iscDirectory, logPathICCore, logPathCOPE, heapSize);
			}
		}

		[DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm);

		/// <summary>
		/// Fills a 512-byte buffer, reads it as UTF-16 (at most 256 characters), cuts it at the
		/// first NUL, and resolves it to a full path. Returns an empty string for a null stream, a
		/// file that does not exist, or any exception.
		/// </summary>
		public static string IStreamToValidPath(IStream stream)
		{
			string path = String.Empty;

			if (stream != null)
			{
				try
				{
					byte[] pathBytes = new byte[512];

					IStreamHelpers.Read(stream, pathBytes);

					path = Encoding.Unicode.GetString(pathBytes);

					path = new string(path.TakeWhile(c => c != 0).ToArray());

					path = Path.GetFullPath(path);

					if (string.IsNullOrEmpty(path) || !File.Exists(path))
					{
						path = string.Empty;
					}
				}
				catch
				{
					path = string.Empty;
				}
			}

			return path;
		}

		/// <summary>
		/// No clamping: a 600x400 variant with a desired side of 800 gives 1.33, so small images
		/// are enlarged. A zero-size variant divides by zero in float and gives infinity.
		/// </summary>
		private float GetScaleFactor(int desiredLargestSide, int variant)
		{
			mImg.GetSize(variant, out var w, out var h);
			var maxSide = Math.Max(w, h);
			return desiredLargestSide / (float)maxSide;
		}

		/// <summary>
		/// Requests shorter than both the image and the strip height are widened to a full strip
		/// that starts at the requested top. Example: image height 2000, strip 512, rows 1700–1764
		/// become 1700–2000 (only 300 rows), which is then moved up to 1488–2000. That strip is
		/// rendered, cached, and the original rows are cut from it.
		/// </summary>
		private Bitmap ProcessToBitmap(SimpleImage.CropRectangle sourceRect, int variant)
		{
			var bmp = GetBitmapSectionFromCache(ref sourceRect);

			if (bmp != null)
			{
				return bmp;
			}

			// Keeps the caller's rectangle, because sourceRect may be widened to a strip below.
			var fullRect = sourceRect;

			var size = GetSize(variant, false);
			var renderInStripsHeight = GARTARO.WICCODEC.CODEC.CodecSettings.RenderInStripsOfXPixelsHeight;

			var shouldUseCache = !sourceRect.IsEmpty && sourceRect.Height < size.Height && sourceRect.Height < renderInStripsHeight;
			var canBeUpdated = size.Height > sourceRect.Height;

			if (shouldUseCache && canBeUpdated)
			{
				// Initial update of region
				sourceRect = new SimpleImage.CropRectangle(sourceRect.left, sourceRect.top, sourceRect.right,
				                                           Math.Min(sourceRect.top + renderInStripsHeight, size.Height));

				// Move sourceRect up if it overlaps the edge
				if (sourceRect.Height < renderInStripsHeight)
				{
					sourceRect = new SimpleImage.CropRectangle(sourceRect.left, Math.Max(sourceRect.bottom - renderInStripsHeight, 0), sourceRect.right,
					                                           sourceRect.bottom);
				}
			}

			var img = ProcessToBitmapInTiles(sourceRect, variant);

			if (shouldUseCache)
			{
				if (mLastProcessedBitmap != null)
				{
					mLastProcessedBitmap.Dispose();
				}

				// The cache keeps its own clone because img is either disposed or returned to the
				// caller.
				mLastProcessedBitmap = new LastProcessCache((Bitmap)img.Clone(), sourceRect);

				Bitmap res = GetBitmapSectionFromCache(ref fullRect);

				// If the cut fails, the whole widened strip is returned instead of the requested
				// size.
				if (res != null)
				{
					img.Dispose();
					return res;
				}
			}

			return img;
		}

		// RenderPartially prefers square tiles - This does just a little better
		// This wont work if the whole of the source is to be rendered n tiles.
		// The goal is to find a way to avoid reserving large chuncks of memory while processing the image
		private Bitmap ProcessToBitmapInTiles(SimpleImage.CropRectangle sourceRect, int variant)
		{
			// Columns = ceil(width / maxTile) and tile width = round(width / columns). Example:
			// width 1300 and max tile 512 give 3 columns of 433, so x runs 0, 433, 866, 1299, and
			// the last tile is 1 pixel wide after clamping. Rows work the same way.
			var maxTileSize = (double)CodecSettings.MaxTileSize;

			// X
			var sw = (double)sourceRect.Width;
			var numTilesInColumns = (int)Math.Ceiling(sw / maxTileSize);
			var tileWidth = (int)Math.Round(sw / numTilesInColumns);

			// Y
			var sh = (double)sourceRect.Height;
			var numTilesInLines = (int)Math.Ceiling(sh / maxTileSize);
			var tileHeight = (int)Math.Round(sh / numTilesInLines);

			// Sized to the requested output area; each tile is drawn into it at its offset from
			// the area's origin.
			var bmp = new Bitmap(sourceRect.Width, sourceRect.Height, PixelFormat.Format32bppRgb);

			int y = 0;
			while (y < sourceRect.Height)
			{
				for (int x = 0; x < sourceRect.Width; x += tileWidth)
				{
					int tileTop = sourceRect.top + y;
					int tileLeft = sourceRect.left + x;

					// Right and bottom are clamped so the last column and row stay inside
					// sourceRect.
					var rect = new SimpleImage.CropRectangle(tileLeft, tileTop, 
						Math.Min(tileLeft + tileWidth, sourceRect.right),
						Math.Min(tileTop + tileHeight, sourceRect.bottom));

					// Each tile is disposed after it is drawn; a null tile is skipped and leaves
					// its area unpainted.
					using var tempBmp = ProcessToBitmapInternal(rect, variant);

					if (tempBmp != null)
					{
						using (Graphics gr = Graphics.FromImage(bmp))
						{
							gr.DrawImageUnscaled(tempBmp, rect.X - sourceRect.X, rect.Y - sourceRect.Y);
						}
					}
				}

				y += tileHeight;
			}

			return bmp;
		}

		/// <summary>
		/// Multiplies the output-space rectangle by 1/scale to get source pixels, then lets
		/// SimpleImage render it down at the fixed scale. Example: at scale 0.25, output rows 0–512
		/// read source rows 0–2048. Returns the first bitmap produced, or null if there is none.
		/// </summary>
		private Bitmap ProcessToBitmapInternal(SimpleImage.CropRectangle sourceRect, int variant)
		{
			// scale is defined as the wanted rendersize divided by the source image size.
			var size = GetSize(variant, false);
			var scale = 1d / FULL_IMAGE_SCALE(variant);

			return mImg.ProcessToBitmap(sourceRect.Scale(scale), SimpleImage.ProcessQuality.Original, FULL_IMAGE_SCALE(variant), variant).FirstOrDefault();
		}

		/// <summary>
		/// Returns a new clone of the requested area when the cached strip fully contains it, or
		/// null otherwise. The ref argument is only read. Example: with the strip at rows
		/// 1488–2000, a request at row 1700 becomes local row 212.
		/// </summary>
		private Bitmap GetBitmapSectionFromCache(ref SimpleImage.CropRectangle sourceRect)
		{
			try
			{
				if (mLastProcessedBitmap != null)
				{
					if (mLastProcessedBitmap.SourceRect.Contains(sourceRect))
					{
						// We adjust the source rect to local vars of the image
						var localRect = Rectangle.FromLTRB(
							sourceRect.left - mLastProcessedBitmap.SourceRect.left,
							sourceRect.top - mLastProcessedBitmap.SourceRect.top,
							sourceRect.right - mLastProcessedBitmap.SourceRect.left,
							sourceRect.bottom - mLastProcessedBitmap.SourceRect.top);

						var bmpToCrop = mLastProcessedBitmap.Bitmap;
						var totalSize = new Rectangle(Point.Empty, bmpToCrop.Size);

						// Guard agains a corrupted cache
						if (totalSize.Contains(localRect))
						{
							// The clone belongs to the caller; the cached bitmap stays owned by
							// LastProcessCache.
							return bmpToCrop.Clone(localRect, bmpToCrop.PixelFormat);
						}
					}
				}
			}
			catch
			{
				// Any exception from the cut is traced and results in null, so the caller renders
				// the area again.
				Trace.WriteLine("ERROR: tried to access an area outside the cache");
			}

			return null;
		}

		private float FULL_IMAGE_SCALE(int variant)
		{
			// The variant is ignored; every variant shares the scale fixed at construction.
			return mFullImageScale;
		}

		/// <summary>
		/// If width×height exceeds MaxNumberOfPixels, the scale is the largest ZoomSteps entry
		/// strictly below sqrt(max/total), or the smallest step if none is below it. Example:
		/// 8000x6000 = 48M against 5M gives sqrt ≈ 0.323, so 0.25 is chosen and the output is
		/// 2000x1500. Because the steps end at 0.5, a slightly oversized image also drops to 0.5;
		/// nothing between 0.5 and 1 is ever chosen.
		/// </summary>
		private float INITIALIZE_FULL_IMAGE_SCALE(int variant)
		{
			var size = GetSize(variant, true);
			var maxPixels = CodecSettings.MaxNumberOfPixels;
			var totalPixels = size.Width * size.Height;

			if (totalPixels > maxPixels)
			{
				// Compute the needed scale factor
				var scale = (float)Math.Sqrt((maxPixels / (float)totalPixels));
				// Round this to the closest (lower scale) available in c1 and use this instead. Or default to the smallest step
				var step = ZoomSteps.LastOrDefault(s => s < scale);

				if (step == 0f)
				{
					step = ZoomSteps[0];
				}

				return step;
			}

			return 1;
		}

		public void Dispose()
		{
			// Releases the SimpleImage.
			mImg.Dispose();
		}

		#region Nested type: LastProcessCache

		/// <summary>
		/// Owns the cached bitmap; Dispose frees it and sets Bitmap to null.
		/// </summary>
		private class LastProcessCache : IDisposable
		{
			public LastProcessCache(Bitmap bitmap, SimpleImage.CropRectangle sourceRect)
			{
				Bitmap = bitmap;
				SourceRect = sourceRect;
			}

			public Bitmap Bitmap { get; private set; }

			public SimpleImage.CropRectangle SourceRect { get; private set; }

			public void Dispose()
			{
				if (Bitmap != null)
				{
					Bitmap.Dispose();
				}

				Bitmap = null;
			}
		}

		#endregion

		#region Nested type: MetadataInfoReader

		/// <summary>
		/// Serves one of four tag blocks chosen by index: 0 IFD, 1 EXIF, 2 GPS, 3 IPTC. The
		/// constructor rejects indexes above 3; negative ones pass here and fail later with a plain
		/// Exception in GetMetadataFormat or GetRightBlock.
		/// </summary>
		private class MetadataInfoReader : NativeMethods.IWICMetadataReader
		{
			private readonly int m_blockIndex;
			private readonly MetadataInfo m_info;

			public MetadataInfoReader(MetadataInfo info, int blockIndex)
			{
				if (blockIndex > 3)
				{
					throw new IndexOutOfRangeException();
				}

				m_info = info;
				m_blockIndex = blockIndex;
			}

			#region Implementation of NativeMethods.IWICMetadataReader

			public void GetMetadataFormat(out Guid pguidMetadataFormat)
			{
				switch (m_blockIndex)
				{
					case 0:
						pguidMetadataFormat = MetadataSchemas.GUID_METADATAFORMAT_IFD;
						break;

					case 1:
						pguidMetadataFormat = MetadataSchemas.GUID_METADATAFORMAT_EXIF;
						break;

					case 2:
						pguidMetadataFormat = MetadataSchemas.GUID_METADATAFORMAT_GPS;
						break;

					case 3:
						pguidMetadataFormat = MetadataSchemas.GUID_METADATAFORMAT_IPTC;
						break;

					default:
						throw new Exception();
				}
			}

			public void GetMetadataHandlerInfo(out WIC.IWICMetadataHandlerInfo ppIHandler)
			{
				throw new NotImplementedException();
			}

			public void GetCount(out uint pcCount)
			{
				var tags = GetRightBlock();

				var len = tags.Length;

				pcCount = (uint)(len >= 0 ? len : 0);
			}

			public void GetValueByIndex(uint nIndex, ref NativeMethods.PROPVARIANT pvarSchema, ref NativeMethods.PROPVARIANT pvarId,
			                            ref NativeMethods.PROPVARIANT pvarValue)
			{
				// An index outside the block throws IndexOutOfRangeException; pvarSchema is left
				// untouched.
				MetadataTag tag = GetRightBlock()[nIndex];

				pvarValue = MetadataTagValueToPropVariant(tag);

				// Set Id data
				pvarId.vt = (ushort)NativeMethods.VarEnum.VT_UI4;
				// The tag id is written as an unsigned 32-bit value.
				pvarId.uintVal = tag.TagId;
			}

			public void GetValue(ref NativeMethods.PROPVARIANT pvarSchema, ref NativeMethods.PROPVARIANT pvarId, ref NativeMethods.PROPVARIANT pvarValue)
			{
				throw new NotImplementedException();
			}

			public void GetEnumerator(out NativeMethods.IWICEnumMetadataItem ppIEnumMetadata)
			{
				throw new NotImplementedException();
			}

			private MetadataTag[] GetRightBlock()
			{
				switch (m_blockIndex)
				{
					case 0:
						return m_info.IFDMetadataBlock;

					case 1:
						return m_info.ExifMetadataBlock;

					case 2:
						return m_info.GPSMetadataBlock;

					case 3:
						return m_info.IPTCMetadataBlock;
				}

				throw new Exception();
			}

			#endregion

			#region Internal

			#region Conversion utility

			/// <summary>
			/// Count 1 becomes a scalar picked by tag type. For Count above 1, non-string data of
			/// 1, 2, 4 or 8 bytes is first packed into one scalar, and otherwise a CoTaskMem vector
			/// is built. Count 0 or less leaves the empty PROPVARIANT.
			/// </summary>
			private static NativeMethods.PROPVARIANT MetadataTagValueToPropVariant(MetadataTag tag)
			{
				NativeMethods.PROPVARIANT varVal = new NativeMethods.PROPVARIANT();

				if (tag.Count == 1)
				{
					// Single value element - see http://msdn.microsoft.com/en-us/library/aa380072.aspx
					switch (tag.Type)
					{
						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_BYTE: // [Fall-through!]
						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_UNDEFINED:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI1;
							// Only the first byte is used.
							varVal.cVal = tag.Data[0];
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_LONG:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI4;
							varVal.ulVal = BitConverter.ToUInt32(tag.Data, 0);
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_RATIONAL:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI8;
							// The 8 data bytes are stored as one unsigned 64-bit value.
							varVal.uhVal = BitConverter.ToUInt64(tag.Data, 0);
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SHORT:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI2;
							varVal.uiVal = BitConverter.ToUInt16(tag.Data, 0);
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SIGNED_LONG:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_I4;
							varVal.lVal = BitConverter.ToInt32(tag.Data, 0);
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SIGNED_RATIONAL:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_I8;
							varVal.hVal = BitConverter.ToInt64(tag.Data, 0);
							break;

						case MetadataTag.DataType.WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING:
							varVal.vt = (ushort)NativeMethods.VarEnum.VT_LPWSTR;
							varVal.pwszVal = tag.StringData[0];
							break;
						default:
							throw new ArgumentException("Unsupported exifTagType");
					}
				}
				else if (tag.Count > 1)
				{
					// Strings with several entries always take the vector path below.
					bool success = tag.Type != MetadataTag.DataType.WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING;

					if (success)
					{
						switch (tag.Data.Length)
						{
							case 1:
								varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI1;
								varVal.cVal = tag.Data[0];
								break;
							case 2:
								varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI4;
								varVal.ulVal = BitConverter.ToUInt32(tag.Data, 0);
								break;
							case 4:
								varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI4;
								varVal.ulVal = BitConverter.ToUInt32(tag.Data, 0);
								break;
							case 8:
								varVal.vt = (ushort)NativeMethods.VarEnum.VT_UI8;
								varVal.uhVal = BitConverter.ToUInt64(tag.Data, 0);
								break;
							default:
								success = false;
								break;
						}
					}

					if (!success)
					{
						// Vector element - see http://msdn.microsoft.com/en-us/library/windows/desktop/aa380073(v=vs.85).aspx
						IntPtr valArray = IntPtr.Zero;
						// 4 or 8 bytes depending on process bitness; string vectors hold one
						// pointer per entry.
						int ptrSize = Marshal.SizeOf(typeof(IntPtr));

						if (tag.Type != MetadataTag.DataType.WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING)
						{
							valArray = Marshal.AllocCoTaskMem(tag.Data.Length);
						}
						else
						{
							valArray = Marshal.AllocCoTaskMem(tag.StringData.Length * ptrSize);
						}

						IntPtr[] strData = null;

						success = valArray != IntPtr.Zero;
						if (success)
						{
							if (tag.Type != MetadataTag.DataType.WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING)
							{
								// Setup the data vector
								Marshal.Copy(tag.Data, 0, valArray, tag.Data.Length);
							}
							else
							{
								// JPEG: XP has problem sending string pointer to host inside array vector
								// We work around the problem by single strings in individually alloceted buffers
								strData = new IntPtr[tag.StringData.Length];
								for (int i = 0; i < tag.StringData.Length; ++i)
								{
									// Each string gets its own CoTaskMem buffer, and its pointer
									// goes into the array. On success nothing is freed here; the
									// buffers travel with the returned PROPVARIANT.
									strData[i] = Marshal.StringToCoTaskMemUni(tag.StringData[i]);
									Marshal.WriteIntPtr(valArray, i * ptrSize, strData[i]);
								}
							}
							NativeMethods.CVector valData = new NativeMethods.CVector();
							// Element count, not byte count.
							valData.cElems = (uint)tag.Count;
							valData.pElems = valArray;

							switch (tag.Type)
							{
								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_BYTE:
								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_UNDEFINED:
									varVal.vt = (ushort)(NativeMethods.VarEnum.VT_VECTOR | NativeMethods.VarEnum.VT_UI1);
									varVal.cac = valData;
									break;

								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_RATIONAL:
									varVal.vt = (ushort)(NativeMethods.VarEnum.VT_VECTOR | NativeMethods.VarEnum.VT_UI8);
									varVal.cauh = valData;
									break;

								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SIGNED_RATIONAL:
									varVal.vt = (ushort)(NativeMethods.VarEnum.VT_VECTOR | NativeMethods.VarEnum.VT_I8);
									varVal.cah = valData;
									break;

								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING:
									varVal.vt = (ushort)(NativeMethods.VarEnum.VT_VECTOR | NativeMethods.VarEnum.VT_LPWSTR);
									varVal.calpwstr = valData;
									break;

								// LONG, SHORT and SIGNED_LONG vectors are not supported; they end
								// in the cleanup below and throw.
								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_LONG:
								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SHORT:
								case MetadataTag.DataType.WTS_EXIFTAG_TYPE_EXIF_SIGNED_LONG:
									success = false;
									break;

								default:
									success = false;
									break;
							}
						}

						// Every string buffer and the array are freed before throwing, so a
						// failure leaves no COM allocations behind.
						if (!success)
						{
							if (strData != null)
							{
								foreach (IntPtr s in strData)
								{
									if (s != IntPtr.Zero)
									{
										Marshal.FreeCoTaskMem(s);
									}
								}
							}
							if (valArray != IntPtr.Zero)
							{
								Marshal.FreeCoTaskMem(valArray);
							}
							throw new ArgumentException("Failed to create data vector");
						}
					}
				}
				return varVal;
			}

			#endregion

			#endregion
		}

		#endregion
	}
}
