/*
 * Static gateway to the native image engine. It starts and stops the engine, loads configuration,
 * log, lens and ICC data, and converts geometry between managed types and the engine's structs.
 * Startup state lives in one interlocked flag: StaticInit sets it only on success and
 * StaticShutdown always clears it, so IsInitialized can be read from any thread. The array-based
 * coordinate methods all pass through ImageCoreTransform, which pins one array and lets the engine
 * rewrite it in place. The GeometryProcessSettings overloads convert their point types to PointF
 * and back around that path. Queued engine analytics events are drained on a background task and
 * forwarded to the analytics monitor.
 */
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ImgCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Common.ImageCore
{
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public static class ImageCore
    {
        /// Metadata template elements are seperated by linebreaks. (ISSUE #2969)
        /// <remarks>ImageCore actually exports a utf-8 string, not unicode (belore silently converted)</remarks>
        public const char MetaDataTemplateSeparator = '\n';

        /// <summary>
        /// Holds zero or one and is read and written only through Interlocked, so IsInitialized
        /// sees a consistent value across threads; it is a long because Interlocked.Read takes a
        /// long.
        /// </summary>
        private static long s_isInitialized;

        public static IC_Result StaticInit(Int32 argHeapSize = -1)
        {
            IC_Result retval;
            // -1 selects the engine's own default heap size; any other value is cast to UInt32 and
            // passed as the heap size.
            retval = argHeapSize == -1
                ? ImgCore.ImgCoreDll.IC_StaticInit()
                : ImgCore.ImgCoreDll.IC_StaticInit((UInt32)argHeapSize);

            // A failed start leaves the flag unchanged, so an earlier successful start still reads
            // as initialized.
            if (retval == IC_Result.resOK)
            {
                Interlocked.Exchange(ref s_isInitialized, 1);
            }
            return retval;
        }

        public static IC_Result StaticShutdown()
        {
            var retval = ImgCore.ImgCoreDll.IC_StaticShutdown();
            // The flag is cleared whatever the engine returns, so after any shutdown call
            // IsInitialized is false.
            Interlocked.Exchange(ref s_isInitialized, 0);
            return retval;
        }

        public static Boolean IsInitialized => Interlocked.Read(ref s_isInitialized) != 0;

        /// <summary>
        /// Loads the provided config file to ImageCore
        /// </summary>
        /// <param name="path"></param>
        public static void LoadConfigFile(string path)
        {
            // A failure is only logged and nothing is thrown, so callers carry on without knowing
            // the config did not load.
            if(ImgCore.ImgCoreDll.IC_LoadConfigFile(path, true) != IC_Result.resOK)
            {
                ALLATO.Framework.Log.LogLineAndDebugFail(ALLATO.Framework.Log.TraceLevel.Error, ALLATO.Framework.Log.TraceTag.Undefined, "LoadConfigFile failed " + (path ?? "null"));
            }
        }

        /// <summary>
        /// Initialize the logging feature of ImageCore 
        /// </summary>
        /// <param name="filename">The full path and name of the logfile</param>
        public static void InitializeLogging(string filename)
        {
            // As with LoadConfigFile, a failure is logged rather than thrown.
            if (ImgCore.ImgCoreDll.IC_InitializeLogging(filename, true, true) != IC_Result.resOK)
            {
                ALLATO.Framework.Log.LogLineAndDebugFail(ALLATO.Framework.Log.TraceLevel.Error, ALLATO.Framework.Log.TraceTag.Undefined, "InitializeLogging failed " + (filename ?? "null"));
            }
        }

        /// <summary>
        /// Logs a message to the logfile (if logging has been initialized).
        /// </summary>
        /// <param name="message"></param>
        public static void Log(string message)
        {
            ImgCore.ImgCoreDll.IC_Log(message);
        }

        /// <summary>
        /// Loads the provided lens database to ImageCore
        /// </summary>
        /// <param name="path"></param>
        public static void LoadLensDatabase(string path)
        {
            // A failed load is logged, not thrown; the caller gets no signal.
            if(ImgCore.ImgCoreDll.IC_LensDBLoad(path) != IC_Result.resOK)
            {
                ALLATO.Framework.Log.LogLineAndDebugFail(ALLATO.Framework.Log.TraceLevel.Error, ALLATO.Framework.Log.TraceTag.Undefined, "LoadLensDatabase failed " + (path ?? "null"));
            }
        }

        /// <summary>
        /// Creates the infoblock of metadata that trigger engine executes with
        /// </summary>
        public static String GetGlobalInfoBlock(ProcessingEngine engine)
        {
            // ProcessingEngine is handed to the engine as its underlying int value.
            return ImgCore.ImgCoreDll.IC_GetGlobalInfoBlockTransitional((int)engine);
        }

        /// <summary>
        /// Returns a string with all supported metadata tags. Takes ~3 seconds to get.
        /// </summary>
        public static String GetMetadataTemplate()
        {
            return ImgCore.ImgCoreDll.IC_GetMetadataTemplateEx();
        }

        public static string BuildRevision => ImgCore.ImgCoreDll.BuildRevision;

        public static Boolean ProxyExists(String proxyFileName)
        {
            // Any result other than resOK, including an error, reads as no proxy.
            return ImgCore.ImgCoreDll.IC_ProxyExists(proxyFileName) == IC_Result.resOK;
        }

        public static IC_LCCInfo? GetLCCInfo(ImgCore.SafeLCCSideCarHandle argHandle)
        {
            // Null or invalid handles return null without calling the engine; null is also
            // returned when the engine reports a failure, so null does not tell the two cases
            // apart.
            if (argHandle == null || argHandle.IsInvalid) return null;
            IC_LCCInfo info;
            var res = ImgCore.ImgCoreDll.IC_LCCGetInfo(argHandle, out info);
            return res == IC_Result.resOK ? info : (IC_LCCInfo?)null;
        }

        public static IntPtr AllocateMemory(uint size)
        {
            // Returns the engine allocator's pointer unchanged; FreeMemory hands a pointer back to
            // the same engine allocator.
            return ImgCore.ImgCoreDll.ICM_AllocMemory(size);
        }

        public static void FreeMemory(IntPtr pointer)
        {
            ImgCore.ImgCoreDll.ICM_FreeMemory(pointer);
        }

        public static IC_Result IC_GetICCProfileAsBytes([MarshalAs(UnmanagedType.LPStr)] string colorProfile, ImgCore.OC_ColorCorrectionList corrections, out IntPtr byteArray, out Int32 size)
        {
            // Thin pass-through; the pointer and size come back from the engine untouched.
            return ImgCore.ImgCoreDll.IC_GetICCProfileAsBytes(colorProfile, corrections, out byteArray, out size);
        }

        public static uint GetEstimatedFileSize(IC_FileType fileType, string iccProfile, int tiffBits, int jpegQuality,
            int width, int height)
        {
            // Starts at zero, so zero is returned if the engine never writes an estimate.
            uint computed = 0;
            // A null ICC profile is sent as an empty string, and the int arguments are cast to
            // uint, so they are expected to be non-negative.
            ImgCore.ImgCoreDll.IC_EstimateFileSize(fileType, iccProfile ?? "", (uint)tiffBits, (uint)jpegQuality,
                (uint)width, (uint)height, ref computed);

            return computed;
        }

        public static bool CompareChromaticAberration(IC_ChromAberCurve curve1, IC_ChromAberCurve curve2)
        {
            return ImgCore.ImgCoreDll.IC_CompareChromAber(ref curve1, ref curve2);
        }

        public static SizeF GetCanvasSize(ref IC_ProcessSettings settings)
        {
                IC_SizeF ret = default(IC_SizeF);
                // The engine fills ret; the SizeF is built from its width and height, so a zero
                // size results if nothing is written.
                ImgCore.ImgCoreDll.IC_CanvasSize(ref settings, 0, 0, ref ret);
                return new SizeF { Width = ret.width, Height = ret.height };
        }

        public static CropRectangle LimitCropSize(ref IC_ProcessSettings settings,
        CropRectangle desiredCrop, IC_AnchorPoint anchor, IC_ResizeCropType limit)
        {
            IC_BoxF outputbox = default(IC_BoxF);
            // CropRectangle and IC_BoxF both describe a crop by centre, width and height, so the
            // conversion copies the fields one to one.
            var inputbox = CropRectangleToIC_BoxF(desiredCrop);
            // The engine reads the desired box and writes the limited result into outputbox;
            // anchor and limit are forwarded unchanged.
            ImgCore.ImgCoreDll.IC_LimitCropSize(ref settings, ref inputbox, anchor, limit, ref outputbox);
            return IC_BoxToCropRectangle(outputbox);
        }

        public static CropRectangle MoveCrop(ref IC_ProcessSettings settings,
          CropRectangle exsistingCrop, PointF displacement, ref IC_POINTF trackMove)
        {
            IC_BoxF croppedBox = default(IC_BoxF);
            // The displacement is copied into the engine point struct; trackMove is passed by
            // reference, so its value carries from one call to the next when the caller reuses the
            // same variable.
            var moveVector = new IC_POINTF{x = displacement.X, y = displacement.Y};
            var existingCropOrientedBox = CropRectangleToIC_BoxF(exsistingCrop);

            ImgCore.ImgCoreDll.IC_LimitCropMove(ref settings, ref existingCropOrientedBox, ref moveVector, ref croppedBox, ref trackMove);
            return IC_BoxToCropRectangle(croppedBox);
        }
        private static CropRectangle IC_BoxToCropRectangle(IC_BoxF box)
        {
            // Inverse of CropRectangleToIC_BoxF, with no clamping or rounding.
            return new CropRectangle(box.cx, box.cy, box.width, box.height);
        }

        private static IC_BoxF CropRectangleToIC_BoxF(CropRectangle argRect)
        {
            return new IC_BoxF
            {
                cx = argRect.CenterX,
                cy = argRect.CenterY,
                width = argRect.Width,
                height = argRect.Height
            };
        }
                

        [Obfuscation(Feature = "renaming", Exclude = false)]
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DoneMemoryFileCallbackDelegate(string identified, IntPtr pointer, ref int returnValue);

        [Obfuscation(Feature = "renaming", Exclude = false)]
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetMemoryFileCallbackDelegate(string identifier, ref IntPtr pointer, ref uint datasize, ref int returnValue);

        public static PointF Raw2Canvas(ref IC_ProcessSettings settings, PointF pRaw)
        {
            var point = new IC_POINTF { x = pRaw.X, y = pRaw.Y };
            IC_POINTF result = default(IC_POINTF);
            // The single-point conversion calls the engine directly instead of ImageCoreTransform;
            // result starts as default, so (0,0) is returned if the engine writes nothing.
            ImgCore.ImgCoreDll.IC_Raw2Canvas(ref settings, 0, 0, point, ref result);
            return new PointF(result.x, result.y);
        }

        public static PointF[] Raw2Canvas(ref IC_ProcessSettings settings, params PointF[] canvas)
        {
            // params lets callers pass separate points or an array; the result has the same length
            // and order as the input.
            return ImageCoreTransform(ref settings, canvas, ImageCoreTransformType.Raw2Canvas);
        }

        public static PointF[] Canvas2Raw(ref IC_ProcessSettings settings, params PointF[] canvas)
        {
            return ImageCoreTransform(ref settings, canvas, ImageCoreTransformType.Canvas2Raw);
        }

        private static PointF[] ImageCoreTransform(ref IC_ProcessSettings settings, IList<PointF> points, ImageCoreTransformType type)
        {
            // A zero-length input yields an empty result array.
            int count = points.Count;

            IC_POINTF[] managedStructs = new IC_POINTF[count];
            for (int i = 0; i < count; ++i)
            {
                managedStructs[i].x = points[i].X;
                managedStructs[i].y = points[i].Y;
            }

            // Pinning keeps the array at a fixed address while native code writes into it; without
            // it the garbage collector could move the array during the call.
            var pinnedStructs = GCHandle.Alloc(managedStructs, GCHandleType.Pinned);
            var unmanagedPoints = pinnedStructs.AddrOfPinnedObject();
            try
            {
                IC_Result retval;
                switch (type)
                {
                    case ImageCoreTransformType.Canvas2Raw:
                        // The same pointer is passed as input and output, so the engine overwrites
                        // each point in place in managedStructs.
                        retval = ImgCore.ImgCoreDll.IC_Canvas2RawMulti(ref settings, count, unmanagedPoints, unmanagedPoints);
                        break;
                    case ImageCoreTransformType.Raw2Canvas:
                        retval = ImgCore.ImgCoreDll.IC_Raw2CanvasMulti(ref settings, count, unmanagedPoints, unmanagedPoints);
                        break;
                    default:
                        // This throw is inside the try, so the finally still frees the pin.
                        throw new ArgumentOutOfRangeException("type");
                }

                var xformPoints = new PointF[count];
                // On any failed result the points stay at their default (0,0), so callers get an
                // array of the right length whose values do not reflect the input.
                if (retval == IC_Result.resOK)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        xformPoints[i] = new PointF(managedStructs[i].x, managedStructs[i].y);
                    }
                }
                return xformPoints;
            }
            finally
            {
                // Frees the pin on every path, including the exception from the default case.
                pinnedStructs.Free();
            }
        }

        // The conversions as a variant's geometry (a copy of its process settings) asks for them.

        public static SizeF GetCanvasSize(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings)
        {
            return GetCanvasSize(ref settings.ProcessSettings);
        }

        /// <summary>
        /// The crop limited to the image, about its centre, keeping its aspect ratio.
        /// </summary>
        public static CropRectangle LimitCropSize(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, CropRectangle desiredCrop)
        {
            return LimitCropSize(ref settings.ProcessSettings, desiredCrop, IC_AnchorPoint.apCenter, IC_ResizeCropType.rcKeepAspect);
        }

        public static PointF[] Raw2Canvas(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params PointF[] points)
        {
            return Raw2Canvas(ref settings.ProcessSettings, points);
        }

        public static PointF[] Canvas2Raw(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params PointF[] points)
        {
            return Canvas2Raw(ref settings.ProcessSettings, points);
        }

        public static System.Windows.Point[] Raw2Canvas(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params System.Windows.Point[] points)
        {
            // Coordinates are narrowed from double to float for the engine, so they come back with
            // float precision only.
            return Array.ConvertAll(Raw2Canvas(ref settings.ProcessSettings, Array.ConvertAll(points, p => new PointF((float)p.X, (float)p.Y))), p => new System.Windows.Point(p.X, p.Y));
        }

        public static System.Windows.Point[] Canvas2Raw(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params System.Windows.Point[] points)
        {
            return Array.ConvertAll(Canvas2Raw(ref settings.ProcessSettings, Array.ConvertAll(points, p => new PointF((float)p.X, (float)p.Y))), p => new System.Windows.Point(p.X, p.Y));
        }

        public static ALLATO.ImageCoreWrapper.CoordinateSystem.CanvasCoordinate[] Raw2Canvas(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params ALLATO.ImageCoreWrapper.CoordinateSystem.RawCoordinate[] points)
        {
            // Same path, with the typed coordinates unwrapped to PointF and the results rewrapped
            // as the opposite coordinate type.
            return Array.ConvertAll(Raw2Canvas(ref settings.ProcessSettings, Array.ConvertAll(points, p => new PointF(p.X, p.Y))), p => new ALLATO.ImageCoreWrapper.CoordinateSystem.CanvasCoordinate(p.X, p.Y));
        }

        public static ALLATO.ImageCoreWrapper.CoordinateSystem.RawCoordinate[] Canvas2Raw(ALLATO.ImageCoreWrapper.ImageCore.GeometryProcessSettings settings, params ALLATO.ImageCoreWrapper.CoordinateSystem.CanvasCoordinate[] points)
        {
            return Array.ConvertAll(Canvas2Raw(ref settings.ProcessSettings, Array.ConvertAll(points, p => new PointF(p.X, p.Y))), p => new ALLATO.ImageCoreWrapper.CoordinateSystem.RawCoordinate(p.X, p.Y));
        }

        public static PointF Canvas2Raw(ref IC_ProcessSettings settings, PointF pCanvas)
        {
            var point = new IC_POINTF { x = pCanvas.X, y = pCanvas.Y };
            IC_POINTF result = default(IC_POINTF);
            ImgCore.ImgCoreDll.IC_Canvas2Raw(ref settings, 0, 0, point, ref result);
            return new PointF { X = result.x, Y = result.y };
        }

        public static IC_Result ResetCrop(ref IC_ProcessSettings settings)
        {
            // The engine result is returned unchecked, so callers decide how to treat a failure.
            return ImgCore.ImgCoreDll.IC_SetCrop(ref settings, IC_SetCropType.sctDefault);
        }

		private static void ProcessUserAnalyticsCore()
        {
            try
            {
                // Drains queued native analytics events until the engine reports resItemNotFound.
                // Any other result than OK also ends the loop.
                while (true)
                {
                    string event_name;
                    int? featureValue;
                    // event_name and featureValue are used only after resOK; a null featureValue
                    // means the event carries no number and is tracked as a plain feature.
                    IC_Result retVal = ImgCore.ImgCoreDll.IC_UserAnalyticsStr(out event_name, out featureValue);
                    if (retVal != IC_Result.resOK)
                    {
                        break;
                    }
                    if (retVal == IC_Result.resOK)
                    {
                        if (featureValue.HasValue)
                        {
                            UserAnalyticsMonitor.DefaultInstance.TrackFeatureValueDirect(event_name, featureValue.Value);
                        }
                        else
                        {
                            UserAnalyticsMonitor.DefaultInstance.TrackFeatureDirect(event_name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, from the engine call or from the analytics monitor, ends the
                // drain and is only logged.
                ALLATO.Framework.Log.LogLine(ALLATO.Framework.Log.TraceLevel.Error, ALLATO.Framework.Log.TraceTag.UserAnalytics, "ImgCore IAnalytics call failed. " + e.Message);
            }
        }
        public static void ProcessUserAnalyticsAsync()
        {
            // Fire and forget: the task is not returned, so callers cannot wait for it, and
            // ProcessUserAnalyticsCore catches its own exceptions.
            Task.Factory.StartNew(ProcessUserAnalyticsCore);
        }

        /// <summary>
        /// Selects which multi-point engine call ImageCoreTransform makes.
        /// </summary>
        private enum ImageCoreTransformType
        {
            Canvas2Raw,
            Raw2Canvas
        }
    }
}
