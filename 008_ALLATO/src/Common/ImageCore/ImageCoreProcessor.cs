using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32.SafeHandles;

using ALLATO.Framework;
using ALLATO.Tools.Viewer;
using GARTARO.ResharperAnnotations;

using static System.Reflection.BindingFlags;

using Log = ALLATO.Framework.Log;

namespace ALLATO.Common.ImageCore
{
	/// <summary>
	/// Does all processing for one camera. Not thread safe.
	/// </summary>
	[Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
	public sealed class ImageCoreProcessor : IDisposable, ALLATO.ImageCoreWrapper.Interfaces.IImageCoreProcessor
	{
		/// <summary>
		/// Set only by the constructors. The one- and two-argument constructors always create a
		/// local processor.
		/// </summary>
		public bool IsExternalProcessor {
			get;
			private set;
		}

		[NotNull]
		private readonly object m_lock = new object();

		private readonly string m_name;

		/// <summary>
		/// After Dispose or ReleaseHandle closes this handle, every method returns its
		/// not-initialized result instead of calling native code.
		/// </summary>
		private readonly ImgCore.ImageCoreProcessorHandle m_handle;

		/// <summary>
		/// The engine's processor, for the calls that take it directly.
		/// </summary>
		public ImgCore.ImageCoreProcessorHandle Handle => m_handle;

		/// <summary>
		/// Could potentially get disposed while background processes are still waiting till the status callback
		/// gets called
		/// </summary>
		[UsedImplicitly] private ImgCore.ICPStatusCallback m_statusCallbackKeepAlive;

		/// <summary>
		/// ImageCore disposes the handle automatically. So this must not be in ImgCore
		/// </summary>
		/// <param name="handle"></param>
		/// <param name="camCoreRef"></param>
		/// <param name="proxyFileName"></param>
		/// <param name="proxySize"></param>
		/// <returns></returns>
		[DllImport("ImgCoreDll.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern ImgCore.IC_Result ICP_SetSource([In] ImgCore.ImageCoreProcessorHandle handle, [In] IntPtr camCoreRef, [In][MarshalAs(UnmanagedType.LPStr)] string proxyFileName, [In] int proxySize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void LogCallback([In]ref StringBuilder sb, int messageType);

		public bool IsInitialized
		{
			get
			{
				// Monitor locks are re-entrant, so methods that already hold m_lock can read this
				// property and call each other without deadlocking. Every false result logs a
				// warning, including the expected one after disposal.
				lock (m_lock) {
					var isInitialized = ImageCore.IsInitialized && m_handle != null && !m_handle.IsInvalid && !m_handle.IsClosed;
					if (!isInitialized) {
						Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ImageCoreManager,
							"Warning: Detected call to an uninitialized processor");
					}

					return isInitialized;
				}
			}
		}

#pragma warning disable 1591
		public ImageCoreProcessor(string name, ImgCore.IC_ThreadPriority priority, string externalExecutablePath, string logpath, bool isExternalProcessor)
		{
			m_name = name;
			IsExternalProcessor = isExternalProcessor;
			m_handle = ImgCore.ImgCoreDll.ICP_CreateExternal(name, externalExecutablePath, logpath);
			// An invalid handle aborts construction, with the processor name in the message.
			if (m_handle.IsInvalid) {
				throw new Exception("Could not create ImageCoreProcessor: " + name);
			}
			// Priority is set only after the handle check. With an invalid handle,
			// SetThreadPriority would return resStaticInitNotCalled without effect.
			SetThreadPriority(priority);
		}
#pragma warning restore 1591

		/// <summary>
		/// A local "built in" processor
		/// </summary>
		/// <param name="name"></param>
		/// <summary>
		/// A local processor under the class's name.
		/// </summary>
		public ImageCoreProcessor() : this(nameof(ImageCoreProcessor))
		{
		}

		public ImageCoreProcessor(string name)
		{
			m_name = name;
			IsExternalProcessor = false;
			m_handle = ImgCore.ImgCoreDll.ICP_Create(name);
			if (m_handle.IsInvalid) {
				throw new Exception("Could not create ImageCoreProcessor: " + name);
			}
		}

		/// <summary>
		/// A local "built in" processor
		/// </summary>
		/// <param name="name"></param>
		/// <param name="priority"></param>
		public ImageCoreProcessor(string name, ImgCore.IC_ThreadPriority priority)
			: this(name)
		{
			// Runs after the chained constructor has created and checked the handle.
			SetThreadPriority(priority);
		}

		~ImageCoreProcessor()
		{

		}

		/// <summary>
		/// Releases ImageCore's handle. then calls GC.SuppressFinalize
		/// </summary>
		public void Dispose()
		{
			lock (m_lock) {
				// A second Dispose, or one after ReleaseHandle, ends here. IsInitialized logs a
				// warning in that case, and finalization is not suppressed.
				if (!IsInitialized) {
					return;
				}

				// The callback is unregistered before the handle is disposed. Once the handle is
				// closed, IsInitialized is false and SetStatusCallback would return without
				// telling the native side.
				if (m_handle != null && !m_handle.IsInvalid && !m_handle.IsClosed) {
					SetStatusCallback(null);
					m_handle.Dispose();
				}
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Create a new proxy on Disk.
		/// </summary>
		/// <param name="argSourceSettings"></param>
		/// <param name="argProxyFileName">On output: full file name of proxy. If it exists already it will be returned rather than
		/// create a new one.</param>
		/// <param name="argCacheFlags"></param>
		/// <param name="argOverwrite"></param>
		/// <param name="argCacheRawData"></param>
		/// <param name="argProxySize"></param>
		/// <returns></returns>
		public ImgCore.IC_Result CreateFileProxy(SourceSettings argSourceSettings, string argProxyFileName, ImgCore.IC_CacheFlags argCacheFlags, bool argOverwrite, bool argCacheRawData, int argProxySize)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				try {
					// The start event precedes everything else in the try, so the finally writes
					// the stop event on every return, including a failed SetSource.
					ETW.Log.ProxyCreateStart(argProxyFileName);
					var result = SetSource(argSourceSettings);

					if (result != ImgCore.IC_Result.resOK) {
						return result;
					}

					return ImgCore.ImgCoreDll.ICP_CreateFileProxy(m_handle, argProxyFileName, argCacheFlags, argOverwrite, argCacheRawData, argProxySize);
				}
				catch (AccessViolationException e) {
					Log.LogException(Log.TraceLevel.Error, Log.TraceTag.ImageCoreManager, e, "Error while generating the Proxy");
					return ImgCore.IC_Result.resFileError;
				}
				finally {
					ETW.Log.ProxyCreateStop();
				}
			}
		}

		/// <summary>
		/// Walks the segmentation session through the stages of the given segmentation for the
		/// current source.
		/// </summary>
		public ImgCore.IC_Result Preflight(ALLATO.ImageCoreWrapper.LocalAdjustments.SegmentationSession session, ImgCore.IC_SegmentationType segmentationType, ImgCore.ICPStatusCallback callback)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_SegmentationPreflight(m_handle, session.Session, segmentationType, callback);
			}
		}

		/// <summary>
		/// Clears the source in ImageCore
		/// </summary>
		public void ClearSource()
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return;
				}

				// A zero source pointer, a null proxy name and size 0 unset the current source.
				ICP_SetSource(m_handle, IntPtr.Zero, null, 0);
			}
		}

		/// <summary>
		/// Sets source, in ImageCore ICP_SetSource()
		/// </summary>
		/// <param name="settings"></param>
		public ImgCore.IC_Result SetSource(SourceSettings settings)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				// A source without an image is rejected before any native call.
				if (settings.Image == null) {
					return ImgCore.IC_Result.resUnsupportedFile;
				}

				var tentativeCount = 0;

				// Only ObjectDisposedException is retried: up to 50 attempts 10 ms apart, about
				// 500 ms of sleeping, all while m_lock is held. Any other exception propagates.
				// After the 50th failure, resMissingSource is returned.
				do {
					try {
						// This path always passes a proxy size of 0.
						return ImgCore.ImgCoreDll.ICP_SetSource(m_handle, settings.Image.Handle, settings.ProxyPath, 0);
					}
					catch (ObjectDisposedException ode) {
						Log.LogLineApplication("ObjectDisposedException in ImageCoreProcessor");
						Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ImageCoreManager, $"SetSource: Handle was disposed {ode}tentative number {tentativeCount}");
						tentativeCount++;
						System.Threading.Thread.Sleep(10);
					}
				} while (tentativeCount < 50);

				return ImgCore.IC_Result.resMissingSource;
			}
		}

		/// <summary>
		/// Processes a proxy to a preview bitmap.
		/// </summary>
		/// <param name="argFilenameForProfiling"></param>
		/// <param name="bitmap"></param>
		/// <param name="setSourceSettings"></param>
		/// <param name="processSettings"></param>
		/// <param name="quality"></param>
		/// <param name="proxySize"></param>
		/// <param name="forceLoad"></param>
		/// <param name="targetID"></param>
		/// <param name="statusCallback"></param>
		/// <param name="argOnlyProcessOverlays"></param>
		/// <returns></returns>
		/// <summary>
		/// Processes the image into the bitmap on a processor of its own, made for this call.
		/// </summary>
		public static ImgCore.IC_Result ProcessToBitmap(string argFilenameForProfiling, ImageCoreBitmap bitmap, ALLATO.ImageCoreWrapper.ImageCore.IImageCoreImage image, ref ImgCore.IC_ProcessSettings processSettings, ProcessQuality quality, ReferenceCountedIDisposable<ImageCoreTargetID> targetID, ImgCore.ICPStatusCallback statusCallback, bool argOnlyProcessOverlays)
		{
			using (var processor = new ImageCoreProcessor(argFilenameForProfiling)) {
				return processor.ProcessToBitmap(argFilenameForProfiling, bitmap, new SourceSettings(image as ImageCoreImage, null), ref processSettings, quality, Size.Empty, false, targetID, statusCallback, argOnlyProcessOverlays);
			}
		}

		public ImgCore.IC_Result ProcessToBitmap(string argFilenameForProfiling, ImageCoreBitmap bitmap, SourceSettings setSourceSettings, ref ImgCore.IC_ProcessSettings processSettings, ProcessQuality quality, Size proxySize, bool forceLoad, ReferenceCountedIDisposable<ImageCoreTargetID> targetID, ImgCore.ICPStatusCallback statusCallback, bool argOnlyProcessOverlays = false)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				try {
					ETW.Log.ProcessToBitmapStart(argFilenameForProfiling, quality.ToString());
					// The callback is installed, and removed in the finally, only when one is
					// supplied. A null argument therefore leaves any previously installed callback
					// in place. A supplied one is never left registered after this call returns or
					// throws.
					if (statusCallback != null) {
						SetStatusCallback(statusCallback);
					}

					var sourceResult = SetSource(setSourceSettings);
					if (sourceResult != ImgCore.IC_Result.resOK) {
						return sourceResult;
					}

					if (argOnlyProcessOverlays) {
						return ImgCore.ImgCoreDll.ICP_ProcessToBitmapOverlay(m_handle, ref processSettings, (ImgCore.IC_ProcessQuality)quality, bitmap.Handle, proxySize.Width, proxySize.Height, forceLoad);
					}

					return ImgCore.ImgCoreDll.ICP_ProcessToBitmap(m_handle, ref processSettings, (ImgCore.IC_ProcessQuality)quality, bitmap.Handle, proxySize.Width, proxySize.Height, forceLoad);
				}
				finally {
					if (statusCallback != null) {
						SetStatusCallback(null);
					}
					ETW.Log.ProcessToBitmapStop();
				}
			}
		}

		/// <summary>
		/// Dumps all fields of an object into a string.
		/// Useful for debugging.
		/// </summary>
		public static string StructureToString<T>(T argObj, int recursionLevels)
		{
			var collector = new StringBuilder();

			// Only public instance fields of the runtime type are listed, since GetFields returns
			// public fields and static ones are skipped below. Each recursion level indents the
			// nested dump by one more tab. A field s holding a struct with field x, at
			// recursionLevels 1, prints "s = ..." and then "\tx = ...".
			foreach (var field in argObj.GetType().GetFields()) {
				if (!field.IsStatic) {
					var val = field.GetValue(argObj);

					collector.AppendLine(field.Name + " = " + val);

					if (recursionLevels > 0) {
						var sr = new StringReader(StructureToString(val, recursionLevels - 1));
						while (true) {
							var line = sr.ReadLine();
							if (line == null) {
								break;
							}

							collector.Append("\t");
							collector.AppendLine(line);
						}
					}
				}
			}

			return collector.ToString();
		}

		/// <summary>
		/// Wraps the ImgCore version. The string overload has to be here to marshal properly
		/// </summary>
		/// <param name="fileDestination"></param>
		/// <returns></returns>
		public ImgCore.IC_Result AddFileDestination(ImgCore.IC_FileDestination fileDestination)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_AddFileDestination(m_handle, ref fileDestination);
			}
		}

		/// <summary>
		/// Reset for new output files. Does not read the cache e.g. the proxy from disk.
		/// </summary>
		/// <returns></returns>
		public ImgCore.IC_Result ClearFileDestinations()
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_ClearFileDestinations(m_handle);
			}
		}

		/// <summary>
		/// Preloads the RAW file and its proxy for upcoming processing
		/// </summary>
		/// <param name="rawFileName">full path of the RAW file</param>
		/// <param name="proxyFileName"></param>
		/// <param name="processSettings"></param>
		/// <param name="quality"></param>
		public ImgCore.IC_Result PreLoadForImpendingProcessing(string rawFileName, string proxyFileName, ref ImgCore.IC_ProcessSettings processSettings, ImgCore.IC_ProcessQuality quality)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.VERBOSE_IMG, string.Format("Preloading: {0} & {1}", rawFileName, proxyFileName));
				return ImgCore.ImgCoreDll.ICP_Preload(m_handle, rawFileName, proxyFileName, ref processSettings, quality);
			}
		}

		/// <summary>
		/// Processes all File Destinations
		/// </summary>
		/// <param name="processSettings"></param>
		/// <param name="quality"></param>
		/// <param name="statusCallback"></param>
		/// <returns></returns>
		public ImgCore.IC_Result ProcessToFiles(ImgCore.IC_ProcessSettings processSettings, ImgCore.IC_ProcessQuality quality, ImgCore.ICPStatusCallback statusCallback)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				// Unlike ProcessToBitmap, the finally below clears the callback even when none was
				// passed, which also removes one installed earlier.
				if (statusCallback != null) {
					SetStatusCallback(statusCallback);
				}
				try {
					return ImgCore.ImgCoreDll.ICP_ProcessToFiles(m_handle, ref processSettings, quality);
				}
				finally {
					SetStatusCallback(null);
				}
			}

		}

		/// <summary>
		/// Processes the image into this one destination only, at best quality.
		/// </summary>
		public ImgCore.IC_Result ProcessToFile(ImgCore.IC_ProcessSettings processSettings, ImgCore.IC_FileDestination fileDestination)
		{
			lock (m_lock) {
				ClearFileDestinations();
				AddFileDestination(fileDestination);
				return ProcessToFiles(processSettings, ImgCore.IC_ProcessQuality.pqBest, null);
			}
		}

		/// <summary>
		/// Will generate a DNG file
		/// </summary>
		/// <param name="dngFileName"></param>
		/// <returns></returns>
		public ImgCore.IC_Result CreateDNG(string dngFileName)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_CreateDNG(m_handle, dngFileName);
			}
		}

		/// <summary>
		/// returns performance data
		/// </summary>
		/// <returns></returns>
		public string GetPerformanceData()
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return string.Empty;
				}

				return ImgCore.ImgCoreDll.ICP_GetPerformanceDataEx(m_handle);
			}
		}

		/// <summary>
		/// Releases the handle to ImageCore
		/// </summary>
		public void ReleaseHandle()
		{
			// Unlike Dispose, this leaves the status callback and m_statusCallbackKeepAlive as
			// they are and does not suppress finalization. Afterwards, every method takes its
			// not-initialized path.
			lock (m_lock) {
				if (!IsInitialized) {
					return;
				}
				m_handle.Dispose();
			}
		}

		/// <summary>
		/// Sets a callback for status messages from ImageCore
		/// </summary>
		/// <param name="statusCallback"></param>
		/// <returns></returns>
		private ImgCore.IC_Result SetStatusCallback(ImgCore.ICPStatusCallback statusCallback)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				// The delegate is kept in a field so the garbage collector cannot reclaim it while
				// native code may still call through the pointer registered below. Passing null
				// drops that reference and unregisters the callback. The field is updated even
				// when the native registration below is not reached.
				m_statusCallbackKeepAlive = statusCallback;
				if (!m_handle.IsClosed && !m_handle.IsInvalid) {
					return ImgCore.ImgCoreDll.ICP_SetStatusCallback(m_handle, statusCallback, IntPtr.Zero);
				}

				return ImgCore.IC_Result.resError;
			}
		}

		/// <summary>
		/// Sets thread priority for all further calls on this thread
		/// </summary>
		/// <param name="threadPriority"></param>
		/// <returns></returns>
		public ImgCore.IC_Result SetThreadPriority(ImgCore.IC_ThreadPriority threadPriority)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_SetThreadPriority(m_handle, threadPriority);
			}
		}

		/// <summary>
		/// Returns a histogram calculated from the "preview". Runtime is constant, not depending on image size
		/// </summary>
		/// <param name="argSourceSettings"></param>
		/// <param name="argSettings"></param>
		/// <param name="argHistogram"></param>
		/// <param name="argType"></param>
		/// <returns></returns>
		public bool GetPreviewHistogram(SourceSettings argSourceSettings, ref ImgCore.IC_ProcessSettings argSettings, out ImgCore.IC_HistogramInfo argHistogram, ImgCore.IC_HistogramType argType)
		{
			argHistogram = default(ImgCore.IC_HistogramInfo);

			// This method does not take m_lock. The work runs through an ImageCorePackage on
			// argSourceSettings.Image rather than through m_handle.
			if (!IsInitialized) {
				return false;
			}

			// The ETW start event is written only after the initialization check, so it is always
			// paired with the stop event in the finally.
			ETW.Log.HistogramStart(argSourceSettings.ProxyPath, argType.ToString());

			try {
				var imagecorePackage = new ImageCorePackage();
				var histogramJob = new ImageCorePackage.HistogramJob(argType, ref argSettings);
				imagecorePackage.AddJob(histogramJob);
				imagecorePackage.Run(argSourceSettings.Image, ref argSettings, null);
				argHistogram = histogramJob.Task.Result;

				// A histogram of zero width counts as failure. argHistogram was set to default
				// first, so it holds a value on every path.
				return argHistogram.width > 0;
			}
			finally {
				ETW.Log.HistogramStop();
			}
		}

		/// <summary>
		/// Gets an embedded thumb
		/// </summary>
		/// <param name="argSourceSettings">image path</param>
		/// <param name="argDesiredThumbSize">
		/// thumb will be max SizeOfImage / 5 large (16% of screen area)
		/// if according size of the thumb is less than argDesiredThumbSize
		/// </param>
		/// <param name="argImageCoreBitmap">resulting bitmap</param>
		/// <returns></returns>
		public ImgCore.IC_Result GetEmbeddedThumb(SourceSettings argSourceSettings, Size argDesiredThumbSize, [NotNull] out ImageCoreBitmap argImageCoreBitmap)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					argImageCoreBitmap = new ImageCoreBitmap();
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				// The out bitmap is always a new, non-null instance, even when processing fails.
				argImageCoreBitmap = new ImageCoreBitmap();
				var processSettings = GetDefaultProcessSettings();

				// Thumbnails use default settings, forceLoad true, no target and no status
				// callback, so a callback installed earlier stays in place.
				return ProcessToBitmap("Thumbnail", argImageCoreBitmap, argSourceSettings, ref processSettings, ProcessQuality.ThumbnailEmbedded, argDesiredThumbSize, true, null, null);
			}
		}

		/// <summary>
		/// Gets the initial set of raw processing settings
		/// These can then be used to fine-tune the actual settings.
		/// </summary>
		public static ImgCore.IC_ProcessSettings GetDefaultProcessSettings()
		{
			// Before static initialization the result is an all-default structure, not the engine
			// defaults.
			if (!ImageCore.IsInitialized) {
				return default(ImgCore.IC_ProcessSettings);
			}
			var result = ImgCore.IC_ProcessSettings.CreateDefault();
			ImgCore.ImgCoreDll.IC_GetDefaultProcessSettings(ref result);

			// Threshold testing is switched off after the native defaults are applied, so these
			// two flags are false whatever the engine supplies.
			result.thresholdTestLower = false;
			result.thresholdTestUpper = false;

			return result;
		}

		/// <summary>
		/// Returns WhiteBalance detected by clicking on part of the image
		///
		/// The method blindly applies current settings instead only to the color temperature and tint.
		/// This implies that for instance a tint setting is effectively ignored when picking white balance.
		///
		/// </summary>
		/// <param name="processSettings">Current IC settings structure. The wo.pickColor and wo.radius do not have to be set b/c they are ignored.</param>
		/// <param name="point">point in normalized image coordinates: coordinates relative to the top left corner.</param>
		/// <param name="sampleSize">size of the area sampled.</param>
		/// <returns>The picked color</returns>
		public ColorRGB PickWhiteBalance(ImgCore.IC_ProcessSettings processSettings, PointF point, int sampleSize)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return default(ColorRGB);
				}

				ImgCore.ImgCoreDll.ICP_PickWhiteBalance(m_handle, ref processSettings, point.X, point.Y, sampleSize,
					out var r, out var g, out var b);

				return new ColorRGB(r, g, b);
			}
		}

		/// <summary>
		/// pick an RGB target in specific skintone colors
		/// </summary>
		public ColorRGB PickSkinToneBalance(ImgCore.IC_ProcessSettings processSettings, PointF point, int sampleSize, ImgCore.IC_RGBY32F target)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return default(ColorRGB);
				}

				ImgCore.ImgCoreDll.ICP_PickSkintoneBalance(m_handle, ref processSettings, point.X, point.Y, sampleSize, target.r, target.g, target.b, out var r, out var g, out var b);

				return new ColorRGB(r, g, b);
			}
		}

		/// <summary>
		/// gets YCbCr float values of skintone-colors
		/// </summary>
		/// <param name="processSettings">Current IC settings structure. The wo.pickColor and wo.radius do not have to be set b/c they are ignored.</param>
		/// <param name="point">point in normalized image coordinates: coordinates relative to the top left corner.</param>
		/// <param name="sampleSize"></param>
		/// <param name="sample"></param>
		/// <returns></returns>
		public bool GetSkintoneBalanceSample(ImgCore.IC_ProcessSettings processSettings, PointF point, int sampleSize, out ImgCore.IC_RGBY32F sample)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					sample = default(ImgCore.IC_RGBY32F);
					return false;
				}

				// Only resOK counts as success. sample holds whatever the native call wrote.
				return ImgCore.ImgCoreDll.ICP_GetSkintoneBalanceSample(m_handle, ref processSettings, point.X, point.Y, sampleSize, out sample) == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// Lets ImageCore apply all post corrections and return the color to sampleColor. The color argColor
		/// is used as initial input.
		/// </summary>
		/// <param name="argSourceSettings">path to the image</param>
		/// <param name="processSettings">IC_ProcessSettings.</param>
		/// <param name="color">Initial color</param>
		/// <param name="preColor">Color before corrections are applied</param>
		/// <param name="outColor">Color after corrections are applied</param>
		/// <returns></returns>
		public bool GetColorPatchPreviewForCorrections(SourceSettings argSourceSettings, ref ImgCore.IC_ProcessSettings processSettings, ImgCore.IC_RGB32 color, out ImgCore.IC_RGB32 preColor, out ImgCore.IC_RGB32 outColor)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					preColor = default(ImgCore.IC_RGB32);
					outColor = default(ImgCore.IC_RGB32);
					return false;
				}


				// The colours are assigned first because they are passed by ref, which requires
				// definite assignment.
				preColor = default(ImgCore.IC_RGB32);
				outColor = default(ImgCore.IC_RGB32);
				if (SetSource(argSourceSettings) != ImgCore.IC_Result.resOK) {
					return false;
				}
				return ImgCore.ImgCoreDll.ICP_GetColorPatchForCorrections(m_handle, ref processSettings, color, ref preColor, ref outColor) == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// returns values of exposure, exposure compensation, lower elvels and blacklevel.
		/// </summary>
		/// <param name="argProcessSettings">settings to (re)calc new values from</param>
		/// <param name="argLowerPct">in %</param>
		/// <param name="argUpperPct">in %</param>
		/// <returns>lower-RGB, upper-RGB</returns>
		public bool GetAutoLevels(ImgCore.IC_ProcessSettings argProcessSettings, float argLowerPct, float argUpperPct, out ColorXRGB argLowerValue, out ColorXRGB argUpperValue)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					argLowerValue = default(ColorXRGB);
					argUpperValue = default(ColorXRGB);
					return false;
				}

				// The same percentage is used for the x, r, g and b channels, so 0.5 gives a lower
				// bound of (0.5, 0.5, 0.5, 0.5).
				var lower = new ImgCore.IC_RGBEx32F(argLowerPct, argLowerPct, argLowerPct, argLowerPct);
				var upper = new ImgCore.IC_RGBEx32F(argUpperPct, argUpperPct, argUpperPct, argUpperPct);
				ImgCore.IC_RGBEx32F lowerVal;
				ImgCore.IC_RGBEx32F upperVal;
				var result = ImgCore.ImgCoreDll.ICP_GetAutoLevels(m_handle, ref argProcessSettings, lower, upper, out lowerVal, out upperVal);
				// The outputs are built from whatever the native call wrote, even when it did not
				// return resOK. Check the return value before using them.
				argLowerValue = new ColorXRGB(lowerVal.x, lowerVal.r, lowerVal.g, lowerVal.b);
				argUpperValue = new ColorXRGB(upperVal.x, upperVal.r, upperVal.g, upperVal.b);

				return result == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// recalculates a new value of exposure on the current image
		/// </summary>
		/// <param name="processSettings">settings to calc values from</param>
		/// <param name="autoExposure">Calculated autoExposure</param>
		/// <returns></returns>
		public bool GetAutoExposure(ImgCore.IC_ProcessSettings processSettings, out float autoExposure)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					autoExposure = 0.0f;
					return false;
				}

				return ImgCore.ImgCoreDll.ICP_GetAutoExposure(m_handle, ref processSettings, out autoExposure) == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// Finds dust spots on the current image with the detector: at most argMaxSpots spots of at
		/// least argMinSize. False when the engine found none or cannot look.
		/// </summary>
		public bool GetAutoDust(ImgCore.DustDetectorHandle argDetector, ref ImgCore.IC_ProcessSettings argProcessSettings, int argMinSize, int argMaxSpots, out ImgCore.IC_SpotRemovalList argSpots)
		{
			lock (m_lock) {
				argSpots = default(ImgCore.IC_SpotRemovalList);
				if (!IsInitialized) {
					return false;
				}

				return ImgCore.ImgCoreDll.ICP_GetAutoDust(m_handle, argDetector, ref argProcessSettings, argMinSize, argMaxSpots, out argSpots) == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// Writes the tiles the dust detector looks at, for training, and lists them.
		/// </summary>
		public List<ImgCore.IC_DustTileInformation> DustTrainingExportProcessedTiles(ImgCore.DustDetectorHandle argDetector, ref ImgCore.IC_ProcessSettings argProcessSettings, int argTileSize, string argPathWithoutExtension)
		{
			lock (m_lock) {
				var tiles = new List<ImgCore.IC_DustTileInformation>();
				if (IsInitialized) {
					ImgCore.ImgCoreDll.ICP_DustTrainingExportProcessedTiles(m_handle, argDetector, ref argProcessSettings, argTileSize, argPathWithoutExtension, tiles);
				}

				return tiles;
			}
		}

		/// <summary>
		/// recalculates a new values of shadow and highlight on the current image
		/// </summary>
		/// <param name="processSettings">settings to calc values from</param>
		/// <param name="autoShadow">Calculated autoShadow</param>
		/// <param name="autoHighlight">Calculated autoHighlight</param>
		/// <returns></returns>
		public bool GetAutoShadowHighlight(ImgCore.IC_ProcessSettings processSettings, out float autoShadow, out float autoHighlight)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					autoShadow = autoHighlight = 0.0f;
					return false;
				}

				return ImgCore.ImgCoreDll.ICP_GetAutoShadowHighlight(m_handle, ref processSettings, out autoShadow, out autoHighlight) == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// recalculates a new value of white balance on the current image
		/// </summary>
		/// <param name="processSettings">settings to calc values from</param>
		/// <param name="autoWhiteBalance">Calculated autoWhiteBalance</param>
		/// <returns></returns>
		public bool GetAutoWhiteBalance(ImgCore.IC_ProcessSettings processSettings, out ColorRGB autoWhiteBalance)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					autoWhiteBalance = default(ColorRGB);
					return false;
				}
				float red;
				float green;
				float blue;
				var result = ImgCore.ImgCoreDll.ICP_GetAutoWhiteBalance(m_handle, ref processSettings, out red, out green, out blue);
				autoWhiteBalance = new ColorRGB(red, green, blue);

				return result == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// recalculates new values for chromatic aberration
		/// </summary>
		/// <param name="processSettings">settings to calc values from</param>
		/// <param name="autoChromaticAberration">Calculated autoChromaticAberration</param>
		/// <returns></returns>
		public bool GetAutoChromaticAberration(ImgCore.IC_ProcessSettings processSettings, ref ImgCore.IC_ChromAberCurve autoChromaticAberration)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return false;
				}
				var result = ImgCore.ImgCoreDll.ICP_GetAutoChromAber(m_handle, ref processSettings, ref autoChromaticAberration);
				return result == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// this does the analysis of the current image / processSettings.
		/// </summary>
		/// <param name="settings">settings to calc values from</param>
		/// <param name="autoParameters">Calculated autoParameters</param>
		/// <returns></returns>
		public bool GetAutoAll(ImgCore.IC_ProcessSettings settings, ref ImgCore.IC_AutoParameters autoParameters)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return false;
				}
				var result = ImgCore.ImgCoreDll.ICP_GetAutoAll(m_handle, ref settings, ref autoParameters);
				return result == ImgCore.IC_Result.resOK;
			}
		}

		/// <summary>
		/// gets the auto settings from imagecore.It sets the adjusted values in argSetttings directly and
		/// will create a colledtion of values that were adjusted by the algorithm.
		/// </summary>
		/// <param name="argSetttings"></param>
		/// <param name="argAutoFeature"></param>
		/// <param name="argAdjustedProps"></param>
		/// <returns></returns>
		public ImgCore.IC_Result GetAutoSettings(ref ImgCore.IC_ProcessSettings argSetttings, ImgCore.IC_AutoFeature argAutoFeature, out ImgCore.IC_AutoProperty[] argAdjustedProps)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					// An empty array, not null, is returned when uninitialized.
					argAdjustedProps = new ImgCore.IC_AutoProperty[0];
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_GetAutoSettings(m_handle, ref argSetttings, argAutoFeature, out argAdjustedProps);
			}
		}

		/// <summary>
		/// Returns correction values of ChromaShift for both red(0.98-1.02) and blue(0.98-1.02) channels according to Ra values
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="num"></param>
		/// <param name="Ra"></param>
		/// <param name="Rshift"></param>
		/// <param name="Bshift"></param>
		/// <returns></returns>
		public ImgCore.IC_Result GetChromShift(ImgCore.IC_ProcessSettings settings, int num, float[] Ra, float[] Rshift, float[] Bshift)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_GetChromShift(m_handle, ref settings, num, Ra, Rshift, Bshift);
			}
		}

		/// <summary>
		///  for the histogram display
		/// </summary>
		public ImgCore.IC_Result GetExposureMeter(ImgCore.IC_ProcessSettings settings, out float exposure)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					exposure = 0.0f;
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_GetExposureMeter(m_handle, ref settings, out exposure);
			}
		}

		/// <summary>
		/// gets the exposure meter data based on firmware parameters for :
		/// "Shadow clipping", "Shadow Preserv.", "Prot. by Highlight Warning"..
		/// </summary>
		/// <param name="argSourceSettings"></param>
		/// <param name="settings"></param>
		/// <param name="histogramExposureData"></param>
		/// <returns></returns>
		public ImgCore.IC_Result GetHistogramExposureData(SourceSettings argSourceSettings, ref ImgCore.IC_ProcessSettings settings, out  ImgCore.IC_HistogramExposureData histogramExposureData)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					histogramExposureData = default(ImgCore.IC_HistogramExposureData);
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				var sourceResult = SetSource(argSourceSettings);
				if (sourceResult != ImgCore.IC_Result.resOK) {
					histogramExposureData = default(ImgCore.IC_HistogramExposureData);
					return sourceResult;
				}
				return ImgCore.ImgCoreDll.ICP_GetHistogramExposureData(m_handle, ref settings, out histogramExposureData);
			}
		}

		/// <summary>
		/// this gets the exposure meter based on firmware parameters for over/under exposed areas, using levels between 0 and 1
		/// </summary>
		/// <param name="argSourceSettings"></param>
		/// <param name="settings"></param>
		/// <param name="exposure"></param>
		/// <param name="maxUnderExpLevel">max level for "Shadow clipping" (under exp)</param>
		/// <param name="minNormalExpLevel">max level for "Shadow Preserv."</param>
		/// <param name="maxNormalExpLevel">max level for "Protected by Highlight Warning"-icon is displayed</param>
		/// <param name="minOverExpLevel">min level for "Highlights clipped" (over exp)</param>
		/// <returns></returns>
		public ImgCore.IC_Result GetExposureMeterWithAttributes(SourceSettings argSourceSettings, ref ImgCore.IC_ProcessSettings settings, out float exposure, out float maxUnderExpLevel, out float minNormalExpLevel, out float maxNormalExpLevel, out float minOverExpLevel)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					minOverExpLevel = maxNormalExpLevel = minNormalExpLevel = maxUnderExpLevel = exposure = 0.0f;
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				var sourceResult = SetSource(argSourceSettings);
				if (sourceResult != ImgCore.IC_Result.resOK) {
					minOverExpLevel = maxNormalExpLevel = minNormalExpLevel = maxUnderExpLevel = exposure = 0.0f;
					return sourceResult;
				}
				return ImgCore.ImgCoreDll.ICP_GetExposureMeterWithAttributes(m_handle, ref settings, out exposure, out maxUnderExpLevel, out minNormalExpLevel, out maxNormalExpLevel, out minOverExpLevel);
			}
		}

		/// <summary>
		/// Create an ICC based on a ColorCheckerTM target chart.
		///
		/// These charts are produced by X-Rite. For each extra CC light a new ICC color profile should be created.
		/// Some fingerprint colors on the chart are checked to be within some range of Macbeth colors. If this is
		/// not the case, ImgCore will return resInvalidFile.
		/// Before the actual analysis takes place, a target boundary is found on the source file. The 2 red L-corners
		/// on the target will be detected to serve this purpose. This boundary is supplied to ImageCore.
		/// </summary>
		/// <param name="RawXY">4 pairs ordered TL,TR,BR,BL x,y coordinates</param>
		/// <param name="profileInfo">resource string identifiers and output parameters</param>
		/// <param name="targetFile"></param>
		/// <param name="settings"></param>
		/// <returns>The accompanying byte[] for ccProfileInfo.profileContent</returns>
		public byte[] CreateICCFromColorTarget(PointF[] RawXY, ImgCore.IC_ColorProfileCreate_t profileInfo, string targetFile, ref ImgCore.IC_ProcessSettings settings)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return new byte[0];
				}

				IntPtr profileRef;
				// RawXY arrives ordered TL, TR, BR, BL, but the native call receives TL, TR, BL,
				// BR, so index 3 is placed before index 2. For corners (0,0), (10,0), (10,8),
				// (0,8), px becomes {0, 10, 0, 10} and py becomes {0, 0, 8, 8}. RawXY needs at
				// least four points or this line throws.
				var px = new double[] {RawXY[0].X, RawXY[1].X, RawXY[3].X, RawXY[2].X};
				var py = new double[] {RawXY[0].Y, RawXY[1].Y, RawXY[3].Y, RawXY[2].Y};
				var result = ImgCore.ImgCoreDll.ICP_ColorProfileCreateFromTarget(m_handle, ref settings, px, py, targetFile, ref profileInfo, out profileRef);
				if (result != ImgCore.IC_Result.resOK) {
					Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Default, "ICP_ColorProfileCreateFromTarget failed: " + result);
					// A native failure yields null, while an uninitialized processor yields an
					// empty array, so callers have to treat both as "no profile".
					return null;
				}
				// The profile is named and copied into managed memory before the finally releases
				// it. profileRef must not be used after the release.
				try {
					ImgCore.ImgCoreDll.IC_ColorProfileSetName(profileRef, "FILENAME AS USUAL");
					return ImageCoreColorProfile.CopyProfileToByteArray(profileRef);
				}
				finally {
					ImgCore.ImgCoreDll.IC_ColorProfileRelease(profileRef);
				}
			}
		}

		/// <summary>
		/// Will create an everlasting lens cast calibration file
		///
		/// </summary>
		/// <param name="flags">IC_LccCreateFlags with the variables for scene or backlit</param>
		/// <param name="argRawData">On Output: Raw data stored as byte[]</param>
		/// <returns>IC_Result</returns>
		public ImgCore.IC_Result CreateLensCastCalibration(ImgCore.IC_LccCreateFlags flags, out byte[] argRawData)
		{
			// Set before the lock so the out parameter is null on the uninitialized path.
			argRawData = null;
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_CreateLCCBuffer(m_handle, out argRawData, flags);
			}
		}

		/// <summary>
		/// Parameter identifier for shading histogram
		/// </summary>
		public ImgCore.IC_Result ICP_AnalyzeLightFalloff(ref ImgCore.IC_ProcessSettings argSettings, ref ImgCore.IC_LensLightFalloff argCurve)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return ImgCore.IC_Result.resStaticInitNotCalled;
				}

				return ImgCore.ImgCoreDll.ICP_AnalyzeLightFalloff(m_handle, ref argSettings, ref argCurve);
			}
		}

		/// <summary>
		/// Validates if Proxy exists
		/// </summary>
		/// <param name="argImagePath"></param>
		/// <param name="argProxyPath"></param>
		/// <returns></returns>
		public static bool IsProxyReadyInMemoryOrDisk(string argImagePath, string argProxyPath)
		{
			if (!ImageCore.IsInitialized) {
				return false;
			}
			return ImgCore.ImgCoreDll.IC_ProxyValid(argProxyPath, argImagePath, 2u) == ImgCore.IC_Result.resOK;
		}

		/// <summary>
		/// Waits for the Proxy to become Ready
		/// </summary>
		/// <param name="proxyFilename"></param>
		/// <param name="timeout"></param>
		/// <param name="retryCount"></param>
		/// <returns></returns>
		public bool WaitForProxyReady(string proxyFilename, int timeout, int retryCount)
		{
			lock (m_lock) {
				if (!IsInitialized) {
					return false;
				}

				var res = ImgCore.IC_Result.resError;
				// The loop checks retryCount + 1 times and sleeps timeout ms after every
				// in-progress answer, the last one included. With retryCount 3 and timeout 100,
				// that is four checks and up to 400 ms, with m_lock held throughout. A negative
				// retryCount skips the loop and returns false.
				for (var i = 0; i <= retryCount; i++) {
					res = ImgCore.ImgCoreDll.IC_ProxyReadyRef(m_handle, proxyFilename, false);
					if (res == ImgCore.IC_Result.resOK) {
						return true;
					}

					// Any answer other than in-progress or OK ends the wait at once. Every non-OK
					// outcome returns false.
					if (res != ImgCore.IC_Result.resProxyGenerationInProgress) {
						break;
					}

					System.Threading.Thread.Sleep(timeout);
				}

				if (res == ImgCore.IC_Result.resProxyGenerationInProgress) {
					return false;
				}

				if (res == ImgCore.IC_Result.resProxyNotFound) {
					return false;
				}

				if (res == ImgCore.IC_Result.resInvalidProxyFile) {
					return false;
				}

				return false;
			}
		}

	}
}
