// Stand-in for the native image engine (ImgCoreDll.dll): processors, packages, crop geometry,
// lenses and lens cast calibrations. See ImgCoreDll.cs. Everything that would need the renderer
// (processing to bitmaps, auto adjustments, picking colours, AI analysis) answers resUnsupported;
// processing to files writes blank images of the output size; what is only kept (processors, file
// destinations, priorities, callbacks, crop boxes, LCC data) is kept and answered from.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ImgCore
{
	public static partial class ImgCoreDll
	{
		#region Processors

		private sealed class Processor
		{
			public string Name;
			public IC_ThreadPriority Priority;
			public ICPStatusCallback StatusCallback;
			public ImageCoreImageHandle Source;
			public string ProxyPath;
			public readonly List<IC_FileDestination> FileDestinations = new List<IC_FileDestination>();
		}

		public static ImageCoreProcessorHandle ICP_Create(string argName)
		{
			return Wrap<ImageCoreProcessorHandle>(Add(new Processor { Name = argName }));
		}

		public static ImageCoreProcessorHandle ICP_CreateExternal(string argName, string argExecutablePath, string argLogPath)
		{
			return ICP_Create(argName);
		}

		public static void ICP_Release(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static IC_Result ICP_SetThreadPriority(ImageCoreProcessorHandle argHandle, IC_ThreadPriority argPriority)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			processor.Priority = argPriority;
			return IC_Result.resOK;
		}

		public static IC_Result ICP_SetStatusCallback(ImageCoreProcessorHandle argHandle, ICPStatusCallback argCallback, IntPtr argContext)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			processor.StatusCallback = argCallback;
			return IC_Result.resOK;
		}

		public static IC_Result ICP_SetSource(ImageCoreProcessorHandle argHandle, ImageCoreImageHandle argImage, string argProxyPath, int argProxySize)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			if (Get<object>(argImage) == null)
				return IC_Result.resMissingSource;
			processor.Source = argImage;
			processor.ProxyPath = argProxyPath;
			return IC_Result.resOK;
		}

		public static IC_Result ICP_AddFileDestination(ImageCoreProcessorHandle argHandle, ref IC_FileDestination argDestination)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			processor.FileDestinations.Add(argDestination);
			return IC_Result.resOK;
		}

		public static IC_Result ICP_ClearFileDestinations(ImageCoreProcessorHandle argHandle)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			processor.FileDestinations.Clear();
			return IC_Result.resOK;
		}

		public static string ICP_GetPerformanceDataEx(ImageCoreProcessorHandle argHandle)
		{
			var processor = Get<Processor>(argHandle);
			return processor == null ? string.Empty : processor.Name + ": " + processor.FileDestinations.Count + " file destinations";
		}

		private static IC_Result Unsupported(ImageCoreProcessorHandle argHandle)
		{
			return Get<Processor>(argHandle) == null ? IC_Result.resInvalidProcessorRef : IC_Result.resUnsupported;
		}

		public static IC_Result ICP_ProcessToBitmap(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_ProcessQuality argQuality, ImageCoreBitmapHandle argBitmap, int argProxyWidth, int argProxyHeight, bool argForceLoad) => Unsupported(argHandle);

		public static IC_Result ICP_ProcessToBitmapOverlay(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_ProcessQuality argQuality, ImageCoreBitmapHandle argBitmap, int argProxyWidth, int argProxyHeight, bool argForceLoad) => Unsupported(argHandle);

		public static IC_Result ICP_Preload(ImageCoreProcessorHandle argHandle, string argRawFileName, string argProxyFileName, ref IC_ProcessSettings argSettings, IC_ProcessQuality argQuality) => Unsupported(argHandle);

		private static readonly Dictionary<IC_FileType, System.Drawing.Imaging.ImageFormat> s_fileFormats = new Dictionary<IC_FileType, System.Drawing.Imaging.ImageFormat>
		{
			{ IC_FileType.ftJPEG, System.Drawing.Imaging.ImageFormat.Jpeg }, { IC_FileType.ftTIFF, System.Drawing.Imaging.ImageFormat.Tiff },
			{ IC_FileType.ftPNG, System.Drawing.Imaging.ImageFormat.Png }, { IC_FileType.ftBMP, System.Drawing.Imaging.ImageFormat.Bmp },
		};

		/// <summary>
		/// Writes each file destination as a blank image (the stand-in renders nothing) of the output
		/// size: the crop, or the whole source, times the crop scale. JPEG, TIFF, PNG and BMP are
		/// written through System.Drawing; other file types are unsupported. The status callback
		/// hears the progress after each file and may abort.
		/// </summary>
		public static IC_Result ICP_ProcessToFiles(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_ProcessQuality argQuality)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			var image = Get<ImageFile>(processor.Source);
			if (image == null)
				return Report(processor, IC_Result.resMissingSource);
			if (processor.FileDestinations.Count == 0)
				return Report(processor, IC_Result.resMissingDestination);

			var settings = argSettings;
			if (settings.imageProcessSettings.rawWidth <= 0 || settings.imageProcessSettings.rawHeight <= 0)
			{
				settings.imageProcessSettings.rawWidth = image.Width;
				settings.imageProcessSettings.rawHeight = image.Height;
			}
			var crop = CropBox(ref settings);
			float scale = settings.cropScale > 0 ? settings.cropScale : 1f;
			int width = Math.Max(1, (int)Math.Round(crop.width * scale));
			int height = Math.Max(1, (int)Math.Round(crop.height * scale));

			for (int i = 0; i < processor.FileDestinations.Count; i++)
			{
				var destination = processor.FileDestinations[i];
				if (!s_fileFormats.TryGetValue(destination.fileType, out var format))
					return Report(processor, IC_Result.resUnsupported);
				try
				{
					using (var bitmap = new System.Drawing.Bitmap(width, height))
						bitmap.Save(destination.fileName.Value, format);
				}
				catch (Exception)
				{
					return Report(processor, IC_Result.resWriteFailed);
				}

				var returnValue = IC_CallbackReturnValue.cbrvNULL;
				processor.StatusCallback?.Invoke(IC_CallbackType.cbtProgress, (i + 1) * 100 / processor.FileDestinations.Count, ref returnValue, IntPtr.Zero);
				if (returnValue == IC_CallbackReturnValue.cbrvAbort)
				{
					returnValue = IC_CallbackReturnValue.cbrvNULL;
					processor.StatusCallback?.Invoke(IC_CallbackType.cbtAborted, 0, ref returnValue, IntPtr.Zero);
					return IC_Result.resAborted;
				}
			}

			var doneValue = IC_CallbackReturnValue.cbrvNULL;
			processor.StatusCallback?.Invoke(IC_CallbackType.cbtDone, 0, ref doneValue, IntPtr.Zero);
			return IC_Result.resOK;
		}

		/// <summary>
		/// Tells the processor's status callback of the error and gives the error back.
		/// </summary>
		private static IC_Result Report(Processor argProcessor, IC_Result argResult)
		{
			var returnValue = IC_CallbackReturnValue.cbrvNULL;
			argProcessor.StatusCallback?.Invoke(IC_CallbackType.cbtError, (int)argResult, ref returnValue, IntPtr.Zero);
			return argResult;
		}

		public static IC_Result ICP_CreateDNG(ImageCoreProcessorHandle argHandle, string argFileName) => Unsupported(argHandle);

		/// <summary>
		/// A proxy in the stand-in's own form: a text file naming the source and its size (the
		/// engine's proxies hold the preview data it renders).
		/// </summary>
		public static IC_Result ICP_CreateFileProxy(ImageCoreProcessorHandle argHandle, string argProxyFileName, IC_CacheFlags argCacheFlags, bool argOverwrite, bool argCacheRawData, int argProxySize)
		{
			var processor = Get<Processor>(argHandle);
			if (processor == null)
				return IC_Result.resInvalidProcessorRef;
			var image = Get<ImageFile>(processor.Source);
			if (image == null)
				return IC_Result.resMissingSource;
			if (System.IO.File.Exists(argProxyFileName) && !argOverwrite)
				return IC_Result.resFileAlreadyExists;
			try
			{
				System.IO.File.WriteAllText(argProxyFileName, image.Path + "\n" + image.Width + "x" + image.Height + "\n");
			}
			catch (Exception)
			{
				return IC_Result.resWriteFailed;
			}
			image.ProxyPath = argProxyFileName;
			return IC_Result.resOK;
		}

		public static IC_Result ICP_PickWhiteBalance(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, float argX, float argY, int argSampleSize, out float argRed, out float argGreen, out float argBlue)
		{
			argRed = argGreen = argBlue = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_PickSkintoneBalance(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, float argX, float argY, int argSampleSize, float argTargetRed, float argTargetGreen, float argTargetBlue, out float argRed, out float argGreen, out float argBlue)
		{
			argRed = argGreen = argBlue = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetSkintoneBalanceSample(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, float argX, float argY, int argSampleSize, out IC_RGBY32F argSample)
		{
			argSample = default(IC_RGBY32F);
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetColorPatchForCorrections(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_RGB32 argColor, ref IC_RGB32 argPreColor, ref IC_RGB32 argOutColor) => Unsupported(argHandle);

		public static IC_Result ICP_GetAutoLevels(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_RGBEx32F argLower, IC_RGBEx32F argUpper, out IC_RGBEx32F argLowerValue, out IC_RGBEx32F argUpperValue)
		{
			argLowerValue = argUpperValue = default(IC_RGBEx32F);
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetAutoExposure(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out float argExposure)
		{
			argExposure = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetAutoShadowHighlight(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out float argShadow, out float argHighlight)
		{
			argShadow = argHighlight = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetAutoWhiteBalance(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out float argRed, out float argGreen, out float argBlue)
		{
			argRed = argGreen = argBlue = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetAutoChromAber(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, ref IC_ChromAberCurve argCurve) => Unsupported(argHandle);

		public static IC_Result ICP_GetAutoAll(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, ref IC_AutoParameters argParameters) => Unsupported(argHandle);

		public static IC_Result ICP_GetAutoSettings(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, IC_AutoFeature argFeature, out IC_AutoProperty[] argAdjustedProperties)
		{
			argAdjustedProperties = new IC_AutoProperty[0];
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetChromShift(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, int argCount, float[] argRa, float[] argRshift, float[] argBshift) => Unsupported(argHandle);

		public static IC_Result ICP_GetExposureMeter(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out float argExposure)
		{
			argExposure = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetHistogramExposureData(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out IC_HistogramExposureData argData)
		{
			argData = default(IC_HistogramExposureData);
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_GetExposureMeterWithAttributes(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, out float argExposure, out float argMaxUnderExpLevel, out float argMinNormalExpLevel, out float argMaxNormalExpLevel, out float argMinOverExpLevel)
		{
			argExposure = argMaxUnderExpLevel = argMinNormalExpLevel = argMaxNormalExpLevel = argMinOverExpLevel = 0;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_ColorProfileCreateFromTarget(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, double[] argPx, double[] argPy, string argTargetFile, ref IC_ColorProfileCreate_t argProfileInfo, out IntPtr argProfile)
		{
			argProfile = IntPtr.Zero;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_CreateLCCBuffer(ImageCoreProcessorHandle argHandle, out byte[] argRawData, IC_LccCreateFlags argFlags)
		{
			argRawData = null;
			return Unsupported(argHandle);
		}

		public static IC_Result ICP_AnalyzeLightFalloff(ImageCoreProcessorHandle argHandle, ref IC_ProcessSettings argSettings, ref IC_LensLightFalloff argCurve) => Unsupported(argHandle);

		public static IC_Result IC_ProxyReadyRef(ImageCoreProcessorHandle argHandle, string argProxyPath, bool argWait)
		{
			if (Get<Processor>(argHandle) == null)
				return IC_Result.resInvalidProcessorRef;
			return ProxyFileExists(argProxyPath) ? IC_Result.resOK : IC_Result.resProxyNotFound;
		}

		/// <summary>
		/// Fills in the engine's defaults: the whole image uncropped at full scale, one colour
		/// profile slot, a screen of 96 dpi and every inline array at its size.
		/// </summary>
		public static void IC_GetDefaultProcessSettings(ref IC_ProcessSettings argSettings)
		{
			var defaults = IC_ProcessSettings.CreateDefault();
			defaults.cropIsRelative = true;
			defaults.cropCenterX = defaults.cropCenterY = 0.5f;
			defaults.cropWidth = defaults.cropHeight = 1f;
			defaults.cropScale = defaults.cropScaleView = 1f;
			defaults.screenDPI = 96f;
			defaults.tileDimension = -1;
			argSettings = defaults;
		}

		#endregion

		#region Processed thumb cache and packages

		private static int s_thumbCacheCapacity;
		private static int s_thumbCacheLocks;

		public static IC_Result ICP_GetProcessedThumb(ulong argCacheId, bool argLowRes, int argWidth, int argHeight, out ImageCoreSharedBitmapHandle argBitmap)
		{
			argBitmap = Wrap<ImageCoreSharedBitmapHandle>(IntPtr.Zero);
			return IC_Result.resNotCached;
		}

		public static IC_Result ICP_LockProcessedThumbCache()
		{
			System.Threading.Interlocked.Increment(ref s_thumbCacheLocks);
			return IC_Result.resOK;
		}

		public static IC_Result ICP_UnlockProcessedThumbCache()
		{
			return System.Threading.Interlocked.Decrement(ref s_thumbCacheLocks) < 0 ? IC_Result.resError : IC_Result.resOK;
		}

		public static IC_Result ICP_SetProcessedThumbCacheSize(int argCapacity)
		{
			if (argCapacity < 0)
				return IC_Result.resInvalidParameter;
			s_thumbCacheCapacity = argCapacity;
			return IC_Result.resOK;
		}

		private static readonly ConcurrentDictionary<int, List<ICPStatusCallback>> s_packages = new ConcurrentDictionary<int, List<ICPStatusCallback>>();
		private static int s_lastPackage;

		public static int ICP_BeginPackage()
		{
			int id = System.Threading.Interlocked.Increment(ref s_lastPackage);
			s_packages[id] = new List<ICPStatusCallback>();
			return id;
		}

		private static void AddJob<T>(int argPackageId, IntPtr argJob, Func<T, ICPStatusCallback> argCallback)
		{
			if (s_packages.TryGetValue(argPackageId, out var jobs) && argJob != IntPtr.Zero)
				jobs.Add(argCallback(Marshal.PtrToStructure<T>(argJob)));
		}

		public static void ICP_AddBitmapJob(int argPackageId, IntPtr argJob, IntPtr argBitmap) => AddJob<IC_JobBitmap>(argPackageId, argJob, j => j.statusCallback);

		public static void ICP_AddHistogramJob(int argPackageId, IntPtr argJob, IntPtr argResult) => AddJob<IC_JobHistogram>(argPackageId, argJob, j => j.statusCallback);

		public static void ICP_AddReadoutJob(int argPackageId, IntPtr argJob, IntPtr argLabOptions, IntPtr argLabMessages, IntPtr argResult) => AddJob<IC_JobReadout>(argPackageId, argJob, j => j.statusCallback);

		/// <summary>
		/// Ends the package: every job is told that it could not be rendered, so its task completes.
		/// </summary>
		public static IC_Result ICP_EndPackage(int argPackageId, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings)
		{
			if (!s_packages.TryRemove(argPackageId, out var jobs))
				return IC_Result.resInvalidParameter;
			if (Get<object>(argImage) == null)
				return IC_Result.resMissingSource;
			foreach (var callback in jobs)
			{
				var returnValue = IC_CallbackReturnValue.cbrvNULL;
				callback?.Invoke(IC_CallbackType.cbtError, (int)IC_Result.resUnsupported, ref returnValue, IntPtr.Zero);
			}
			return IC_Result.resUnsupported;
		}

		#endregion

		#region Crop geometry

		/// <summary>
		/// The size of the image on the canvas: the raw size, or the crop's size when a crop is
		/// set. Rotation and keystone are the renderer's and are left out.
		/// </summary>
		private static IC_SizeF RawSize(ref IC_ProcessSettings argSettings)
		{
			return new IC_SizeF { width = argSettings.imageProcessSettings.rawWidth, height = argSettings.imageProcessSettings.rawHeight };
		}

		private static IC_BoxF CropBox(ref IC_ProcessSettings argSettings)
		{
			var raw = RawSize(ref argSettings);
			if (argSettings.cropWidth <= 0 || argSettings.cropHeight <= 0)
				return new IC_BoxF { cx = raw.width / 2, cy = raw.height / 2, width = raw.width, height = raw.height };
			if (argSettings.cropIsRelative)
				return new IC_BoxF { cx = argSettings.cropCenterX * raw.width, cy = argSettings.cropCenterY * raw.height, width = argSettings.cropWidth * raw.width, height = argSettings.cropHeight * raw.height };
			return new IC_BoxF { cx = argSettings.cropCenterX, cy = argSettings.cropCenterY, width = argSettings.cropWidth, height = argSettings.cropHeight };
		}

		public static IC_Result IC_CanvasSize(ref IC_ProcessSettings argSettings, int argWidth, int argHeight, ref IC_SizeF argSize)
		{
			var crop = CropBox(ref argSettings);
			argSize = new IC_SizeF { width = crop.width, height = crop.height };
			return IC_Result.resOK;
		}

		public static IC_Result IC_Raw2Canvas(ref IC_ProcessSettings argSettings, int argWidth, int argHeight, IC_POINTF argPoint, ref IC_POINTF argResult)
		{
			var crop = CropBox(ref argSettings);
			argResult = new IC_POINTF { x = argPoint.x - (crop.cx - crop.width / 2), y = argPoint.y - (crop.cy - crop.height / 2) };
			return IC_Result.resOK;
		}

		public static IC_Result IC_Canvas2Raw(ref IC_ProcessSettings argSettings, int argWidth, int argHeight, IC_POINTF argPoint, ref IC_POINTF argResult)
		{
			var crop = CropBox(ref argSettings);
			argResult = new IC_POINTF { x = argPoint.x + (crop.cx - crop.width / 2), y = argPoint.y + (crop.cy - crop.height / 2) };
			return IC_Result.resOK;
		}

		private static IC_Result TransformMulti(ref IC_ProcessSettings argSettings, int argCount, IntPtr argIn, IntPtr argOut, bool argToCanvas)
		{
			int size = Marshal.SizeOf<IC_POINTF>();
			for (int i = 0; i < argCount; i++)
			{
				var point = Marshal.PtrToStructure<IC_POINTF>(argIn + i * size);
				var result = default(IC_POINTF);
				if (argToCanvas)
					IC_Raw2Canvas(ref argSettings, 0, 0, point, ref result);
				else
					IC_Canvas2Raw(ref argSettings, 0, 0, point, ref result);
				Marshal.StructureToPtr(result, argOut + i * size, false);
			}
			return IC_Result.resOK;
		}

		public static IC_Result IC_Raw2CanvasMulti(ref IC_ProcessSettings argSettings, int argCount, IntPtr argIn, IntPtr argOut) => TransformMulti(ref argSettings, argCount, argIn, argOut, true);

		public static IC_Result IC_Canvas2RawMulti(ref IC_ProcessSettings argSettings, int argCount, IntPtr argIn, IntPtr argOut) => TransformMulti(ref argSettings, argCount, argIn, argOut, false);

		/// <summary>
		/// Shrinks the box, keeping its aspect ratio, until it fits the raw image, holding the
		/// anchor point in place where it can.
		/// </summary>
		public static IC_Result IC_LimitCropSize(ref IC_ProcessSettings argSettings, ref IC_BoxF argInput, IC_AnchorPoint argAnchor, IC_ResizeCropType argLimit, ref IC_BoxF argOutput)
		{
			var raw = RawSize(ref argSettings);
			var box = argInput;
			if (raw.width > 0 && raw.height > 0 && box.width > 0 && box.height > 0)
			{
				float scale = Math.Min(1f, Math.Min(raw.width / box.width, raw.height / box.height));
				float left = box.cx - box.width / 2, top = box.cy - box.height / 2;
				float right = box.cx + box.width / 2, bottom = box.cy + box.height / 2;
				box.width *= scale;
				box.height *= scale;
				switch (argAnchor)
				{
					case IC_AnchorPoint.apNW: box.cx = left + box.width / 2; box.cy = top + box.height / 2; break;
					case IC_AnchorPoint.apNE: box.cx = right - box.width / 2; box.cy = top + box.height / 2; break;
					case IC_AnchorPoint.apSW: box.cx = left + box.width / 2; box.cy = bottom - box.height / 2; break;
					case IC_AnchorPoint.apSE: box.cx = right - box.width / 2; box.cy = bottom - box.height / 2; break;
				}
				box = Inside(box, raw);
			}
			argOutput = box;
			return IC_Result.resOK;
		}

		private static IC_BoxF Inside(IC_BoxF argBox, IC_SizeF argRaw)
		{
			argBox.cx = Math.Max(argBox.width / 2, Math.Min(argRaw.width - argBox.width / 2, argBox.cx));
			argBox.cy = Math.Max(argBox.height / 2, Math.Min(argRaw.height - argBox.height / 2, argBox.cy));
			return argBox;
		}

		/// <summary>
		/// Moves the box by the vector, stopping at the raw image's edges; trackMove gets the part
		/// of the move that was made.
		/// </summary>
		public static IC_Result IC_LimitCropMove(ref IC_ProcessSettings argSettings, ref IC_BoxF argCrop, ref IC_POINTF argMove, ref IC_BoxF argResult, ref IC_POINTF argTrackMove)
		{
			var raw = RawSize(ref argSettings);
			var box = argCrop;
			box.cx += argMove.x;
			box.cy += argMove.y;
			if (raw.width > 0 && raw.height > 0)
				box = Inside(box, raw);
			argTrackMove = new IC_POINTF { x = box.cx - argCrop.cx, y = box.cy - argCrop.cy };
			argResult = box;
			return IC_Result.resOK;
		}

		/// <summary>
		/// Sets the crop to the whole image.
		/// </summary>
		public static IC_Result IC_SetCrop(ref IC_ProcessSettings argSettings, IC_SetCropType argType)
		{
			argSettings.cropIsRelative = true;
			argSettings.cropCenterX = argSettings.cropCenterY = 0.5f;
			argSettings.cropWidth = argSettings.cropHeight = 1f;
			return IC_Result.resOK;
		}

		public static IC_Result IC_ResetCrop(ref IC_ProcessSettings argSettings) => IC_SetCrop(ref argSettings, IC_SetCropType.sctDefault);

		public static IC_Result IC_KeystoneParallelize1(ref IC_ProcessSettings argSettings, double[] argPx, double[] argPy) => IC_Result.resUnsupported;

		public static IC_Result IC_KeystoneParallelize2(ref IC_ProcessSettings argSettings, double[] argPx, double[] argPy) => IC_Result.resUnsupported;

		public static IC_Result IC_EstimateFileSize(IC_FileType argFileType, string argIccProfile, uint argTiffBits, uint argJpegQuality, uint argWidth, uint argHeight, ref uint argSize) => IC_Result.resUnsupported;

		public static bool IC_CompareChromAber(ref IC_ChromAberCurve argCurve1, ref IC_ChromAberCurve argCurve2)
		{
			if (argCurve1.enable != argCurve2.enable || argCurve1.count != argCurve2.count)
				return false;
			for (int i = 0; i < argCurve1.count; i++)
			{
				if (!argCurve1.RedShift[i].Equals(argCurve2.RedShift[i]) || !argCurve1.BlueShift[i].Equals(argCurve2.BlueShift[i]))
					return false;
			}
			return true;
		}

		public static IC_Result IC_SetPreferences(ref IC_Preferences argPreferences)
		{
			s_preferences = argPreferences;
			return IC_Result.resOK;
		}

		private static IC_Preferences s_preferences;

		#endregion

		#region Lenses and lens cast calibrations

		/// <summary>
		/// The lens database is the engine's own file format; the stand-in knows no lenses.
		/// </summary>
		public static IC_Result IC_LensDBOpenID(string argLensId, out LensHandle argLens)
		{
			argLens = LensHandle.NullHandle;
			return IC_Result.resItemNotFound;
		}

		public static IC_Result IC_LensDBOpenDefault2(ImageCoreImageHandle argImage, out LensHandle argLens, out IC_LensSetting argSetting)
		{
			argLens = LensHandle.NullHandle;
			argSetting = default(IC_LensSetting);
			return IC_Result.resItemNotFound;
		}

		public static IC_Result IC_LensDBOpenMatch(ImageCoreImageHandle argImage, ref IC_LensSetting argSetting, int argLimit, out LensHandle[] argLenses)
		{
			argLenses = new LensHandle[0];
			return IC_Result.resItemNotFound;
		}

		public static IC_Result IC_LensDBOpenNext(LensHandle argCurrent, out LensHandle argNext)
		{
			argNext = LensHandle.NullHandle;
			return IC_Result.resItemNotFound;
		}

		public static IC_Result IC_LensInfo(LensHandle argLens, out IC_LensInformation argInformation)
		{
			argInformation = default(IC_LensInformation);
			return IC_Result.resInvalidParameter;
		}

		public static IC_Result IC_LensBuildModel2(LensHandle argLens, ImageCoreImageHandle argImage, ref IC_SensorGeometry argSensor, SafeLCCSideCarHandle argLcc, ref IC_LensSetting argSetting, out IC_LensCurves argCurves)
		{
			argCurves = default(IC_LensCurves);
			return IC_Result.resUnsupported;
		}

		public static IC_Result IC_LensCanCorrectImage(ImageCoreImageHandle argImage) => IC_Result.resUnsupported;

		public static void IC_LensClose(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		private sealed class LensCastCalibration
		{
			public byte[] Data;
		}

		/// <summary>
		/// Keeps the LCC's bytes; what they mean is the engine's file format.
		/// </summary>
		public static IC_Result IC_OpenLCCBuffer(byte[] argData, IC_LccOpenFlags argFlags, out SafeLCCSideCarHandle argLcc)
		{
			if (argData == null || argData.Length == 0)
			{
				argLcc = SafeLCCSideCarHandle.Empty;
				return IC_Result.resInvalidParameter;
			}
			argLcc = Wrap<SafeLCCSideCarHandle>(Add(new LensCastCalibration { Data = (byte[])argData.Clone() }));
			return IC_Result.resOK;
		}

		public static IC_Result IC_LCCGetInfo(SafeLCCSideCarHandle argLcc, out IC_LCCInfo argInfo)
		{
			argInfo = default(IC_LCCInfo);
			return Get<LensCastCalibration>(argLcc) == null ? IC_Result.resInvalidParameter : IC_Result.resUnsupported;
		}

		/// <summary>
		/// A hash of the LCC's data, so two LCCs with the same data hash alike.
		/// </summary>
		public static IC_Result IC_GetLCCBitmapHash(SafeLCCSideCarHandle argLcc, out string argHash)
		{
			var lcc = Get<LensCastCalibration>(argLcc);
			argHash = null;
			if (lcc == null)
				return IC_Result.resInvalidParameter;
			using (var sha = SHA1.Create())
			{
				argHash = string.Concat(sha.ComputeHash(lcc.Data).Select(b => b.ToString("x2")));
			}
			return IC_Result.resOK;
		}

		public static void IC_CloseLCC(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static void IC_LiveViewStreamRelease(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static void IC_ReleaseCorrespondingImagePoints(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		#endregion

		#region AI analysis (faces, segmentation, crop composition, dust, hair): not rendered

		/// <summary>
		/// A face the detector found, in image pixels.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct IC_DetectedFace
		{
			public float faceTopLeftX, faceTopLeftY, faceWidth, faceHeight;
			public float eye1X, eye1Y, eye2X, eye2Y;
			public float noseX, noseY;
			public float mouthLeftX, mouthLeftY, mouthRightX, mouthRightY;
			public float headX, headY;
			public float confidence;
			public float importance;
			public float faceSizeRatio;
		}

		/// <summary>
		/// A segmentation session made by IC_SegmentationSessionCreateV1.
		/// </summary>
		public class SegmentationSessionHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
		{
			private SegmentationSessionHandle() : base(true) { }

			protected override bool ReleaseHandle()
			{
				Remove(this.handle);
				return true;
			}
		}

		public static SegmentationSessionHandle IC_SegmentationSessionCreateV1(ref IC_ProcessSettings argSettings) => Wrap<SegmentationSessionHandle>(IntPtr.Zero);

		public static void IC_SegmentationSessionTerminate(SegmentationSessionHandle argSession) { }

		public static void IC_SegmentationMaskRelease(IntPtr argHandle) => Remove(argHandle);

		public static DustDetectorHandle IC_CreateDustDetector() => Wrap<DustDetectorHandle>(IntPtr.Zero);

		public static void IC_ReleaseDustDetector(IntPtr argHandle) => Remove(argHandle);

		/// <summary>
		/// Finding dust is the trained detector's work: no spots.
		/// </summary>
		public static IC_Result ICP_GetAutoDust(ImageCoreProcessorHandle argProcessor, DustDetectorHandle argDetector, ref IC_ProcessSettings argSettings, int argMinSize, int argMaxSpots, out IC_SpotRemovalList argSpots)
		{
			argSpots = default(IC_SpotRemovalList);
			return Unsupported(argProcessor);
		}

		/// <summary>
		/// Exporting the detector's tiles needs the rendered image: no tiles are added.
		/// </summary>
		public static IC_Result ICP_DustTrainingExportProcessedTiles(ImageCoreProcessorHandle argProcessor, DustDetectorHandle argDetector, ref IC_ProcessSettings argSettings, int argTileSize, string argPathWithoutExtension, List<IC_DustTileInformation> argTiles) => Unsupported(argProcessor);

		public static IC_Result IC_CreateHairRemovalMap2(ImageCoreProcessorHandle argProcessor, IC_DetectedFace[] argFaces, uint argFaceCount, string argMapPath, string argDenoisePath) => IC_Result.resUnsupported;

		public static bool IC_HairRemovalMapIsValid(ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, string argMapPath) => false;

		/// <summary>
		/// A retouching mask creator keeps the faces it was made for.
		/// </summary>
		public static IC_Result IC_RetouchingNewMaskCreatorWithFaces(ref IC_ProcessSettings argSettings, IC_DetectedFace[] argFaces, uint argFaceCount, out RetouchingMaskCreatorHandle argCreator)
		{
			var faces = (argFaces ?? new IC_DetectedFace[0]).Take((int)argFaceCount).ToArray();
			argCreator = Wrap<RetouchingMaskCreatorHandle>(Add(faces));
			return IC_Result.resOK;
		}

		/// <summary>
		/// Segmenting a face into a mask is the AI renderer's work: a face the creator holds gives
		/// resUnsupported and no mask.
		/// </summary>
		public static IC_Result IC_RetouchingMaskCreatorCreateMask(RetouchingMaskCreatorHandle argCreator, uint argFaceIndex, IC_RetouchingMaskType argMaskType, ImageCoreProcessorHandle argProcessor, string argDenoisePath, out SegmentationMaskHandle argMask)
		{
			argMask = null;
			var faces = Get<IC_DetectedFace[]>(argCreator);
			if (faces == null || argFaceIndex >= faces.Length)
				return IC_Result.resInvalidParameter;
			return IC_Result.resUnsupported;
		}

		/// <summary>
		/// The area a segmentation mask covers; the stand-in makes no segmentation mask, so it is empty.
		/// </summary>
		public static IC_RectI IC_SegmentationMaskGetBounds(SegmentationMaskHandle argMask) => default(IC_RectI);

		/// <summary>
		/// The stand-in makes no segmentation mask, so there is no bitmap of one: the handle is invalid.
		/// </summary>
		public static ImageCoreBitmapHandle IC_SegmentationMaskCreateFullResolutionBitmap(SegmentationMaskHandle argMask) => Wrap<ImageCoreBitmapHandle>(IntPtr.Zero);

		/// <summary>
		/// Preparing a segmentation (loading the trained models for the processor's source) is the AI's work.
		/// </summary>
		public static IC_Result ICP_SegmentationPreflight(ImageCoreProcessorHandle argProcessor, SegmentationSessionHandle argSession, IC_SegmentationType argType, ICPStatusCallback argCallback) => Unsupported(argProcessor);

		public static void IC_RetouchingMaskCreatorRelease(IntPtr argHandle) => Remove(argHandle);

		/// <summary>
		/// The engine's style transfer session is its own format (the look measured from the
		/// rendered image); the stand-in writes one in its own form: the source and its size.
		/// </summary>
		public static IC_Result IC_SaveVideoStyleTransferSessionToFile(ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, string argPath)
		{
			var image = Get<ImageFile>(argImage);
			if (image == null)
				return IC_Result.resInvalidParameter;
			try
			{
				System.IO.File.WriteAllText(argPath, image.Path + "\n" + image.Width + "x" + image.Height + "\n");
			}
			catch (Exception)
			{
				return IC_Result.resWriteFailed;
			}
			return IC_Result.resOK;
		}

		public static AutoCropCompositionHandle IC_AutoCropExtractComposition(ImageCoreProcessorHandle argProcessor, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, IC_AutoCropCompositionType argType, out IC_Result argResult)
		{
			argResult = IC_Result.resUnsupported;
			return Wrap<AutoCropCompositionHandle>(IntPtr.Zero);
		}

		public static void IC_AutoCropCompositionRelease(IntPtr argHandle) => Remove(argHandle);

		public static IC_AutoCropMethod IC_AutoCropCompositionGetPreferredMethod(AutoCropCompositionHandle argComposition) => IC_AutoCropMethod.AUTO;

		public static int IC_AutoCropCompositionGetNumberOfFaces(AutoCropCompositionHandle argComposition) => 0;

		public static int IC_AutoCropCompositionGetNumberOfSubjects(AutoCropCompositionHandle argComposition) => 0;

		public static IC_AutoCropSizePriority IC_AutoCropCompositionGetPreferredSizePriority(AutoCropCompositionHandle argComposition, IC_AutoCropSizePriority argProposed) => argProposed;

		public static IC_AutoCropGuides IC_AutoCropCompositionExtractGuides(AutoCropCompositionHandle argComposition, IC_AutoCropMethod argMethod, IC_AnchorPoint argAnchor) => default(IC_AutoCropGuides);

		public static IC_RectF IC_AutoCropGetMatchingRect(IC_AutoCropGuides argSource, IC_AutoCropGuides argTarget, IC_AutoCropSizePriority argPriority) => default(IC_RectF);

		public static AutoCropCompositionHandle IC_AutoCropCompositionLimitToCrop(AutoCropCompositionHandle argComposition, ref IC_ProcessSettings argSettings, out IC_Result argResult)
		{
			argResult = IC_Result.resUnsupported;
			return Wrap<AutoCropCompositionHandle>(IntPtr.Zero);
		}

		public static AutoCropCompositionHandle IC_AutoCropCompositionTransformToCanvasCoordinateSpace(AutoCropCompositionHandle argComposition, ref IC_ProcessSettings argSettings, out IC_Result argResult)
		{
			argResult = IC_Result.resUnsupported;
			return Wrap<AutoCropCompositionHandle>(IntPtr.Zero);
		}

		public static IC_Result ColorCorrection_GetPredefinedSlices(ref OC_ColorCorrectionList argList)
		{
			argList.count = 0;
			argList.corrections = new OC_ColorCorrection[32];
			return IC_Result.resUnsupported;
		}

		#endregion
	}
}
