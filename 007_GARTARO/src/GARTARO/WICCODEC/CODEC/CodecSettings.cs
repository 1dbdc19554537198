using System;
using Microsoft.Win32;

namespace GARTARO.WICCODEC.CODEC
{
	/// <summary>
	/// Tuning values read once per process from the registry; after the first read, changes take
	/// effect only on the next load.
	/// </summary>
	internal static class CodecSettings
	{
		/// <summary>
		/// Registry.GetValue returns null when the key is missing, so each cast below throws and
		/// the catch keeps the default.
		/// </summary>
		private const string CODEC_SETTINGS_REGKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\BriviVel\BriviVel";

		private static readonly Lazy<int> m_heapSizeFor32BitIC = new Lazy<int>(InitializeHeapSizeFor32BitIC,
		                                                                       System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<int> m_maxNumberOfPixels = new Lazy<int>(InitializeMaxNumberOfPixels,
		                                                                      System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<int> m_createPreviews = new Lazy<int>(InitializeCreatePreviews,
		                                                                   System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<int> m_thumbnaiSize = new Lazy<int>(InitializeThumbSize,
		                                                                 System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<bool> m_includeSettingsInMetadata = new Lazy<bool>(InitializeUseSettingsInMetadata,
		                                                                                System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<string> m_logPath = new Lazy<string>(InitializeLogPath,
		                                                                  System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		private static readonly Lazy<bool> m_preventLoadingInC1AndMP = new Lazy<bool>(InitializePreventLoadingInC1AndMP,
		                                                                              System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		/// <summary>
		/// The settings from here on may run their initializer on more than one thread at once; the
		/// first value stored wins.
		/// </summary>
		private static readonly Lazy<int> m_initializeRenderInStripsOfXPixelsHeight = new Lazy<int>(InitializeRenderInStripsOfXPixelsHeight,
		                                                                                            System.Threading.LazyThreadSafetyMode.PublicationOnly);

		private static readonly Lazy<int> m_initializeUpscaleIfImageIsBiggerThanXPixels = new Lazy<int>(InitializeUpscaleIfImageIsBiggerThanXPixels,
		                                                                                                System.Threading.LazyThreadSafetyMode.PublicationOnly);

		private static readonly Lazy<bool> m_handleJPGAndTiff = new Lazy<bool>(InitializeHandleJPGAndTIFF,
		                                                                       System.Threading.LazyThreadSafetyMode.PublicationOnly);

		private static readonly Lazy<int> m_initializeMaxTileSize = new Lazy<int>(InitializeMaxTileSize,
		                                                                          System.Threading.LazyThreadSafetyMode.PublicationOnly);

		public static int HeapSizeFor32BitIC => m_heapSizeFor32BitIC.Value;

		public static int MaxNumberOfPixels => m_maxNumberOfPixels.Value;

		public static int CreatePreviews => m_createPreviews.Value;

		public static int ThumbnailSize => m_thumbnaiSize.Value;

		public static bool IncludeSettingsInMetadata => m_includeSettingsInMetadata.Value;

		public static string LogPath => m_logPath.Value;

		public static bool PreventLoadingInC1AndMP => m_preventLoadingInC1AndMP.Value;

		public static bool HandleJPGAndTiff => m_handleJPGAndTiff.Value;

		public static int RenderInStripsOfXPixelsHeight => m_initializeRenderInStripsOfXPixelsHeight.Value;

		public static int UpscaleIfImageIsBiggerThanXPixels => m_initializeUpscaleIfImageIsBiggerThanXPixels.Value;

		public static int MaxTileSize => m_initializeMaxTileSize.Value;

		private static bool InitializeHandleJPGAndTIFF()
		{
			int handleJPGAndTiff = 0;

			handleJPGAndTiff = 0;

			try
			{
				// A value that is not a DWORD makes the cast throw, which leaves the default of 0,
				// so JPG and TIFF handling stays off.
				handleJPGAndTiff = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecHandleJPGAndTIFF", handleJPGAndTiff);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return handleJPGAndTiff != 0;
		}

		private static int InitializeUpscaleIfImageIsBiggerThanXPixels()
		{
			// The default of 1 pixel means any image counts as bigger than the threshold.
			int upscaleIfBiggerThanXPixels = 1;

			try
			{
				upscaleIfBiggerThanXPixels = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecUpscaleIfImageIsBiggerThanXPixels",
				                                                    upscaleIfBiggerThanXPixels);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return upscaleIfBiggerThanXPixels;
		}

		private static int InitializeMaxTileSize()
		{
			int maxTileSize = 512;

			try
			{
				maxTileSize = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecMaxTileSize", maxTileSize);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return maxTileSize;
		}

		private static int InitializeRenderInStripsOfXPixelsHeight()
		{
			int renderInStripsOfXPixelsHeight = 512;

			try
			{
				renderInStripsOfXPixelsHeight = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecRenderInStripsOfXPixelsHeight",
				                                                       renderInStripsOfXPixelsHeight);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return renderInStripsOfXPixelsHeight;
		}

		private static int InitializeHeapSizeFor32BitIC()
		{
			// Read only for 32-bit processes; a 64-bit process passes -1 to the engine instead.
			int heapSize = 524288000; // 500 MB

			try
			{
				heapSize = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecICHeapSize", heapSize);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return heapSize;
		}

		private static int InitializeMaxNumberOfPixels()
		{
			// The default of 5,000,000 pixels is about a 2739 x 1825 image.
			int maxPixels = 5000000; // Yep, thats all you can do with 32-bit otherwise it crashes

			try
			{
				int val = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecMaxResolutionInPixels", maxPixels);

				// Values outside 250,000 to 50,000,000 are ignored and the default is kept.
				if (val >= 250000 && val <= 50000000)
				{
					maxPixels = val;
				}
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return maxPixels;
		}

		private static int InitializeCreatePreviews()
		{
			// 0 falls back to the embedded thumbnail, 1 renders at 1000 px fast, 2 renders at 800
			// px full quality, and any other value makes GetPreview throw.
			int createPreviews = 0;

			try
			{
				createPreviews = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecCreatePreviews", createPreviews);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return createPreviews;
		}

		private static int InitializeThumbSize()
		{
			int thumbSize = 320;

			try
			{
				int val = (int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecMaxThumbSizeInPixels", thumbSize);

				// Values outside 100 to 800 are ignored, leaving 320.
				if (val >= 100 && val <= 800)
				{
					thumbSize = val;
				}
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return thumbSize;
		}

		private static bool InitializeUseSettingsInMetadata()
		{
			bool res = false;

			try
			{
				// Only this exact value turns the option on; any other number counts as off.
				res = ((int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecUseSettingsInMetadataLoading", 0) == 1500100900);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return res;
		}

		private static bool InitializePreventLoadingInC1AndMP()
		{
			bool res = false;

			try
			{
				res = ((int)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecPreventLoadingInC1AndMP", 0) > 0);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return res;
		}

		private static string InitializeLogPath()
		{
			string path = string.Empty;

			try
			{
				// A missing value gives null and not an empty string; callers test with
				// IsNullOrWhiteSpace, which covers both.
				path = (string)Registry.GetValue(CODEC_SETTINGS_REGKEY, "P1CodecLogPath", path);
			}
			catch
			{
				// Fail silently, really no need to log or do anything at all.
			}

			return path;
		}
	}
}
