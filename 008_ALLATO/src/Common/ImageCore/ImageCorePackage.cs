/*
 * Collects bitmap, histogram and readout jobs, sends them to the native image core as one package,
 * and turns the core's status callbacks into completed tasks. Callers build jobs, add them with
 * AddJob, and then call Run. Run opens a package id and has each job place its request and result
 * buffers into that package. It then blocks in ICP_EndPackage while the native side works and
 * calls back, and finally disposes every job. Each job owns a TaskCompletionSource that its status
 * callback resolves. Disposal also resolves it when no callback did, so every job's task is
 * complete once Run returns. A one-shot timer raises the static EndPackageIsHanging event if the
 * native call runs longer than thirty seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.NativeInterop;
using ALLATO.Tools.Viewer;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Common.ImageCore
{
    public class ImageCorePackage
    {
        /// <summary>
        /// Readout jobs queued by AddJob. Run adds them to the native package after the bitmap and
        /// histogram jobs and disposes them once ICP_EndPackage returns.
        /// </summary>
        [NotNull, ItemNotNull]
        private readonly List<ReadoutJob>          m_readoutJobs   = new List<ReadoutJob>();

        /// <summary>
        /// Histogram jobs queued by AddJob. Run adds them after the bitmap jobs and disposes them
        /// at the end.
        /// </summary>
        [NotNull, ItemNotNull]
        private readonly List<HistogramJob>        m_histogramJobs = new List<HistogramJob>();

        /// <summary>
        /// Bitmap jobs queued by AddJob, in the order they are passed to the package. They are also
        /// exposed read-only through BitmapJobs.
        /// </summary>
        [NotNull, ItemNotNull]
        private readonly List<BitmapJob>           m_bitmapJobs    = new List<BitmapJob>();
        
        /// <summary>
        /// Carries the operating-system thread id of the thread that is still blocked in
        /// ICP_EndPackage.
        /// </summary>
        public class EndPackageIsHangingEventArgs : EventArgs
        {
            public readonly int IdOfHangingThread;

            public EndPackageIsHangingEventArgs(int argIdOfHangingThread)
            {
                IdOfHangingThread = argIdOfHangingThread;
            }
        }
        /// <summary>
        /// Static, so it is shared by all packages. It is raised from the timer's thread-pool
        /// thread, not from the thread running Run, so handlers must not touch state owned by that
        /// thread.
        /// </summary>
        public static EventHandler<EndPackageIsHangingEventArgs>? EndPackageIsHanging;
        /// <summary>
        /// The Win32 thread id, which differs from the managed thread id. Run captures it so the
        /// hang warning can name the blocked thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// Thirty seconds expressed as 30000 ms. Run uses it as the due time of its one-shot hang
        /// timer.
        /// </summary>
        private static readonly int s_endPackageIsHangingIfItTakesLongerThanXms = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
        
        public IReadOnlyList<BitmapJob> BitmapJobs => m_bitmapJobs;

        public void AddJob([NotNull] BitmapJob argJob)
        {
            m_bitmapJobs.Add(argJob);
        }

        public void AddJob([NotNull] HistogramJob argJob)
        {
            m_histogramJobs.Add(argJob);
        }

        public void AddJob([NotNull] ReadoutJob argJob)
        {
            m_readoutJobs.Add(argJob);
        }
        
        /// <summary>
        /// Samples the colour at one canvas point. Its task yields an IC_RGBY32F when the core
        /// reports done, or null on error or abort.
        /// </summary>
        public class ReadoutJob : Disposable
        {
            /// <summary>
            /// Request struct built in the constructor; only its Pointer is handed to
            /// ICP_AddReadoutJob.
            /// </summary>
            [NotNull]
            private readonly StructMarshaller<ImgCore.IC_JobReadout>     m_jobStruct;
            /// <summary>
            /// Null when no Lab options are given, in which case AddToPackage passes IntPtr.Zero.
            /// </summary>
            [CanBeNull]
            private readonly StructMarshaller<ImgCore.IC_RgbToLabOptions> m_rgbToLabOptions;
            /// <summary>
            /// Buffer whose pointer goes to the native side; MarshalResult copies it back into
            /// RgbToLabMessages.
            /// </summary>
            [NotNull]
            private readonly StructMarshaller<ImgCore.IC_RgbToLabMessages> m_rgbToLabMessages;
            /// <summary>
            /// Result buffer that MarshalResult reads into the task's value.
            /// </summary>
            [NotNull]
            private readonly StructMarshaller<ImgCore.IC_RGBY32F>        m_result;
            /// <summary>
            /// Reference on the target id, held until ReleaseUnmanagedResources disposes it. Its
            /// m_id goes into the request, and 0 is used when there is no target.
            /// </summary>
            [CanBeNull]
            private readonly ReferenceCountedIDisposable<ImageCoreTargetID>.ReferenceCountedReference? m_targetId;
            /// <summary>
            /// Kept in a field so the delegate whose function pointer sits in the request stays
            /// reachable while native code can still call it.
            /// </summary>
            private readonly ImgCore.ICPStatusCallback                   m_callback;
            
            // Read this property after the async task is done
            public ImgCore.IC_RgbToLabMessages RgbToLabMessages { get; private set; }

            [NotNull]
            public Task<ImgCore.IC_RGBY32F?> Task => m_taskCompletionSource.Task;
            [NotNull]
            private readonly TaskCompletionSource<ImgCore.IC_RGBY32F?> m_taskCompletionSource = new TaskCompletionSource<ImgCore.IC_RGBY32F?>();
            
            /// <summary>
            /// Everything is marshalled up front, so AddToPackage only passes existing pointers and
            /// can run without further allocation.
            /// </summary>
            public ReadoutJob(PointF                          argAbsCanvasReadoutPoint, ImgCore.IC_SampleType argSampleType,
                              int                             argSampleSize,            int                   argPinId,
                              bool                            argFailIfNotCached,       ReferenceCountedIDisposable<ImageCoreTargetID> argTargetId,
                              ref ImgCore.IC_ProcessSettings argSettings,              ImgCore.IC_RgbToLabOptions? argLabOptions = default)
            {
                m_callback     = OnStatusCallback;
                m_targetId     = argTargetId?.GetObjectReferenceIPromiseToDispose();
                var jobStruct  = new ImgCore.IC_JobReadout
                {
                    jobSettings       = JobSettingsFromProcessSettings(ref argSettings),
                    x                 = argAbsCanvasReadoutPoint.X,
                    y                 = argAbsCanvasReadoutPoint.Y,
                    failIfNotCached   = argFailIfNotCached,
                    sampleSize        = argSampleSize,
                    sampleType        = argSampleType,
                    pinId             = argPinId,
                    statusCallback    = m_callback,
                    targetId          = m_targetId?.Object?.m_id ?? 0
                };
                m_jobStruct    = new StructMarshaller<ImgCore.IC_JobReadout>(jobStruct);
                if (argLabOptions!=null)
                    m_rgbToLabOptions = new StructMarshaller<ImgCore.IC_RgbToLabOptions>(argLabOptions.Value);
                // Preallocates the fixed-size message array before marshalling, so the unmanaged
                // copy has room for the entries MarshalResult later reads back.
                RgbToLabMessages = new ImgCore.IC_RgbToLabMessages {msgList = new ImgCore.IC_RgbToLabMessage[20]};
                m_rgbToLabMessages = new StructMarshaller<ImgCore.IC_RgbToLabMessages>(RgbToLabMessages);
                m_result       = new StructMarshaller<ImgCore.IC_RGBY32F>(new ImgCore.IC_RGBY32F());
            }
            /// <summary>
            /// Called from native code during ICP_EndPackage. Error and abort messages resolve the
            /// task with null, done messages read the buffers, and any other message type is
            /// ignored.
            /// </summary>
            private void OnStatusCallback(ImgCore.IC_CallbackType argMessagetype, int argValue, ref ImgCore.IC_CallbackReturnValue argReturnvalue, IntPtr argArgcontext)
            {
                switch (argMessagetype)
                {
                    case ImgCore.IC_CallbackType.cbtError:
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.AMC, $"Error: {nameof(ReadoutJob)} {ImgCore.ImgCoreDll.ICS_ResultToString((ImgCore.IC_Result)argValue)}");
                        m_taskCompletionSource.TrySetResult(null);
                        return;
                    case ImgCore.IC_CallbackType.cbtDone:
                    case ImgCore.IC_CallbackType.cbtCompletedProcessingFile:
                        MarshalResult();
                        return;
                    case ImgCore.IC_CallbackType.cbtAborted:
                    case ImgCore.IC_CallbackType.cbtAborting:
                        m_taskCompletionSource.TrySetResult(null);
                        return;
                }
            }

            /// <summary>
            /// The guard keeps a result that is already set, such as the null from an error, from
            /// being overwritten by buffer contents on a later done message or at disposal.
            /// Messages are read before the task is resolved so that continuations see them.
            /// </summary>
            private void MarshalResult()
            {
                if (Task.IsCanceled || Task.IsCompleted)
                    return;
                RgbToLabMessages = Marshal.PtrToStructure<ImgCore.IC_RgbToLabMessages>(m_rgbToLabMessages.Pointer);
                m_taskCompletionSource.TrySetResult(Marshal.PtrToStructure<ImgCore.IC_RGBY32F>(m_result.Pointer));
            }

            public void AddToPackage(int argPackageId)
            {
                ImgCore.ImgCoreDll.ICP_AddReadoutJob(argPackageId, m_jobStruct.Pointer, m_rgbToLabOptions?.Pointer ?? IntPtr.Zero, m_rgbToLabMessages.Pointer, m_result.Pointer);
            }

            /// <summary>
            /// MarshalResult runs first, while the buffers still exist, so a task that no callback
            /// resolved still completes. KeepAlive holds the callback delegate reachable up to this
            /// point.
            /// </summary>
            protected override void ReleaseUnmanagedResources()
            {
                MarshalResult();
                GC.KeepAlive(m_callback);
                m_result.Dispose();
                m_rgbToLabMessages.Dispose();
                GC.KeepAlive(RgbToLabMessages);
                m_rgbToLabOptions?.Dispose();
                m_jobStruct.Dispose();
                m_targetId?.Dispose();
                base.ReleaseUnmanagedResources();
            }
        }

        /// <summary>
        /// Requests a histogram of the given type. On error or abort its task yields a default
        /// IC_HistogramInfo instead of null.
        /// </summary>
        public class HistogramJob : Disposable
        {
            /// <summary>
            /// Computed once in the static constructor and used for every result allocation.
            /// </summary>
            private static readonly int   s_icHistogramInfoStructSize;
            private ImgCore.IC_HistogramInfo                         m_result;
            /// <summary>
            /// Raw unmanaged result buffer. It is zero after CleanUpResultPtr, which is the state
            /// MarshalResult checks for.
            /// </summary>
            private IntPtr                                           m_resultPtr;
            [NotNull]
            private readonly StructMarshaller<ImgCore.IC_JobHistogram>         m_jobStruct;
            private readonly ImgCore.ICPStatusCallback                         m_callback;

            public Task<ImgCore.IC_HistogramInfo> Task => m_taskCompletionSource.Task;

            static HistogramJob()
            {
                s_icHistogramInfoStructSize = Marshal.SizeOf<ImgCore.IC_HistogramInfo>();
            }
            
            public HistogramJob(ImgCore.IC_HistogramType argHistogramType, ref ImgCore.IC_ProcessSettings argSettings)
            {
                m_callback = OnStatusCallback;
                var jobStruct = new ImgCore.IC_JobHistogram
                {
                    histogramType = argHistogramType,
                    jobSettings   = JobSettingsFromProcessSettings(ref argSettings),
                    statusCallback     = m_callback
                };
                m_jobStruct   = new StructMarshaller<ImgCore.IC_JobHistogram>(jobStruct);
                // Allocated and zeroed here, so reading it before the native side writes yields an
                // all-zero structure rather than leftover memory.
                m_resultPtr            = Marshal.AllocHGlobal(s_icHistogramInfoStructSize);
                BitmapHelper.ZeroMemory(m_resultPtr, s_icHistogramInfoStructSize);
            }

            private void OnStatusCallback(ImgCore.IC_CallbackType argMessagetype, int argValue, ref ImgCore.IC_CallbackReturnValue argReturnvalue, IntPtr argArgcontext)
            {
                switch (argMessagetype)
                {
                    case ImgCore.IC_CallbackType.cbtError:
                        Log.LogLineApplication($"Error: {nameof(HistogramJob)} {ImgCore.ImgCoreDll.ICS_ResultToString((ImgCore.IC_Result)argValue)}");
                        m_taskCompletionSource.TrySetResult(new ImgCore.IC_HistogramInfo()); // Return an empty structure
                        return;
                    case ImgCore.IC_CallbackType.cbtDone:
                    case ImgCore.IC_CallbackType.cbtCompletedProcessingFile:
                        MarshalResult();
                        return;
                    case ImgCore.IC_CallbackType.cbtAborted:
                    case ImgCore.IC_CallbackType.cbtAborting:
                        m_taskCompletionSource.TrySetResult(new ImgCore.IC_HistogramInfo()); // Return an empty structure
                        return;
                }
            }

            public void AddToPackage(int argPackageId)
            {
                ImgCore.ImgCoreDll.ICP_AddHistogramJob(argPackageId, m_jobStruct.Pointer, m_resultPtr);
            }
            
            /// <summary>
            /// Returns without reading when the buffer is already freed or the task already has a
            /// value, so an earlier error or abort result is kept.
            /// </summary>
            private void MarshalResult()
            {
                if (m_resultPtr == IntPtr.Zero || (m_taskCompletionSource.Task?.IsCompleted ?? false))
                    return;
                m_result = Marshal.PtrToStructure<ImgCore.IC_HistogramInfo>(m_resultPtr);
                m_taskCompletionSource.TrySetResult(m_result);
            }

            private void CleanUpResultPtr()
            {
                Marshal.FreeHGlobal(m_resultPtr);
                m_resultPtr = IntPtr.Zero;
            }
            [NotNull]
            private readonly TaskCompletionSource<ImgCore.IC_HistogramInfo> m_taskCompletionSource = new TaskCompletionSource<ImgCore.IC_HistogramInfo>();

            /// <summary>
            /// Reads the result before the buffer is freed, so the task completes even if no done
            /// callback arrived.
            /// </summary>
            protected override void ReleaseUnmanagedResources()
            {
                MarshalResult();
                GC.KeepAlive(m_callback);
                CleanUpResultPtr();
                m_jobStruct.Dispose();
            }
        }

        /// <summary>
        /// Managed snapshot of the per-job part of the process settings. It is taken when a
        /// BitmapJob is built and turned into IC_JobSettings only when the job is added to a
        /// package.
        /// </summary>
        public class PackageJobSettings
        {
            public CropRectangle Crop;

            public float                          CropScale;
            public float                          CropScaleView;
            public float                          ScreenDpi;

            public bool                           ThresholdTestUpper;
            public bool                           ThresholdTestLower;
            public bool                           ShowFocusMask;
            public bool                           ColorCorrectionInPreviewMode;
            /// <summary>
            /// Position of the shown local-adjust mask within the localAdjust array, or -1 when no
            /// mask handle is set. Storing the position lets a different local-adjust array be
            /// resolved later.
            /// </summary>
            public int                            IndexOfLocalAdjustShowHdl ;

            public ImgCore.Utf8Marshaled_IC_MAX_PATH ColorProfileOut;
            public ImgCore.Utf8Marshaled_IC_MAX_PATH ColorProfileScreen;

            public PackageJobSettings(ref ImgCore.IC_ProcessSettings argIcProcessSettings)
            {
                Crop                         = new CropRectangle(argIcProcessSettings.cropCenterX, argIcProcessSettings.cropCenterY, argIcProcessSettings.cropWidth, argIcProcessSettings.cropHeight);
                CropScale                    = argIcProcessSettings.cropScale;
                CropScaleView                = argIcProcessSettings.cropScaleView;
                ScreenDpi                    = argIcProcessSettings.screenDPI;
                ThresholdTestUpper           = argIcProcessSettings.thresholdTestUpper;
                ThresholdTestLower           = argIcProcessSettings.thresholdTestLower;
                ShowFocusMask                = argIcProcessSettings.showFocusMask;
                ColorCorrectionInPreviewMode = argIcProcessSettings.colorCorrectionInPreviewMode;
                // profile2 is always the output profile. The screen profile is profile3 only when
                // more than two profiles are listed: with count 3 it is profile3, and with count 2
                // both fields hold profile2.
                ColorProfileOut              = argIcProcessSettings.colorProfileList.profile2;
                ColorProfileScreen           = argIcProcessSettings.colorProfileList.count > 2 ?
                                               argIcProcessSettings.colorProfileList.profile3 :
                                               argIcProcessSettings.colorProfileList.profile2;
                if (argIcProcessSettings.localAdjustShowHdl == IntPtr.Zero)
                {
                    IndexOfLocalAdjustShowHdl = -1;
                }
                else
                {
                    var icLocalAdjusts        = argIcProcessSettings.localAdjust;
                    // Example: mask handles [h1, h2, h3] with localAdjustShowHdl equal to h2 give
                    // index 1.
                    IndexOfLocalAdjustShowHdl = icLocalAdjusts.Take(icLocalAdjusts.Length).Select(l => l.maskHdl).ToArray().IndexOf(argIcProcessSettings.localAdjustShowHdl);
                }
            }

            /// <summary>
            /// Resolves the stored index against the local-adjust array passed in. With index 1 and
            /// an array whose mask handles are [k1, k2, k3], localAdjustShowHdl becomes k2. A null
            /// array gives IntPtr.Zero, and index -1 falls outside the array, so ElementAtOrDefault
            /// returns the default element.
            /// </summary>
            public ImgCore.IC_JobSettings ToIcJobSettings(ImgCore.IC_LocalAdjustCfg[]? argPackageIcLocalAdjusts)
            {
                return new ImgCore.IC_JobSettings
                {
                    localAdjustShowHdl           = argPackageIcLocalAdjusts?.ElementAtOrDefault(IndexOfLocalAdjustShowHdl).maskHdl ?? IntPtr.Zero,
                    cropIsRelative               = false, // We are never rendering a thumbnail for a package, only a regular view image, so this is always false
                    cropCenterX                  = Crop.CenterX,
                    cropCenterY                  = Crop.CenterY,
                    cropWidth                    = Crop.Width,
                    cropHeight                   = Crop.Height,
                    cropScale                    = CropScale,
                    cropScaleView                = CropScaleView,
                    thresholdTestUpper           = ThresholdTestUpper,
                    thresholdTestLower           = ThresholdTestLower,
                    showFocusMask                = ShowFocusMask,
                    colorCorrectionInPreviewMode = ColorCorrectionInPreviewMode,
                    colorProfileScreen           = ColorProfileScreen,
                    colorProfileOut              = ColorProfileOut,
                    screenDPI                    = ScreenDpi
                };
            }
        }
        /// <summary>
        /// Renders into a caller-supplied ImageCoreBitmap. Its task yields that bitmap on done and
        /// null on error or abort, and every status message is then forwarded to an optional caller
        /// callback.
        /// </summary>
        public class BitmapJob : Disposable
        {
            private readonly ProcessQuality                          m_quality;
            [NotNull] public readonly ImageCoreBitmap                Result;
            [CanBeNull]
            private readonly ReferenceCountedIDisposable<ImageCoreTargetID>.ReferenceCountedReference? m_targetId;
            [CanBeNull]
            private StructMarshaller<ImgCore.IC_JobBitmap>                 m_jobStruct;
            [CanBeNull]
            private readonly ImgCore.ICPStatusCallback                         m_customCallback;
            [NotNull]
            private readonly ImgCore.ICPStatusCallback                         m_privateCallback;
            /// <summary>
            /// Set only by the first constructor; the constructor that takes PackageJobSettings
            /// leaves it null.
            /// </summary>
            public Guid? SettingsUuidOfImageThatGeneratedTheSettings { get; }

            [NotNull]
            public Task<ImageCoreBitmap?> Task => m_taskCompletionSource.Task;
            [NotNull] 
            private readonly TaskCompletionSource<ImageCoreBitmap?> m_taskCompletionSource = new TaskCompletionSource<ImageCoreBitmap?>();
            [NotNull] 
            private readonly ImageCorePackage.PackageJobSettings     m_jobSettings;

            /// <summary>
            /// Snapshots the process settings now, so later changes to argSettings do not affect
            /// this job.
            /// </summary>
            public BitmapJob(ProcessQuality argQuality, ReferenceCountedIDisposable<ImageCoreTargetID>? argTargetId, 
                [NotNull] ImageCoreBitmap argResult, ImgCore.ICPStatusCallback? argCallback, 
                ref ImgCore.IC_ProcessSettings argSettings, Guid? argSettingsUuidOfImageThatGeneratedTheSettings)
            {
                SettingsUuidOfImageThatGeneratedTheSettings = argSettingsUuidOfImageThatGeneratedTheSettings;
                m_quality  = argQuality;
                Result     = argResult;
                m_targetId = argTargetId?.GetObjectReferenceIPromiseToDispose();
                m_privateCallback = OnStatusCallback;
                m_customCallback  = argCallback;
                m_jobSettings     = new PackageJobSettings(ref argSettings);
            }

            /// <summary>
            /// A job for a part of the image the job settings describe (their own crop and scale).
            /// </summary>
            public BitmapJob(ProcessQuality argQuality, ReferenceCountedIDisposable<ImageCoreTargetID>? argTargetId,
                [NotNull] ImageCoreBitmap argResult, ImgCore.ICPStatusCallback? argCallback,
                [NotNull] ImageCorePackage.PackageJobSettings argJobSettings)
            {
                m_quality  = argQuality;
                Result     = argResult;
                m_targetId = argTargetId?.GetObjectReferenceIPromiseToDispose();
                m_privateCallback = OnStatusCallback;
                m_customCallback  = argCallback;
                m_jobSettings     = argJobSettings;
            }

            /// <summary>
            /// True when the job ended with a bitmap that has pixels.
            /// </summary>
            public bool ResultIsValidBitmap => Task.IsCompleted && Task.Result != null && Result.Width > 0 && Result.Height > 0;

            /// <summary>
            /// The task is resolved first; then every message, including the ones not handled here,
            /// goes to the custom callback with the same ref return value, so that callback can set
            /// it.
            /// </summary>
            private void OnStatusCallback(ImgCore.IC_CallbackType argMessagetype, int argValue, ref ImgCore.IC_CallbackReturnValue argReturnvalue, IntPtr argContext)
            {
                switch (argMessagetype)
                {
                    case ImgCore.IC_CallbackType.cbtError:
                        var result = (ImgCore.IC_Result)argValue;
                        // Aborted results are not logged, but the task still resolves with null as
                        // for other errors.
                        if (result != ImgCore.IC_Result.resAborted)
                            Log.LogLineApplication($"Error: {nameof(BitmapJob)} {ImgCore.ImgCoreDll.ICS_ResultToString(result)}");
                        m_taskCompletionSource.TrySetResult(null);
                        break;
                    case ImgCore.IC_CallbackType.cbtCompletedProcessingFile:
                    case ImgCore.IC_CallbackType.cbtDone:
                        m_taskCompletionSource.TrySetResult(Result);
                        break;
                    case ImgCore.IC_CallbackType.cbtAborted:
                    case ImgCore.IC_CallbackType.cbtAborting:
                        m_taskCompletionSource.TrySetResult(null);
                        break;
                }
                m_customCallback?.Invoke(argMessagetype, argValue, ref argReturnvalue, argContext);
            }

            /// <summary>
            /// The request is built here rather than in a constructor because the local-adjust
            /// array is known only when the package runs.
            /// </summary>
            public void AddToPackage(int argPackageId, ImgCore.IC_LocalAdjustCfg[]? argLocalAdjustCfgs)
            {
                var jobStruct = new ImgCore.IC_JobBitmap
                {
                    hintMask   = 0,
                    jobSettings = m_jobSettings.ToIcJobSettings(argLocalAdjustCfgs),
                    quality     = (ImgCore.IC_ProcessQuality)m_quality,
                    targetId    = m_targetId?.Object?.m_id ?? 0,
                    statusCallback            = m_privateCallback
                };

                m_jobStruct = new StructMarshaller<ImgCore.IC_JobBitmap>(jobStruct);
                
                // DangerousAddRef raises the SafeHandle's reference count so the bitmap handle
                // cannot be closed while native code writes to it. ReleaseUnmanagedResources
                // releases that count, and a null Handle makes IntPtr.Zero the target.
                bool success = true;
                Result.Handle?.DangerousAddRef(ref success);
                ImgCore.ImgCoreDll.ICP_AddBitmapJob(argPackageId, m_jobStruct.Pointer, Result.Handle?.DangerousGetHandle() ?? IntPtr.Zero);
            }

            /// <summary>
            /// If no callback resolved the task, it now completes with Result, so
            /// ResultIsValidBitmap's size checks decide whether pixels exist.
            /// </summary>
            protected override void ReleaseUnmanagedResources()
            {
                m_taskCompletionSource.TrySetResult(Result);
                Result.Handle?.DangerousRelease();
                GC.KeepAlive(Result);
                GC.KeepAlive(m_customCallback);
                GC.KeepAlive(m_privateCallback);
                GC.KeepAlive(m_jobSettings);
                m_jobStruct?.Dispose();
                m_targetId?.Dispose();
                base.ReleaseUnmanagedResources();
            }
        }
        
        /// <summary>
        /// Returns the ICP_EndPackage result. The stopwatch, when given, times only that native
        /// call.
        /// </summary>
        public ImgCore.IC_Result Run([NotNull] ALLATO.ImageCoreWrapper.ImageCore.IImageCoreImage argImage, ref ImgCore.IC_ProcessSettings argSettings, Guid? argUuidOfImageThatIsBeingProcessed = default, Stopwatch? argEndPackageStopWatch = default)
        {
            // With no jobs queued, nothing native is touched and resOK is returned.
            if (!m_bitmapJobs.Any() && !m_histogramJobs.Any() && !m_readoutJobs.Any())
                return ImgCore.IC_Result.resOK;
    
            int id = ImgCore.ImgCoreDll.ICP_BeginPackage();
    
            // Bitmap jobs receive the settings' current local-adjust array, which is needed to
            // resolve their stored mask index.
            foreach (ImageCorePackage.BitmapJob job in m_bitmapJobs)
                job.AddToPackage(id, argSettings.localAdjust);
            
            m_histogramJobs.ForEach(j => j?.AddToPackage(id));
            m_readoutJobs.ForEach(j => j?.AddToPackage(id));
    
            ImgCore.IC_Result result;
            // Due time of thirty seconds with period -1, so the timer fires at most once.
            // Disposing it at the end of the using block cancels it when ICP_EndPackage returns in
            // time, and its state is this thread's id.
            using (new Timer(OnEndPackageIsHanging, GetCurrentThreadId(), s_endPackageIsHangingIfItTakesLongerThanXms, -1))
            {
                argEndPackageStopWatch?.Start();
                // Blocks while the package runs; the jobs' status callbacks fire during this call.
                result = ImgCore.ImgCoreDll.ICP_EndPackage(id, argImage.Handle, ref argSettings);
                argEndPackageStopWatch?.Stop();
            }
            GC.KeepAlive(argSettings);
            // Keeps the image and its handle reachable until the native call that used them has
            // returned.
            GC.KeepAlive(argImage);
            GC.KeepAlive(argImage.Handle);
            // Jobs are disposed only after ICP_EndPackage, because their buffers and callbacks
            // must outlive the native call. Disposal also resolves any task still pending.
            m_bitmapJobs   .ForEach(x => x?.Dispose());
            m_histogramJobs.ForEach(x => x?.Dispose());
            m_readoutJobs  .ForEach(x => x?.Dispose());
            return result;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It logs a warning and then raises EndPackageIsHanging with
        /// the thread id captured by Run.
        /// </summary>
        private static void OnEndPackageIsHanging([NotNull] object argState)
        {
            var threadId = (int)argState;
            Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.AMC, $"Warning: ICP_EndPackage has hung for {s_endPackageIsHangingIfItTakesLongerThanXms}Ms on thread:{threadId}");
            EndPackageIsHanging?.Invoke(null, new EndPackageIsHangingEventArgs(threadId));
        }

        /// <summary>
        /// Used by readout and histogram jobs at construction. Unlike PackageJobSettings, it copies
        /// cropIsRelative and the mask handle directly rather than resolving a stored index.
        /// </summary>
        private static ImgCore.IC_JobSettings JobSettingsFromProcessSettings(ref ImgCore.IC_ProcessSettings argSettings)
        {
            var colorProfileOut = argSettings.colorProfileList.profile2;
            var colorProfileScr = argSettings.colorProfileList.count > 2 ? argSettings.colorProfileList.profile3 : argSettings.colorProfileList.profile2;

            return new ImgCore.IC_JobSettings
            {
                cropCenterX                  = argSettings.cropCenterX,
                cropCenterY                  = argSettings.cropCenterY,
                cropHeight                   = argSettings.cropHeight,
                cropIsRelative               = argSettings.cropIsRelative,
                cropScale                    = argSettings.cropScale,
                cropScaleView                = argSettings.cropScaleView,
                cropWidth                    = argSettings.cropWidth,
                screenDPI                    = argSettings.screenDPI,
                colorCorrectionInPreviewMode = argSettings.colorCorrectionInPreviewMode,
                colorProfileOut              = colorProfileOut,
                colorProfileScreen           = colorProfileScr,
                showFocusMask                = argSettings.showFocusMask,
                thresholdTestLower           = argSettings.thresholdTestLower,
                thresholdTestUpper           = argSettings.thresholdTestUpper,
                localAdjustShowHdl           = argSettings.localAdjustShowHdl
            };
        }
    }
}
