/*
 * Wraps one local-adjustment mask, identified by a GUID, around a native mask handle that
 * GetHandle loads lazily from the parent image's side-car file and regenerates empty when no entry
 * matches. Brush strokes, gradients and path begin/end markers are only queued under
 * m_bufferedDrawOperationsLock; PerformBufferedDrawingOperations later swaps the queue out and
 * replays it onto the handle in order. A one-shot airbrush timer re-queues the last brush point
 * while input pauses. Pan, feather, invert, fill and clear edit or replace the handle, carry cover
 * parameters across where needed and mark it dirty. The class also packs itself for serialization
 * and links handles into a native chain tagged with their GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Timers;
using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;
using ALLATO.Framework.NativeInterop;
using GARTARO.ResharperAnnotations;

    // ReSharper disable once CheckNamespace
namespace ALLATO.Core {
    /// <summary>
    /// ISerializable is implemented by hand, so only the GUID and the packed mask bytes are
    /// written; locks, draw buffer and airbrush timer are rebuilt by the serialization constructor.
    /// </summary>
    [Serializable]
    public class LocalAdjustmentsMask : ISerializable {
        /// <summary>
        /// Shared by every mask instance; each handle access reports the owning image to it through
        /// JustUsedAHandleFromThisImage.
        /// </summary>
        [NotNull] private static readonly LocalAdjustmentsMemoryUsageControl s_memoryControl =
            new LocalAdjustmentsMemoryUsageControl();

        /// <summary>
        /// Key under which GetObjectData stores the packed mask bytes and which the serialization
        /// constructor searches for before reading.
        /// </summary>
        private const string c_serializedMaskDataName = "SerializedMaskData";

        /// <summary>
        /// Held for the whole replay in PerformBufferedDrawingOperations so two replays cannot draw
        /// onto the same handle at once; it is always taken before m_bufferedDrawOperationsLock
        /// there.
        /// </summary>
        [NonSerialized] [NotNull] private readonly object m_applyingDrawOperationsLock = new object();
        /// <summary>
        /// Guards m_bufferedDrawOperations, m_prevBrushPoint and m_pathDrawingInProgress between
        /// the input side and the replay side.
        /// </summary>
        [NonSerialized] [NotNull] private readonly object m_bufferedDrawOperationsLock = new object();

        /// <summary>
        /// Pending draw actions in call order; PerformBufferedDrawingOperations replaces the list
        /// with a new one instead of clearing it, so the swapped-out list can be replayed without
        /// the lock.
        /// </summary>
        [NonSerialized] [NotNull]
        private List<IRetainedMaskDrawingAction> m_bufferedDrawOperations =
            new List<IRetainedMaskDrawingAction>();
        /// <summary>
        /// Created on first use of Value; UnsafeAddPointsToDrawPath and EndPathDrawing check
        /// IsValueCreated before stopping it so a mask that never airbrushes never allocates a
        /// timer.
        /// </summary>
        [NotNull] private Lazy<System.Timers.Timer> m_airBrushTimer;

        /// <summary>
        /// Point.Empty doubles as the "not set" marker, so the first drawn point or gradient end is
        /// cached here; a first point at exactly (0,0) leaves it unset until a later input.
        /// </summary>
        private PointF m_cachedArbitraryPoint = Point.Empty;
        private ICoreVariant m_parentVariant;

        #region Attributes

        private bool m_pathDrawingInProgress;
        [NonSerialized] private LocalAdjustmentsMaskHandle m_handle;

        /// <summary>
        /// Snapshot taken by PanStarted; every Pan call offsets from this copy rather than from the
        /// current handle.
        /// </summary>
        private LocalAdjustmentsMask m_maskBeforePan;

        /// <summary>
        /// Last brush and point queued, plus whether airbrush was on; used to repeat the point on
        /// timer ticks and to shift timestamps of the next batch. Null outside a path.
        /// </summary>
        private AirBrushPrevious? m_prevBrushPoint;

        /// <summary>
        /// Feather snapshot made by CreateFeatherMaskUndo; previews are always computed from it so
        /// radii do not compound.
        /// </summary>
        internal LocalAdjustmentsMaskHandle m_maskHandleBeforeFeather;
        /// <summary>
        /// Latest preview result from FeatherPreview; ApplyFeatherMask commits it instead of
        /// feathering again.
        /// </summary>
        internal LocalAdjustmentsMaskHandle m_maskHandleAfterFeather;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves m_handle null; callers set it through SetHandle or let GetHandle load it from the
        /// side-car file.
        /// </summary>
        public LocalAdjustmentsMask(Guid argGuid) {
            GUID = argGuid;

            InitAirbrushTimer();
        }

        /// <summary>
        /// Used by Clone so the copy keeps the same GUID and the in-progress flag of its source.
        /// </summary>
        private LocalAdjustmentsMask(Guid argGuid, bool argPathDrawingInProgress) : this(argGuid) {
            m_pathDrawingInProgress = argPathDrawingInProgress;
        }

        #endregion

        #region Properties

        public bool IsDrawingInProgress => m_pathDrawingInProgress;
        public Guid GUID { get; private set; }

        /// <summary>
        /// False when no handle is cached, for example after FreeCachedHandle.
        /// </summary>
        public bool IsDirty => m_handle?.IsDirty ?? false;

        /// <summary>
        /// Setting the variant reports its image to the shared memory control only when a valid
        /// handle is already cached; with no handle the null-conditional yields null, which is not
        /// equal to false.
        /// </summary>
        public ICoreVariant ParentVariant {
            get => m_parentVariant;
            set {
                m_parentVariant = value;
                if (m_handle?.IsInvalid == false) {
                    s_memoryControl.JustUsedAHandleFromThisImage(m_parentVariant?.CoreImage);
                }
            }
        }

        #endregion

        #region Events
        
        #region EventHandlers

        /// <summary>
        /// Carries the absolute pointer position and image of a pan step; raised through
        /// PanningInProgressEvent during Pan.
        /// </summary>
        public class PanningDoneEventArgs : EventArgs {
            #region Constructors

            [UsedImplicitly]
            public PanningDoneEventArgs(float argRawPosX, float argRawPosY, ICoreImage argImg) {
                RawPosX = argRawPosX;
                RawPosY = argRawPosY;
                Img = argImg;
            }

            #endregion

            #region Fields

            [UsedImplicitly]
            public readonly ICoreImage Img;
            
            [UsedImplicitly]
            public readonly float RawPosX;
            
            [UsedImplicitly]
            public readonly float RawPosY;

            #endregion
        }
        public EventHandler PanningDoneEvent;

        public EventHandler<PanningDoneEventArgs> PanningInProgressEvent;

        public EventHandler PanStartedEvent;
        
        #endregion

        #region Delegates

        public event Action DrawingStartedEvent;
        public event Action DrawingDoneEvent;

        public event Action MaskContentChangedEvent;

        #endregion

        #endregion

        #region CreateMask

        /// <summary>
        /// The new mask gets a fresh GUID and an empty handle sized to argImg.ImageDimensions;
        /// SetHandle marks it dirty, so it counts as unsaved from the start.
        /// </summary>
        [NotNull]
        public static LocalAdjustmentsMask CreateMaskCompatibleWithImage([NotNull] ICoreImage argImg) {
            LocalAdjustmentsMask createdMask = new LocalAdjustmentsMask(CreateGuid());
            createdMask.SetNewEmptyMask(argImg);
            return createdMask;
        }

        /// <summary>
        /// The mask owns a clone, so later edits through it leave argHandle unchanged.
        /// </summary>
        [NotNull]
        public static LocalAdjustmentsMask CloneHandleAndCreateMaskFromThat([NotNull] LocalAdjustmentsMaskHandle argHandle) {
            LocalAdjustmentsMask createdMask = new LocalAdjustmentsMask(CreateGuid());
            createdMask.SetHandle(argHandle.Clone(), false);
            return createdMask;
        }

        /// <summary>
        /// Interval 100 with AutoReset false makes each start fire once; AirBrushTimer_Elapsed
        /// re-queues a point through UnsafeAddPointsToDrawPath, which starts the timer again, so
        /// ticks repeat every 100 ms until input arrives or the path ends.
        /// </summary>
        private void InitAirbrushTimer() {
            // Create it in a lazy way to save a lot of memory.
            m_airBrushTimer = new Lazy<System.Timers.Timer>(() => {
                System.Timers.Timer timer = new System.Timers.Timer {
                    Interval = 100,
                    AutoReset = false
                };
                timer.Elapsed += AirBrushTimer_Elapsed;
                return timer;
            });
        }

        /// <summary>
        /// Also marks the handle dirty and raises MaskContentChangedEvent through SetHandle, so a
        /// regenerated mask is treated as changed content.
        /// </summary>
        [NotNull]
        private LocalAdjustmentsMaskHandle SetNewEmptyMask([NotNull] ICoreImage argImg) {
            LocalAdjustmentsMaskHandle newMaskHandle = LocalAdjustmentsMaskHandle.Create(argImg.ImageDimensions);
            SetHandle(newMaskHandle, false);
            return newMaskHandle;
        }

        /// <summary>
        /// With argSetByLazyLoad true the handle is taken as it is: its dirty flag is untouched and
        /// no content event is raised; callers that pass true and still change content mark dirty
        /// themselves or call SetCoverParameters.
        /// </summary>
        public void SetHandle([NotNull] LocalAdjustmentsMaskHandle argHandle, bool argSetByLazyLoad) {
            m_handle = argHandle;
            if (!argSetByLazyLoad) {
                argHandle.IsDirty = true;
                MaskContentChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// Drops only the reference; the next GetHandle reads the handle back from the side-car
        /// file by GUID.
        /// </summary>
        public void FreeCachedHandle() {
            m_handle = null;
        }

        public void JustWrittenToDiskSoNotDirtyAnyMore() {
            // Read into a local so a concurrent FreeCachedHandle between the null check and the
            // assignment cannot cause a null dereference.
            LocalAdjustmentsMaskHandle handle = m_handle;
            if (handle != null) {
                handle.IsDirty = false;
            }
        }

        /// <summary>
        /// Order of checks: report usage, return the cached handle, else load by GUID from the
        /// image's side-car file, else back up the file and create an empty mask. Returns null only
        /// when no parent variant or no core image is present.
        /// </summary>
        [CanBeNull]
        public LocalAdjustmentsMaskHandle GetHandle() {
            ICoreImage parentVariantCoreImage = ParentVariant?.CoreImage;
            s_memoryControl.JustUsedAHandleFromThisImage(parentVariantCoreImage);

            LocalAdjustmentsMaskHandle tmp = m_handle;
            if (tmp != null) {
                return tmp;
            }
            if (ParentVariant == null) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LA,
                    $"Mask have not any ParentVariant assigned! UUID: {GUID} Stack: {Environment.StackTrace}");
                return null;
            }
            if (parentVariantCoreImage == null) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LA,
                    $"Mask is missing and so is the image? UUID: {GUID} Stack: {Environment.StackTrace}");
                return null;
            }
            // Loads every mask stored in the file; only the entry keyed by this GUID is kept, the
            // rest are left for their own masks to load.
            Dictionary<Guid, LocalAdjustmentsMaskHandle> maskByGuid =
                SideCarsPersistency.Load(parentVariantCoreImage.LocalAdjustmentsPath, false);

            if (maskByGuid.TryGetValue(GUID, out tmp)) {
                return m_handle = tmp;
            }
            // Reaching here means the file has no entry for this GUID; the log lists the requested
            // GUID and all GUIDs found so the mismatch can be traced.
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.LA,
                $"Mask corrupted, regenerating. Path: {parentVariantCoreImage.LocalAdjustmentsPath} Image: {parentVariantCoreImage.FileName}" +
                Environment.NewLine + Environment.NewLine +
                $"Requested UUID: {Environment.NewLine}{GUID}{Environment.NewLine}" +
                $"UUIDs in file: {Environment.NewLine}{string.Join(", ", maskByGuid.Keys)}{Environment.NewLine}{Environment.NewLine}" +
                $"Stack: {Environment.StackTrace}");

            // try to create a backup of the broken .comask
            string path = parentVariantCoreImage.LocalAdjustmentsPath;
            // An empty path has no file to copy, so no backup is attempted.
            if (!string.IsNullOrEmpty(path)) {
                TryBackup(path);
            }

            // The empty replacement is cached and marked dirty, so a later save overwrites the
            // entry that could not be found.
            return m_handle = tmp = SetNewEmptyMask(parentVariantCoreImage);
        }

        /// <summary>
        /// Copies the file next to itself with ".bck" appended; FindFreeFilename picks another name
        /// when that one exists. Any exception is logged and swallowed so the regeneration in
        /// GetHandle continues.
        /// </summary>
        private static void TryBackup(string argPath) {
            try {
                string backupPath = argPath + ".bck";
                backupPath = PathHelper.FindFreeFilename(backupPath);
                File.Copy(argPath, backupPath);
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LA, "Mask corrupted, copied comask file in :" + backupPath);
            } catch (Exception ex) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LA, $"Mask corrupted, copied comask FAILED: {ex}");
            }
        }

        private static Guid CreateGuid() {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Only Copy uses this, giving the copy its own identity for side-car lookups.
        /// </summary>
        private void CreateNewGuid() {
            GUID = CreateGuid();
        }

        #endregion

        #region Add Actions / Drawing

        public bool HasBufferedDrawingOperations() {
            // Takes the applying lock, so it can be called from inside
            // PerformBufferedDrawingOperations, which already holds it; Monitor locks are
            // re-entrant.
            lock (m_applyingDrawOperationsLock) {
                return m_bufferedDrawOperations.Count > 0;
            }
        }

        /// <summary>
        /// Consumes the queue: actions are detached under the buffer lock, drawn in order onto the
        /// handle, then heal-layer cover parameters are refreshed and the handle is marked dirty.
        /// Returns early without any change when the image handle or mask handle is missing or the
        /// queue is empty.
        /// </summary>
        public void PerformBufferedDrawingOperations([NotNull] ImageCoreImageHandle argImgHandle, ref IC_ProcessSettings argIcProcSetts) {
            if (argImgHandle == null) {
                return;
            }
            LocalAdjustmentsMaskHandle maskHandle = GetHandle();
            if (maskHandle == null) {
                return;
            }
            
            lock (m_applyingDrawOperationsLock) {
                List<IRetainedMaskDrawingAction> drawingOpsCopy;
                lock (m_bufferedDrawOperationsLock) {
                    if (!HasBufferedDrawingOperations()) {
                        return;
                    }

                    // Swapping in a new list lets input threads keep queueing points while the
                    // detached actions are drawn outside m_bufferedDrawOperationsLock.
                    drawingOpsCopy = m_bufferedDrawOperations;
                    m_bufferedDrawOperations = new List<IRetainedMaskDrawingAction>();
                }
                
                // Order matters: begin markers, path segments and end markers must reach the
                // native side in the order they were queued.
                foreach (IRetainedMaskDrawingAction drawOp in drawingOpsCopy) {
                    drawOp.Draw(maskHandle, ref argIcProcSetts);
                }
            }
            // Heal-type masks with a non-zero count need their layer cover parameters recomputed
            // after new strokes; other types are left as they are.
            IC_MaskCoverParameters oldCoverParameters = MaskCoverFunc.GetCoverParameters(maskHandle);
            if (oldCoverParameters.type.IsHealMask() && oldCoverParameters.count > 0) {
                MaskCoverFunc.UpdateHealLayerCoverParameters(argImgHandle, maskHandle, oldCoverParameters);
            }

            maskHandle.IsDirty = true;
        }

        /// <summary>
        /// Repeats the last brush point so airbrush keeps depositing while the pointer rests.
        /// Example: last point T=500 and Interval 100 queue a point at T=600, the next tick at
        /// T=700, until new input or EndPathDrawing clears m_prevBrushPoint.
        /// </summary>
        private void AirBrushTimer_Elapsed(Object argSender, ElapsedEventArgs argE) {
            // Stopping first matches AutoReset false; the timer is started again only through
            // UnsafeAddPointsToDrawPath below.
            m_airBrushTimer.Value?.Stop();

            lock (m_bufferedDrawOperationsLock) {
                if (m_prevBrushPoint == null) {
                    return;
                }

                AirBrushPrevious prevBrushPointCopy = m_prevBrushPoint.Value;

                if (prevBrushPointCopy.AirBrushEnabled == false) {
                    return;
                }

                // The struct copy is modified and written back, because changing
                // m_prevBrushPoint.Value directly would alter only a temporary copy.
                prevBrushPointCopy.Point.T += (int) Math.Round(m_airBrushTimer.Value.Interval);
                prevBrushPointCopy.Point.IsTimerStroke = true;
                m_prevBrushPoint = prevBrushPointCopy;
                // Passes argNewPath false so the repeat continues the current path; the call also
                // restarts the timer because airbrush is enabled.
                UnsafeAddPointsToDrawPath(new[] {prevBrushPointCopy.Brush}, new[] {prevBrushPointCopy.Point}, false,
                    true, null);
            }
            // Raised outside the lock so handlers cannot block other threads that queue points.
            MaskContentChangedEvent?.Invoke();
        }

        /// <summary>
        /// Thread-safe entry for input: takes the buffer lock around the queueing and raises the
        /// content event afterwards. An empty point array returns without queueing or raising
        /// anything.
        /// </summary>
        public void AddPointsToDrawPath(IC_Brush[] argBrushData, PointFWithTimeStamp[] argPoints, bool argNewPath,
            bool argAirBrushEnabled, Action<IC_Result> argErrorCallbackBeginDrawFailed) {

            if (argPoints.Length == 0) {
                return;
            }
            lock (m_bufferedDrawOperationsLock) {
                UnsafeAddPointsToDrawPath(argBrushData, argPoints, argNewPath, argAirBrushEnabled,
                    argErrorCallbackBeginDrawFailed);
            }
            MaskContentChangedEvent?.Invoke();
        }

        /// <summary>
        /// Caller must hold m_bufferedDrawOperationsLock. Any pending airbrush tick is stopped
        /// first so it cannot insert a repeat between this batch and the next.
        /// </summary>
        private void UnsafeAddPointsToDrawPath(IC_Brush[] argBrushData, PointFWithTimeStamp[] argPoints,
            bool argNewPath, bool argAirBrushEnabled, Action<IC_Result> argErrorCallbackBeginDrawFailed)
            {

            if (m_airBrushTimer.IsValueCreated) {
                m_airBrushTimer.Value?.Stop();
            }
            
            if (argPoints.Length == 0) {
                Log.LogLineAndDebugFail("No points when drawing mask");
                return;
            }

            RetainedDrawPath retainedDrawPath;
            // A new path opens a fresh segment; otherwise points join the last queued
            // RetainedDrawPath, a new non-initial segment is created when the last action is
            // something else or the list was just swapped out and is empty, and points after an
            // end marker are rejected.
            if (argNewPath) {
                retainedDrawPath = new RetainedDrawPath(true, argErrorCallbackBeginDrawFailed);
                m_bufferedDrawOperations.Add(retainedDrawPath);
            } else {
                IRetainedMaskDrawingAction lastAction = m_bufferedDrawOperations.LastOrDefault();
                if (lastAction is EndRetainedDrawPath) {
                    Log.LogLineAndDebugFail("Cannot draw on a path that has already been ended");
                    return;
                }
                retainedDrawPath = lastAction as RetainedDrawPath;
                if (retainedDrawPath == null) {
                    // Path was not paused.
                    // This will happen when you click the very first time to draw a new path
                    retainedDrawPath = new RetainedDrawPath(false, argErrorCallbackBeginDrawFailed);
                    m_bufferedDrawOperations.Add(retainedDrawPath);
                }
            }
            // Only the first point of the first batch is cached; later batches leave it alone.
            if (m_cachedArbitraryPoint == Point.Empty) {
                m_cachedArbitraryPoint = argPoints[0].P;
            }

            //Add delay between brush strokes. This make the slider of time easier to control since the need to make it slow down before switching new stroke is not needed.
            if (m_prevBrushPoint.HasValue) {
                int lastPointTimeStamp = m_prevBrushPoint.Value.Point.T;
                if (argPoints[0].T < lastPointTimeStamp) {
                    int delayTime = lastPointTimeStamp - argPoints[0].T;
                    for (int i = 0; i < argPoints.Length; i++) {
                        argPoints[i].T += delayTime;
                    }
                }
            }

            // The last brush of argBrushData goes with the last point; Enumerable.Last throws on
            // an empty brush array, so at least one brush is required.
            retainedDrawPath.AddPoints(argBrushData, argPoints);
            m_prevBrushPoint = new AirBrushPrevious(argBrushData.Last(), argPoints.Last(), argAirBrushEnabled);

            // The timer fires 100 ms after this batch unless another batch stops it first.
            if (argAirBrushEnabled) {
                m_airBrushTimer.Value?.Start();
            }
        }

        /// <summary>
        /// A gradient is queued as a single action between P1 and P2; P2 becomes the cached
        /// arbitrary point when none is set yet.
        /// </summary>
        public void DrawGradient(PointF argP1, PointF argP2, Action<IC_Result> argErrorCallbackBeginDrawFailed) {
            RetainedGradient linearGradient = new RetainedGradient(argP1, argP2, argErrorCallbackBeginDrawFailed);
            if (m_cachedArbitraryPoint == Point.Empty) {
                m_cachedArbitraryPoint = argP2;
            }
            lock (m_bufferedDrawOperationsLock) {
                m_bufferedDrawOperations.Add(linearGradient);
            }
            MaskContentChangedEvent?.Invoke();
        }

        /// <summary>
        /// Returns three floats from the native brush-shape query. On native failure it falls back
        /// to { 1, 1, -1 } and returns false; for any shape other than blurred circular the third
        /// value is forced to -1.
        /// </summary>
        public static bool GetCircularBrushShape(float argSize, float argHardness, float argOpacity, float argFlow,
            IC_BrushMode argBrushMode, 
            out float[] argShape) {
            IC_Brush ic_brush = new IC_Brush {
                size = argSize,
                hardness = argHardness,
                opacity = argOpacity,
                flow = argFlow,
            };
            if (!GetBrushShape(ref ic_brush, argBrushMode, out int brushShape, out argShape)) {
                argShape = new[] { 1f, 1f, -1f };
                return false;
            }
            if (brushShape != (int) IC_BrushShape.IC_BRUSH_BLURRED_CIRCULAR) {
                // Reset brush width for non blurred circular brush.
                argShape[2] = -1f;
            }
            return true;
        }

        /// <summary>
        /// The brush struct is marshalled to unmanaged memory by ToNative; the finally block
        /// destroys and frees it even when the native call throws, so no allocation leaks.
        /// </summary>
        private static bool GetBrushShape(ref IC_Brush argBrush,
            IC_BrushMode argMode, out int argShapeType, out float[] argShape) {
            IntPtr ic_brushPtr = argBrush.ToNative();
            argShape = new float[3];
            IC_Result result;
            try {
                // IntPtr.Zero is passed for the third native argument; the shape type and three
                // shape values come back through the out parameters.
                result = ImgCoreDll.IC_MaskGetBrushShapeTransitional(ic_brushPtr, argMode, IntPtr.Zero, out argShapeType, argShape);
            } finally {
                Marshal.DestroyStructure<IC_Brush>(ic_brushPtr);
                Marshal.FreeHGlobal(ic_brushPtr);
            }

            return result == IC_Result.ICS_OK;
        }

        #endregion

        #region Pan

        /// <summary>
        /// The snapshot is a Copy, so it has its own GUID and cloned handle; Clone logs a failure
        /// when draw actions are still queued.
        /// </summary>
        public void PanStarted(ICoreImage argImage) {
            PanStartedEvent?.Invoke(this, EventArgs.Empty);
            m_maskBeforePan = Copy();
        }

        /// <summary>
        /// Each call rebuilds the handle from the pan-start snapshot, so offsets are absolute from
        /// the start: (10,5) followed by (20,8) ends 20 by 8 away, not 30 by 13. The int casts
        /// truncate toward zero, so 3.7 moves 3 and -3.7 moves -3.
        /// </summary>
        public void Pan(PointF argOffset, PointF argAbsPoint, [NotNull] ICoreImage argImage) {
            LocalAdjustmentsMaskHandle maskBeforeHandle = m_maskBeforePan?.GetHandle();
            if (maskBeforeHandle == null) {
                Log.LogLineAndDebugFail($"Error: Pan failed because because {nameof(m_maskBeforePan)} was null");
                return;
            }

            // Taken from the snapshot because CloneMove output is not relied on to carry cover
            // parameters; they are re-applied below.
            IC_MaskCoverParameters coverParametersBefore = m_maskBeforePan.GetCoverParameters();

            LocalAdjustmentsMaskHandle newMaskHandle = maskBeforeHandle.CloneMove((int) argOffset.X, (int) argOffset.Y);
            if (newMaskHandle == null) {
                Log.LogLineAndDebugFail($"Error: Pan failed because because CloneMove with offset {argOffset} returned null");
                return;
            }
            
            // Passing true skips dirty marking and the event here; SetCoverParameters right after
            // marks the handle dirty and raises MaskContentChangedEvent.
            SetHandle(newMaskHandle, true);
            SetCoverParameters(coverParametersBefore);

            // Despite its name the args type is used for in-progress steps, carrying the absolute
            // pointer position rather than the offset.
            PanningInProgressEvent?.Invoke(this, new PanningDoneEventArgs(argAbsPoint.X, argAbsPoint.Y, argImage));
        }

        /// <summary>
        /// Releases the snapshot and its cloned handle reference; further Pan calls without
        /// PanStarted log a failure and do nothing.
        /// </summary>
        public void PanDone() {
            m_maskBeforePan = null;
            PanningDoneEvent?.Invoke(this, null);
        }

        #endregion

        #region Masking actions (non-draw)

        // Start Path Drawing
        public void StartPathDrawing(IC_BrushMode argBrushMode, Action<IC_Result> argErrorCallbackBeginDrawFailed, 
            bool argIsAirBrushEnabled) {
            // An unfinished path is closed first, which queues an end marker before the new begin
            // marker.
            if (m_pathDrawingInProgress) {
                Log.LogLineAndDebugFail("Warning: Trying to start path drawing when last path drawing has not been finished. This should never happen. Something is wrong.");
                EndPathDrawing();
            }

            // Without a native image handle nothing is queued and no event is raised, so
            // IsDrawingInProgress stays false.
            ImageCoreImageHandle imgCoreHandle = ParentVariant?.CoreImage?.Handle?.Handle;
            if (imgCoreHandle == null) {
                Log.LogLineAndDebugFail($"Error: Image handle is NULL when {nameof(StartPathDrawing)}");
                return;
            }

            DrawingStartedEvent?.Invoke();

            // The flag and the begin marker change together under the lock so input threads never
            // see one without the other; the inner lock on the same object just re-enters.
            lock (m_bufferedDrawOperationsLock) {
                m_pathDrawingInProgress = true;
                BeginRetainedDrawPath beginDrawAction = new BeginRetainedDrawPath(imgCoreHandle, argBrushMode, argIsAirBrushEnabled, argErrorCallbackBeginDrawFailed);
                lock (m_bufferedDrawOperationsLock) {
                    m_bufferedDrawOperations.Add(beginDrawAction);
                }
            }
        }

        // End Path Drawing
        public void EndPathDrawing() {
            // Stopped before taking the lock so a pending tick cannot add a point after the end
            // marker.
            if (m_airBrushTimer.IsValueCreated) {
                m_airBrushTimer.Value?.Stop();
            }

            lock (m_bufferedDrawOperationsLock) {
                // Calling it twice queues only one end marker.
                if (!m_pathDrawingInProgress) {
                    return;
                }

                m_pathDrawingInProgress = false;
                // Clearing the previous point stops further airbrush repeats and keeps the next
                // path's timestamps from being shifted against this one.
                m_prevBrushPoint = null;

                EndRetainedDrawPath endDrawPathAction = new EndRetainedDrawPath();
                m_bufferedDrawOperations.Add(endDrawPathAction);
            }
            // Both events are raised outside the lock, content first, then completion.
            MaskContentChangedEvent?.Invoke();
            DrawingDoneEvent?.Invoke();
        }

        // Invert
        public void Invert([NotNull] ICoreImage argOwningImage) {
            // Edits the current handle in place through the native call, then refreshes heal cover
            // parameters.
            ModifyMaskAndUpdateCoverParameters(ImgCoreDll.IC_MaskInvert, argOwningImage);
        }
        
        // Fill
        public void Fill([NotNull] ICoreImage argOwningImage) {
            ModifyMaskAndUpdateCoverParameters(ImgCoreDll.IC_MaskFill, argOwningImage);
        }

        /// <summary>
        /// Shared by Invert and Fill. A native failure is logged and leaves the handle neither
        /// marked dirty nor announced; a failed heal cover update is only logged and the change
        /// still counts.
        /// </summary>
        private void ModifyMaskAndUpdateCoverParameters([NotNull] Func<LocalAdjustmentsMaskHandle, IC_Result> argUpdateMaskFunc,
            [NotNull] ICoreImage argOwningImage) {
            LocalAdjustmentsMaskHandle maskHandle = GetHandle();
            if (maskHandle == null) {
                return;
            }

            IC_Result updateResult = argUpdateMaskFunc(maskHandle);
            if (updateResult != IC_Result.ICS_OK) {
                Log.LogLineAndDebugFail(
                    $"Error: {nameof(ModifyMaskAndUpdateCoverParameters)} failed with : {ImgCoreDll.ICS_ResultToString(updateResult)}");
                return;
            }
            if (MaskCoverFunc.UpdateHealLayerCoverParametersIfNeeded(argOwningImage, maskHandle) == false) {
                Log.LogLineAndDebugFail(
                    $"Warning: Could not update heal cover parameters when {nameof(ApplyFeatherMask)}");
            }
            maskHandle.IsDirty = true;
            MaskContentChangedEvent?.Invoke();
        }

        #endregion

        #region Masking actions (non-draw) helpers

        /// <summary>
        /// The native clear returns a new handle that replaces the current one; cover parameters
        /// from before are carried across.
        /// </summary>
        public bool Clear() {
            Func<LocalAdjustmentsMaskHandle,(IC_Result Result, LocalAdjustmentsMaskHandle Mask)> func =
                m => {
                    IC_Result result = ImgCoreDll.IC_MaskClear(m, out LocalAdjustmentsMaskHandle mask);
                    return (Result: result, Mask: mask);
                };
            return SetNewMask(func, true);
        }

        /// <summary>
        /// Same flow as Clear, but the native call returns a mask homogenized to argDensity.
        /// </summary>
        public bool Fill(float argDensity) {
            Func<LocalAdjustmentsMaskHandle,(IC_Result Result, LocalAdjustmentsMaskHandle Mask)> func =
                m => {
                    IC_Result result = ImgCoreDll.IC_MaskHomogenize(m, out LocalAdjustmentsMaskHandle mask, argDensity);
                    return (Result: result, Mask: mask);
                };
            return SetNewMask(func, true);
        }

        /// <summary>
        /// Runs a native mask-to-mask operation and installs its result. Returns false, leaving the
        /// old handle in place, when no handle exists or the native call fails.
        /// </summary>
        private bool SetNewMask([NotNull] Func<LocalAdjustmentsMaskHandle, (IC_Result Result, LocalAdjustmentsMaskHandle Mask)> 
            argMask2MaskFunc, bool argPreserveCoverParameters) {
            LocalAdjustmentsMaskHandle maskHandle = GetHandle();
            if (maskHandle == null) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Mask,
                    $"{nameof(SetNewMask)} failed because the mask handle is null at stack: {Environment.StackTrace}");
                return false;
            }

            IC_MaskCoverParameters maskCoverParametersBefore = default;
            if (argPreserveCoverParameters) {
                maskCoverParametersBefore = MaskCoverFunc.GetCoverParameters(maskHandle);
            }

            (IC_Result Result, LocalAdjustmentsMaskHandle Mask) operationResult = argMask2MaskFunc(maskHandle);
            if (operationResult.Result != IC_Result.ICS_OK) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Mask,
                    $"{nameof(SetNewMask)} failed with : {ImgCoreDll.ICS_ResultToString(operationResult.Result)} at stack: {Environment.StackTrace}");
                return false;
            }
            LocalAdjustmentsMaskHandle newMaskHandle = operationResult.Mask;
            // Marked dirty here because SetHandle skips marking when argPreserveCoverParameters is
            // true.
            newMaskHandle.IsDirty = true;

            SetHandle(newMaskHandle, argPreserveCoverParameters);

            if (argPreserveCoverParameters) {
                // preserve cover parameters
                SetCoverParameters(maskCoverParametersBefore);
            }
            
            return true;
        }

        #endregion

        #region Core_Mask <--> IC_Mask

        [NotNull]
        internal LocalAdjustmentsMask Clone() {
            // _Bad assumption !
            // Somehow we should assure that the Mask buffer is processed before cloning,
            // because currently this is not the case.
            if (HasBufferedDrawingOperations()) {
                Log.LogLineAndDebugFail($"Drawing buffer has to be empty before cloning. Call {nameof(PerformBufferedDrawingOperations)}(). " +
                                        "Note: It is accepable to have an ongoing draw path in progress though.");
            }

            // Same GUID and in-progress flag; queued draw actions are not carried over.
            LocalAdjustmentsMask copy = new LocalAdjustmentsMask(GUID, m_pathDrawingInProgress);
 
            LocalAdjustmentsMaskHandle handle = GetHandle();
            if (handle != null) {
                copy.SetHandle(handle.Clone(), false);
            }

#pragma warning disable 612

            // When no handle exists the parameters are read from null and still applied to the
            // copy.
            IC_MaskCoverParameters coverParams = MaskCoverFunc.GetCoverParameters(handle);
            copy.SetCoverParameters(coverParams);

#pragma warning restore 612

            return copy;
        }

        /// <summary>
        /// A clone with a fresh GUID, so it is a separate mask rather than a second view of the
        /// same side-car entry.
        /// </summary>
        internal LocalAdjustmentsMask Copy() {
            LocalAdjustmentsMask copy = Clone();
            copy.CreateNewGuid();
            return copy;
        }

        /// <summary>
        /// Returns Point.Empty until a path or gradient has been queued.
        /// </summary>
        public PointF GetArbitraryPointInMask() {
            return m_cachedArbitraryPoint;
        }
        #endregion

        #region Feather to mask
        internal LocalAdjustmentsMaskHandle GetOriginalMaskHandle => m_maskHandleBeforeFeather;

        internal void ResetMasksPreview() {
            m_maskHandleAfterFeather = null;
            m_maskHandleBeforeFeather = null;
        }

        /// <summary>
        /// Stores a cloned handle as the base for previews and undo; returns false when no handle
        /// could be obtained.
        /// </summary>
        public bool CreateFeatherMaskUndo() {
            LocalAdjustmentsMask originalMask = Copy();
            m_maskHandleBeforeFeather = originalMask.GetHandle();
            if (m_maskHandleBeforeFeather != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Commits an existing preview and clears both preview fields; with no preview it feathers
        /// the current handle by argRadius now. Returns false only when that direct feather fails.
        /// </summary>
        public bool ApplyFeatherMask([NotNull] ICoreImage argOwningImage, float argRadius) {
            if (m_maskHandleAfterFeather != null) {
                SetHandle(m_maskHandleAfterFeather, false);
                if (MaskCoverFunc.UpdateHealLayerCoverParametersIfNeeded(argOwningImage, m_maskHandleAfterFeather) == false) {
                    Log.LogLineAndDebugFail(
                        $"Warning: Could not update heal cover parameters when {nameof(ApplyFeatherMask)}");
                }
                ResetMasksPreview();
            } else if (!ApplyFeatherMaskRedoAction(argOwningImage, argRadius)) {
                // Cancel.
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Feathers whatever handle is current, so calling it again feathers the already-feathered
        /// mask once more.
        /// </summary>
        public bool ApplyFeatherMaskRedoAction([NotNull] ICoreImage argOwningImage, float argRadius) {
            LocalAdjustmentsMaskHandle maskHandle = GetHandle();
            if (maskHandle == null) {
                Log.LogLineAndDebugFail($"Error: Could not {nameof(ApplyFeatherMaskRedoAction)} because mask handle is NULL");
                return false;
            }

            LocalAdjustmentsMaskHandle newMaskHandle = FeatherMaskOperation(argRadius, maskHandle);
            if (newMaskHandle == null) {
                Log.LogLineAndDebugFail(
                    $"Error: Could not {nameof(ApplyFeatherMaskRedoAction)} because {nameof(FeatherMaskOperation)} return NULL as mask handle");
                return false;
            }
            SetHandle(newMaskHandle, false);
            if (MaskCoverFunc.UpdateHealLayerCoverParametersIfNeeded(argOwningImage, newMaskHandle) == false) {
                Log.LogLineAndDebugFail(
                    $"Warning: Could not update heal cover parameters when {nameof(ApplyFeatherMaskRedoAction)}");
            }
            return true;
        }

        /// <summary>
        /// Always feathers from the pre-feather snapshot, so radius 5 followed by 8 shows a single
        /// feather of 8. Returns false with no snapshot, on native failure or when cancelled.
        /// </summary>
        public bool FeatherPreview(float argRadius, System.Threading.CancellationToken argToken) {
            if (m_maskHandleBeforeFeather == null) {
                return false;
            }
            try {
                LocalAdjustmentsMaskHandle afterFeather = FeatherMaskOperation(argRadius, m_maskHandleBeforeFeather);
                if (afterFeather == null) {
                    Log.LogLineAndDebugFail(
                        $"Error: Could not {nameof(FeatherPreview)} because {nameof(FeatherMaskOperation)} return NULL as mask handle");
                    return false;
                }
                // Checked after the native call, so a cancelled result is discarded before it
                // replaces the shown handle.
                argToken.ThrowIfCancellationRequested();
                m_maskHandleAfterFeather = afterFeather;
                SetHandle(m_maskHandleAfterFeather, false);
                return true;
            }
            catch (OperationCanceledException) {
                return false;
            }
        }

        /// <summary>
        /// Reinstalls the given handle as the current mask and refreshes heal cover parameters; a
        /// failed refresh is only logged.
        /// </summary>
        public bool UndoFeatherMask([NotNull] ICoreImage argOwningImage, [NotNull] LocalAdjustmentsMaskHandle argOriginalHandle) {
            if (argOriginalHandle == null) {
                return false;
            }
            SetHandle(argOriginalHandle, false);
            if (MaskCoverFunc.UpdateHealLayerCoverParametersIfNeeded(argOwningImage, argOriginalHandle) == false) {
                Log.LogLineAndDebugFail(
                    $"Warning: Could not update heal cover parameters when {nameof(UndoFeatherMask)}");
            }

            return true;
        }

        /// <summary>
        /// Restores the snapshot handle but keeps both feather fields, so later previews still
        /// start from it.
        /// </summary>
        public bool CancelFeather() {
            if (m_maskHandleBeforeFeather != null) {
                SetHandle(m_maskHandleBeforeFeather, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the native call fails or yields a null or invalid handle. The result
        /// is marked not dirty; the SetHandle call of each caller shown here marks it dirty again.
        /// </summary>
        public LocalAdjustmentsMaskHandle FeatherMaskOperation(float argRadius, [NotNull]LocalAdjustmentsMaskHandle argMaskHandle) {
            if (ImgCoreDll.IC_MaskFeather(argMaskHandle, out LocalAdjustmentsMaskHandle featheredMask, argRadius) != IC_Result.ICS_OK) {
                return null;
            }

            if (featheredMask == null || featheredMask.IsInvalid) {
                return null;
            }
            featheredMask.IsDirty = false;
            return featheredMask;
        }

        #endregion        

        #region Set/Get specific data

        /// <summary>
        /// Marks the handle dirty and raises the content event even when the native set fails; with
        /// a missing or invalid handle it only logs and still raises the event.
        /// </summary>
        internal void SetCoverParameters(IC_MaskCoverParameters argParams) {
            LocalAdjustmentsMaskHandle maskHandle = GetHandle();
            if (maskHandle != null && !maskHandle.IsInvalid) {
                IC_Result result = ImgCoreDll.IC_MaskCoverSet(maskHandle, ref argParams);
                if (result != IC_Result.ICS_OK) {
                    Log.LogLineAndDebugFail("Error: SetCoverParameters failed. Error code: " + result);
                }
                maskHandle.IsDirty = true;
            } else {
                Log.LogLineAndDebugFail("Error: SetCoverParameters failed because handle is null or invalid");
            }
            MaskContentChangedEvent?.Invoke();
        }

        internal IC_MaskCoverParameters GetCoverParameters() {
            return MaskCoverFunc.GetCoverParameters(GetHandle());
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Rebuilds the mask from serialized data. Field initializers still run here, so the locks
        /// and empty buffer exist; the timer is set up in finally so it exists even when reading
        /// fails.
        /// </summary>
        protected LocalAdjustmentsMask(SerializationInfo argInfo, StreamingContext argContext) {
            try {
                // A pointer size under 8 bytes means a 32-bit process, where a collection is
                // forced before and after the mixed managed and native allocations.
                if (IntPtr.Size < 8) {
                    // As we are allocating both memory in the managed and native world in this function
                    // we call GC.Collect() to keep our memory footprint down in the 32-bit address space.
                    GC.Collect();
                }
                string guid = argInfo.GetString("GUID");
                GUID = ImagePersistency.ParseStringAsGuid(guid);

                bool containsData = false;
                // Entries are scanned first because SerializationInfo.GetValue throws when the
                // name is absent.
                foreach (SerializationEntry entry in argInfo) {
                    if (entry.Name == c_serializedMaskDataName) {
                        containsData = true;
                        break;
                    }
                }
                if (!containsData) {
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.LA, "Cannot create LocalAdjustmentsMask, as SerializationInfo for mask is missing");
                    return;
                }
                byte[] maskHandleBuffer = (byte[])argInfo.GetValue(c_serializedMaskDataName, typeof(byte[]));
                if (maskHandleBuffer != null) {
                    Dictionary<Guid, LocalAdjustmentsMaskHandle> handles = SideCarsPersistency.Load(maskHandleBuffer);
                    if (handles != null && handles.Count > 0) {
                        // Only the first handle in the buffer is used; it is marked dirty through
                        // SetHandle.
                        SetHandle(handles.First().Value, false);
                    }
                }

                if (IntPtr.Size < 8) {
                    // As we are allocating both memory in the managed and native world in this function
                    // we call GC.Collect() to keep our memory footprint down in the 32-bit address space.
                    GC.Collect();
                }
            }
            catch (Exception ex) {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Undefined, "Cant deserialize LA mask: " + ex);
            }
            finally {
                InitAirbrushTimer();
            }
        }

        /// <summary>
        /// Writes the GUID and the mask packed by SideCarsPersistency.SaveToBuffer; a null entry is
        /// written when no handle exists or packing returns nothing. Exceptions are logged and
        /// swallowed, so the info may hold only the GUID.
        /// </summary>
        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext) {
            try {
                if (IntPtr.Size < 8) {
                    // As we are allocating both memory in the managed and native world in this function
                    // we call GC.Collect() to keep our memory footprint down in the 32-bit address space.
                    GC.Collect();
                }
                argInfo.AddValue("GUID", GUID);
                if (GetHandle() == null) {
                    argInfo.AddValue(c_serializedMaskDataName, null);
                } else {
                    using (var buffer = SideCarsPersistency.SaveToBuffer(null, new[] {this}, false)) {
                        if (buffer != null) {
                            argInfo.AddValue(c_serializedMaskDataName, buffer.ToArray());
                        } else {
                            argInfo.AddValue(c_serializedMaskDataName, null);
                        }
                    }
                }

                // Keeps this mask reachable until packing has finished with its native handle.
                GC.KeepAlive(this);

                if (IntPtr.Size < 8) {
                    // As we are allocating both memory in the managed and native world in this function
                    // we call GC.Collect() to keep our memory footprint down in the 32-bit address space.
                    GC.Collect();
                }
            } catch (Exception e) {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Undefined, "Cant serialize LA mask: " + e);
            }
        }
        #endregion

        /// <summary>
        /// Links valid handles into a native chain in dictionary enumeration order, tags each with
        /// its GUID and ends the chain with the empty handle. Null and invalid handles are skipped;
        /// returns the head, or null when none is valid.
        /// </summary>
        public static LocalAdjustmentsMaskHandle CreateLinkedMaskList(string argLaPath, [NotNull] Dictionary<Guid, LocalAdjustmentsMaskHandle> argMasks) {
            LocalAdjustmentsMaskHandle result = null;
            LocalAdjustmentsMaskHandle last = null;
            foreach (KeyValuePair<Guid, LocalAdjustmentsMaskHandle> kvp in argMasks) {
                LocalAdjustmentsMaskHandle maskHandle = kvp.Value;
                if (maskHandle != null && !maskHandle.IsInvalid) {
                    // A handle loaded in the external process is only logged; it is still tagged
                    // and linked.
                    if (maskHandle.IsLoadedInExternalProcess) {
                        Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.LA,
                            $"Error: Can't save handles loaded in the external process for {argLaPath}");
                    }
                    AddGUIDToMask(kvp.Key, maskHandle);
                    if (result == null) {
                        result = maskHandle;
                    }
                    else {
                        // Links the previous valid handle to this one; a failure is logged and the
                        // loop continues, so the chain may break at that point.
                        IC_Result linkResult = ImgCoreDll.IC_SetNextMask(last, maskHandle);
                        if (linkResult != IC_Result.ICS_OK) {
                            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.LA,
                                $"Error: LA Handle store: SetNextMask returned: {ImgCoreDll.ICS_ResultToString(linkResult)} on {argLaPath}");
                        }
                    }
                    last = maskHandle;
                }
            }
            if (last != null) {
                // Terminates the chain so nothing left over from an earlier linking follows the
                // last handle.
                IC_Result result2 = ImgCoreDll.IC_SetNextMask(last, LocalAdjustmentsMaskHandle.Empty);
                if (result2 != IC_Result.ICS_OK) {
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.LA,
                        $"Error: LA Handle store: SetNextMask returned: {ImgCoreDll.ICS_ResultToString(result2)} on {argLaPath}");
                }
                GC.KeepAlive(last);
            }
            return result;
        }

        private static void AddGUIDToMask(Guid argGuid, LocalAdjustmentsMaskHandle argHandle) {
            if (argHandle != null && !argHandle.IsInvalid) {
                // The GUID in its default format is 36 ASCII characters, so 36 UTF-8 bytes are
                // passed to the native call.
                byte[] guidBytes = System.Text.Encoding.UTF8.GetBytes(argGuid.ToString());
                // Pinned so the array cannot move while native code reads it through the raw
                // address; freed in finally even if the call throws.
                GCHandle guidHandle = GCHandle.Alloc(guidBytes, GCHandleType.Pinned);
                try {
                    IC_Result result = ImgCoreDll.IC_MaskSetInfo(argHandle, guidBytes.Length, guidHandle.AddrOfPinnedObject());
                    if (result != IC_Result.ICS_OK) {
                        Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Undefined, "LA Handle store: AddGUIDToMask failed: " + result);
                    }
                    GC.KeepAlive(argHandle);
                } finally {
                    guidHandle.Free();
                }
            } else {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Undefined, "LA Handle store: Handle was null in AddGUIDToMask");
            }
        }
    }
}
