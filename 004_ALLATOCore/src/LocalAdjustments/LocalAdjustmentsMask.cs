/*
 * Wraps one native local-adjustment mask handle for a variant. The handle is cached, loaded lazily
 * from the image's sidecar file by GUID, and replaced whenever an edit produces a new handle.
 * Brush strokes, gradients, arrow updates and undo grouping are queued in a locked buffer of
 * drawing actions. PerformBufferedDrawingOperations takes that buffer and replays it against the
 * handle, chaining each result into the next action. SetHandle is the central install path: it
 * refreshes the cached luma and type state and the generator and skin metadata, sets the dirty
 * flag, raises events and keeps the selected submask index. Submask edits collect handles into a
 * list and recombine them through ReplaceSubMasks, and feathering keeps pre-feather and preview
 * handles so a radius can be previewed, applied, cancelled or undone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.Persistency;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Core.LocalAdjustments.Wrapper.Interfaces;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.Framework.NativeInterop;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Localization;
using static ImgCore.ImgCoreDll;

namespace ALLATO.Core.LocalAdjustments
{
	#region Mask class

	/// <summary>
	/// Most public edits either queue an action into m_bufferedDrawOperations or swap the cached
	/// handle through SetHandle. Two locks protect the queue: the buffer lock guards the list and
	/// the path-drawing state, and the applying lock serialises taking and replaying a snapshot.
	/// </summary>
	public class LocalAdjustmentsMask : IRepairMask, INotifyPropertyChanged
	{
		#region Constants and fields

		/// <summary>
		/// Prefix for analytics feature names. GetHandle appends its own name, giving keys such as
		/// "MaskCorrupted|GetHandle".
		/// </summary>
		public const string c_maskCorruptedAnalyticsKey = "MaskCorrupted|";

		/// <summary>
		/// Written as the name of a loaded submask that has no "SubmaskName" metadata, unless that
		/// submask is a luma mask, which gets the localized luma name instead.
		/// </summary>
		private readonly string m_defaultSubmaskName = "Submask";

		/// <summary>
		/// Wait time in milliseconds shared by every blocking-operation parameter set at the end of
		/// the class.
		/// </summary>
		private const int c_defaultWaitMilliSeconds = 2000;

		/// <summary>
		/// PerformBufferedDrawingOperations takes this lock before the buffer lock when swapping
		/// the queue, and again while replaying. A swap therefore waits until a running replay
		/// finishes, and the lock order must stay the same to avoid a deadlock.
		/// </summary>
		[NonSerialized] private readonly object m_applyingDrawOperationsLock = new();

		/// <summary>
		/// Guards m_bufferedDrawOperations, m_prevBrushPoint and the path-drawing flags, which the
		/// UI thread and the airbrush timer thread both update.
		/// </summary>
		[NonSerialized] private readonly object m_bufferedDrawOperationsLock = new();

		/// <summary>
		/// Pending actions in arrival order. When drained, the list is replaced rather than
		/// cleared, so the drained list stays a stable snapshot while new actions go into the fresh
		/// one.
		/// </summary>
		[NonSerialized] private List<IMaskDrawingAction> m_bufferedDrawOperations = new();

		/// <summary>
		/// Told each time a handle of the parent image is used, so it can track which images'
		/// cached masks were used recently.
		/// </summary>
		private readonly ILocalAdjustmentsMemoryUsageControl m_maskMemoryControl;

		/// <summary>
		/// Lazy so that a timer is created only when airbrushing first starts. Stop calls check
		/// IsValueCreated first so they never create it.
		/// </summary>
		private Lazy<Timer> m_airBrushTimer;

		/// <summary>
		/// Assigned after construction through ParentVariant. While it is unset, GetHandle logs,
		/// reports analytics and returns null on a cache miss.
		/// </summary>
		private ICoreVariant m_parentVariant = null!;

		/// <summary>
		/// Set by StartPathDrawing and cleared by EndPathDrawing. Starting a new path while it is
		/// still set forces an end first.
		/// </summary>
		private bool m_pathDrawingInProgress;

		/// <summary>
		/// Captured at path start, passed into EndRetainedDrawPath when the path ends, then reset.
		/// It is also logged when a buffered draw fails.
		/// </summary>
		private bool m_isAutomasking;

		private bool m_isMagicbrushing;

		/// <summary>
		/// Cached native handle. Null means not yet loaded or released by FreeCachedHandle, and
		/// GetHandle then reloads it from the sidecar file.
		/// </summary>
		[NonSerialized]
		private LocalAdjustmentsMaskHandle? m_handle = null;

		/// <summary>
		/// Submask view created with this mask in the constructor.
		/// </summary>
		[NonSerialized] public readonly SubmaskList Submasks;

		/// <summary>
		/// First coordinate of the latest new path, or of the first points added after a Clear. It
		/// is returned by GetArbitraryPointInMask and reset to Empty by Clear.
		/// </summary>
		private RawCoordinate m_cachedArbitraryPoint = RawCoordinate.Empty;

		/// <summary>
		/// Snapshot taken by PanStarted. Every Pan call offsets this same handle, so each offset is
		/// measured from the drag start and does not add up across calls.
		/// </summary>
		private LocalAdjustmentsMaskHandle? m_maskHandleBeforePanning;

		/// <summary>
		/// Last brush and timestamped point added. The airbrush timer replays it, and incoming
		/// points are time-shifted so they never start before it.
		/// </summary>
		private AirBrushPrevious? m_prevBrushPoint;
		/// <summary>
		/// Raised after each pan step with the absolute raw point and the image.
		/// </summary>
		public EventHandler<PanningDoneEventArgs>? PanningInProgressEvent;

		#endregion

		#region Constructor

		/// <summary>
		/// Only stores dependencies and sets up the timer and submask view. No handle exists until
		/// SetHandle, SetNewEmptyMask or GetHandle's lazy load provides one.
		/// </summary>
		internal LocalAdjustmentsMask(Guid argGuid,
										IMaskMissingErrorBroadcaster argMaskMissingErrorBroadcaster,
										ILocalAdjustmentsMemoryUsageControl argMaskMemoryControl)
		{
			GUID = argGuid;
			m_maskMissingErrorBroadcaster = argMaskMissingErrorBroadcaster;
			m_maskMemoryControl = argMaskMemoryControl;

			// MemberNotNull lets the compiler accept m_airBrushTimer as assigned by the
			// constructor, even though it is set inside a local function.
			[MemberNotNull(nameof(m_airBrushTimer))]
			void InitAirbrushTimer()
			{
				// AutoReset is false, so the timer fires once 100 ms after Start. The elapsed
				// handler re-adds the last point through UnsafeAddPointsToDrawPath, which stops
				// and restarts it, giving a repeating 100 ms dab while the pointer rests.
				m_airBrushTimer = new Lazy<Timer>(() =>
				{
					var timer = new Timer
					{
						Interval = 100,
						AutoReset = false
					};

					timer.Elapsed += AirBrushTimer_Elapsed;

					return timer;
				});
			}

			InitAirbrushTimer();

			Submasks = new SubmaskList(this);
		}

		#endregion

		#region Public methods

		public Guid GUID { get; private set; }

		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Is the mask changed meaning it should be written to disk.
		/// </summary>
		public bool IsDirty => m_handle?.IsDirty == true;

		/// <summary>
		/// Parent variant.
		/// </summary>
		public ICoreVariant ParentVariant
		{
			get => m_parentVariant;
			set
			{
				m_parentVariant = value;

				// The memory-use notification is skipped when no valid handle is cached or the
				// variant is not an ICoreImage.
				var coreImage = m_parentVariant as ICoreImage;

				// Mark the image as recently used, so that cached masks can be deleted by memory reaper.
				if (m_handle?.IsInvalid == false && coreImage != null) m_maskMemoryControl.JustUsedAHandleFromThisImage(coreImage);
			}
		}

		/// <summary>
		/// Wraps an existing GUID without loading anything. The handle comes from the sidecar file
		/// on the first GetHandle after ParentVariant is set.
		/// </summary>
		public static LocalAdjustmentsMask CreateMaskFromGuid(Guid argGuid)
		{
			return new LocalAdjustmentsMask(argGuid, MaskMissingErrorBroadcaster.DefaultInstance, LocalAdjustmentsMemoryUsageControl.Instance);
		}

		/// <summary>
		/// Gives the new mask a fresh GUID and an empty handle sized to the image, using the given
		/// clone method. A failure is reported to analytics under the method name with the caller
		/// appended, then rethrown.
		/// </summary>
		public static LocalAdjustmentsMask CreateMaskCompatibleWithImage(ICoreImage argImg,
																			CoreCloneMethod argMethod = default,
																			ILocalAdjustmentsMemoryUsageControl? argMaskMemoryControl = null,
																			[CallerMemberName] string? argCaller = null)
		{
			var newMask = new LocalAdjustmentsMask(CreateGuid(), MaskMissingErrorBroadcaster.DefaultInstance, argMaskMemoryControl ?? LocalAdjustmentsMemoryUsageControl.Instance);
			try
			{
				newMask.SetNewEmptyMask(argImg, argMethod);
			}
			catch (Exception e)
			{
				MaskAnalyticsReporter.Instance.TrackEditFailedByException("CreateMaskCompatibleWithImage" + argCaller, e, "");
				throw;
			}

			return newMask;
		}

		/// <summary>
		/// Clones the handle so the new mask owns separate memory. The clone is installed as a real
		/// change, so it is marked dirty, and carries the supplied generator and skin values.
		/// </summary>
		public static LocalAdjustmentsMask CloneHandleAndCreateMaskFromThat(LocalAdjustmentsMaskHandle argHandle, GeneratedMaskContentsType argMaskContents = GeneratedMaskContentsType.None, SkinMaskType argSkinMaskType = default, string? argName = null)
		{
			var newMask = new LocalAdjustmentsMask(CreateGuid(), MaskMissingErrorBroadcaster.DefaultInstance, LocalAdjustmentsMemoryUsageControl.Instance);
#pragma warning disable CS0618
			newMask.SetHandle(argHandle.CloneWithLogging(nameof(CloneHandleAndCreateMaskFromThat)), false, argMaskContents, argSkinMaskType);
#pragma warning restore CS0618
			if (argName != null) newMask.Name = argName;
			return newMask;
		}

		/// <summary>
		/// Copies only the name, generator and skin keys, and only those the source actually has.
		/// Keys missing on the source leave the destination's values untouched.
		/// </summary>
		public static void CopyMaskMetadata(LocalAdjustmentsMaskHandle argSource, LocalAdjustmentsMaskHandle argDest)
		{
			if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argSource, "SubmaskName", out string? submaskName))
			{
				LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argDest, "SubmaskName", submaskName);
			}

			if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argSource, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType))
			{
				LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argDest, "MaskGenerator", generatedMaskContentsType);
			}

			if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argSource, "SkinOptions", out SkinMaskType skinMaskType))
			{
				LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argDest, "SkinOptions", skinMaskType);
			}
		}

		/// <summary>
		/// Unlike CloneHandleAndCreateMaskFromThat, this keeps metadata on the main handle and on
		/// each submask. If the clone or the source is null or invalid, the returned mask has no
		/// handle.
		/// </summary>
		public static LocalAdjustmentsMask CloneHandleAndCreateMaskWithMetadata(LocalAdjustmentsMaskHandle argHandle)
		{
			var newMask = new LocalAdjustmentsMask(CreateGuid(), MaskMissingErrorBroadcaster.DefaultInstance, LocalAdjustmentsMemoryUsageControl.Instance);

#pragma warning disable CS0618
			var clone = argHandle.CloneWithLogging(nameof(CloneHandleAndCreateMaskWithMetadata));
#pragma warning restore CS0618

			if (clone != null && !clone.IsInvalid && argHandle != null && !argHandle.IsInvalid)
			{
				CopyMaskMetadata(argHandle, clone);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argHandle, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argHandle, "SkinOptions", out SkinMaskType skinMaskType);
				newMask.SetHandle(clone, false, generatedMaskContentsType, skinMaskType);

				// Submasks are paired by position. Metadata is copied pair by pair only when both
				// lists have the same non-zero count; for example, 3 originals and 3 clones give
				// three copies. The clones are then rebuilt into a new composite and installed.
				var originalSubmasks = new SubmaskList(argHandle).ToList();
				var clonedSubmasks = new SubmaskList(clone).ToList();
				if (originalSubmasks.Count > 0 && originalSubmasks.Count == clonedSubmasks.Count)
				{
					for (var i = 0; i < originalSubmasks.Count; i++)
					{
						var originalSubmask = originalSubmasks[i];
						var cloneSubmask = clonedSubmasks[i];

						if (originalSubmask != null && cloneSubmask != null)
						{
							CopyMaskMetadata(originalSubmask, cloneSubmask);
						}
					}

					newMask.ReplaceSubMasks(clonedSubmasks);
				}
			}

			return newMask;
		}

		#endregion

		#region Public methods - Skin Mask

		/// <summary>
		/// The setter does nothing while no handle is cached or when the value is unchanged. It
		/// writes the handle metadata before the field, so the two agree when PropertyChanged
		/// fires.
		/// </summary>
		public GeneratedMaskContentsType GeneratedMaskContents
		{
			get => m_generatedMaskContentsType;
			set
			{
				if (m_handle == null) return;
				if (m_generatedMaskContentsType == value) return;

				LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(m_handle, "MaskGenerator", value);

				m_generatedMaskContentsType = value;
				OnPropertyChanged(nameof(GeneratedMaskContents));
			}
		}

		/// <summary>
		/// Same rules as GeneratedMaskContents. Equality uses the struct's field-by-field Equals,
		/// so all eight flags must match for a write to be skipped.
		/// </summary>
		public SkinMaskType SkinMaskOptions
		{
			get => m_skinMaskOptions;
			set
			{
				if (m_handle == null) return;
				if (SkinMaskOptions.Equals(value)) return;

				LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(m_handle, "SkinOptions", value);

				m_skinMaskOptions = value;
				OnPropertyChanged(nameof(SkinMaskOptions));
			}
		}
		#endregion

		#region Public methods - Handle operations

		/// <summary>
		/// May trigger a lazy load through GetHandle. A null handle or a
		/// LocalAdjustmentsMaskException is logged and yields false, with argMaskType left at
		/// default.
		/// </summary>
		internal bool TryGetMaskType(out CoreCloneMethod argMaskType)
		{
			argMaskType = default;

			var maskHandle = GetHandle();

			if (maskHandle == null)
			{
				Log.LogLineAndDebugFail("Error when trying to get mask type GetHandle returned null");
				return false;
			}

			try
			{
				argMaskType = MaskBasicOperations.GetMaskType(maskHandle);
				return true;
			}
			catch (LocalAdjustmentsMaskException e)
			{
				Log.LogLineAndDebugFail("Error when trying to get mask type: " + e.Message);
			}

			return false;
		}

		/// <summary>
		/// False when the type cannot be read as well as when the type is not a repair layer.
		/// </summary>
		internal bool IsRepairMask()
		{
			return TryGetMaskType(out var maskType) && maskType.IsRepairLayerMask();
		}

		/// <summary>
		/// argIsConstant and argDensity stay false and 0 when the handle is missing or the native
		/// query throws. Only a successful query returns true.
		/// </summary>
		internal bool TryGetIsConstant(out bool argIsConstant, out float argDensity)
		{
			argIsConstant = false;
			argDensity = 0f;

			var maskHandle = GetHandle();

			if (maskHandle == null)
			{
				Log.LogLineAndDebugFail("Error when trying to get mask handle as part of determine whether mask is constant.");
				return false;
			}

			try
			{
				argIsConstant = MaskBasicOperations.IsMaskConstant(maskHandle, out argDensity);

				return true;
			}
			catch (LocalAdjustmentsMaskException e)
			{
				Log.LogLineAndDebugFail("Error when trying to determine whether mask is constant: " + e.Message);
			}

			return false;
		}

		/// <summary>
		/// True only when the query succeeded and the mask is constant. argDensity is whatever
		/// TryGetIsConstant produced, which is 0 on failure.
		/// </summary>
		internal bool IsConstant(out float argDensity)
		{
			var handleNotGood = !TryGetIsConstant(out var isConstant, out argDensity) || isConstant == false;
			return !handleNotGood;
		}

		/// <summary>
		/// The new handle is installed as a change, so it is dirty and raises events, with the
		/// generator reset to None and skin options to default. It is also returned to the caller.
		/// </summary>
		private LocalAdjustmentsMaskHandle SetNewEmptyMask(ICoreImage argImg, CoreCloneMethod argMethod)
		{
			var newHandle = MaskHandleFactory.Create(argImg.ImageDimensions.Width, argImg.ImageDimensions.Height, argMethod.ToImageCore());
			SetHandle(newHandle, false, GeneratedMaskContentsType.None, default);
			return newHandle;
		}

		/// <summary>
		/// Sets the mask.
		/// </summary>
		/// <param name="argMask">The mask.</param>
		/// <param name="argSetByLazyLoad">This should be set to true if the mask is set by a function that results in a lazy loading state. 
		/// That does not mean that the mask has not been dirtied, thus it won't be saved to disk.
		/// </param>
		private void SetHandle(LocalAdjustmentsMaskHandle argMask, bool argSetByLazyLoad)
		{
			// Keeps the current generator and skin values, so the main-level metadata carries over
			// to the new handle.
			SetHandle(argMask, argSetByLazyLoad, GeneratedMaskContents, SkinMaskOptions);
		}

		/// <summary>
		/// The order matters: the submask comparison and the selected index must be read before
		/// m_handle is replaced, because both read the current handle. Luma and type caches,
		/// generator and skin are then refreshed from the new handle.
		/// </summary>
		public void SetHandle(LocalAdjustmentsMaskHandle argMask, bool argSetByLazyLoad, GeneratedMaskContentsType argMaskContents, SkinMaskType argSkinMaskType)
		{
			// Must run before the assignment below, because it compares against the previous
			// handle.
			var oldSubmasksChanged = DidSubmasksChange(m_handle, argMask);

			// SelectedSubmaskIndex reads metadata from m_handle, so this is still the old handle's
			// value.
			var selectedSubmaskBeforeSetHandle = SelectedSubmaskIndex;
			var submasksBeforeSetHandle = new SubmaskList(m_handle);

			m_handle = argMask;

			var submasksAfterSetHandle = new SubmaskList(m_handle);

			UpdateCachedLumaMaskValue(CheckForLumaMask(argMask));
			UpdateCachedMaskType(MaskBasicOperations.GetMaskType(argMask).ToImageCore());
			// m_handle is already the new handle, so these setters write into it. They return
			// early when the field already holds the value, and in that case the new handle's
			// metadata is left as loaded.
			GeneratedMaskContents = argMaskContents;
			SkinMaskOptions = argSkinMaskType;

			// Broadcast mask change
			if (!argSetByLazyLoad)
			{
				// Only non-lazy installs count as changes to save; a lazy load matches what is
				// already on disk, so it is neither dirtied nor announced.
				argMask.IsDirty = true;
				MaskContentChangedEvent?.Invoke();
			}

			var numberOfSubmasksBeforeSetHandle = submasksBeforeSetHandle.Count();
			var numberOfSubmasksAfterSetHandle = submasksAfterSetHandle.Count();
			var changedNumberOfSubmasks = !numberOfSubmasksBeforeSetHandle.Equals(numberOfSubmasksAfterSetHandle);
			// Example: with 3 submasks before, 2 after and index 1 selected, the count changed and
			// 1 < 2, so index 1 is restored if the new handle holds a different one. With index 2
			// selected, 2 < 2 is false, and the new handle's index is kept.
			var wasSelectedSubmaskAtTheEndOfEditedSeries = selectedSubmaskBeforeSetHandle < numberOfSubmasksAfterSetHandle;
			var hasSelectedIndexChanged = !selectedSubmaskBeforeSetHandle.Equals(SelectedSubmaskIndex);

			if (changedNumberOfSubmasks)
			{
				if (wasSelectedSubmaskAtTheEndOfEditedSeries && hasSelectedIndexChanged) SelectedSubmaskIndex = selectedSubmaskBeforeSetHandle;
			}
			else
			{
				if (hasSelectedIndexChanged) SelectedSubmaskIndex = selectedSubmaskBeforeSetHandle;
			}

			// Raised when there was no previous handle or the submask layout differs. A plain
			// content edit does not raise it.
			if (oldSubmasksChanged) SubmasksChangedEvent?.Invoke();
		}

		/// <summary>
		/// Compares submask count, then each position's mask type, generator and skin options.
		/// Names and the selected index are not compared, so a rename alone reports no change.
		/// </summary>
		private bool DidSubmasksChange(LocalAdjustmentsMaskHandle? argOldHandle, LocalAdjustmentsMaskHandle argNewHandle)
		{
			if (argOldHandle == null) return true;

			var oldSubmasks = new SubmaskList(argOldHandle).ToList();
			var newSubmasks = new SubmaskList(argNewHandle).ToList();

			if (oldSubmasks.Count != newSubmasks.Count) return true;

			for (var submaskIndex = 0; submaskIndex < oldSubmasks.Count; submaskIndex++)
			{
				var oldSubmask = oldSubmasks[submaskIndex];
				var newSubmask = newSubmasks[submaskIndex];
				if (oldSubmask.GetImageCoreMaskType() != newSubmask.GetImageCoreMaskType()) return true;
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(oldSubmask, "MaskGenerator", out GeneratedMaskContentsType oldGeneratedMaskContentsType);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(newSubmask, "MaskGenerator", out GeneratedMaskContentsType newGeneratedMaskContentsType);
				if (oldGeneratedMaskContentsType != newGeneratedMaskContentsType) return true;
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(oldSubmask, "SkinOptions", out SkinMaskType oldSkinMaskType);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(newSubmask, "SkinOptions", out SkinMaskType newSkinMaskType);
				if (!oldSkinMaskType.Equals(newSkinMaskType)) return true;
			}
			return false;
		}

		/// <summary>
		/// The next GetHandle reloads from the sidecar file. A dirty handle dropped here is not
		/// saved by this method.
		/// </summary>
		public void FreeCachedHandle()
		{
			m_handle = null;
		}

		/// <summary>
		/// Called after a save. It clears the dirty flag on the cached handle only and does nothing
		/// when none is cached.
		/// </summary>
		public void JustWrittenToDiskSoNotDirtyAnyMore()
		{
			var handle = m_handle;
			if (handle != null)
			{
				handle.IsDirty = false;
			}
		}

		/// <summary>
		/// Marks the image as recently used even on a cache hit. On a miss it loads every mask from
		/// the sidecar file and picks the one matching GUID. A loaded handle is assigned directly,
		/// not through SetHandle, so it is not dirtied, raises no change events and does not
		/// refresh the luma and type caches. If the GUID is absent, the file is backed up and a new
		/// empty mask replaces it.
		/// </summary>
		public LocalAdjustmentsMaskHandle? GetHandle()
		{
			var img = ParentVariant?.CoreImage;
			if (img is not null) m_maskMemoryControl.JustUsedAHandleFromThisImage(img);

			var cachedHandle = m_handle;
			if (cachedHandle != null) return cachedHandle;

			if (ParentVariant == null)
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, $"Mask have not any {nameof(ParentVariant)} assigned! UUID: {GUID} Stack: {Environment.StackTrace}");

				// This is Very Very Bad!!
				// Tracking analytics so that we can look into fixing it.
				// We should never be asked to access a mask handle without a parent variant.
				UserAnalyticsMonitor.TrackFeature(
					"MaskCorrupted|GetHandle",
					"NullParentVariant"
				);
				return null;
			}

			if (img == null)
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, $"Mask is missing and so is the image? UUID: {GUID} Stack: {Environment.StackTrace}");

				// This is Very Very Bad!!
				// Tracking analytics so that we can look into fixing it.
				UserAnalyticsMonitor.TrackFeature(
					c_maskCorruptedAnalyticsKey + nameof(GetHandle),
					"NullImage"
				);
				return null;
			}

			// Reads the whole file on each cache miss; only the entry with this GUID is kept.
			var allHandles = SideCarsPersistency.Load(img.LocalAdjustmentsPath, false);
			if (allHandles.TryGetValue(GUID, out var loadedMask))
			{
				m_handle = loadedMask.Handle;

				LocalAdjustmentsMaskHandle[] loadedSubmasksWithGuid;

				loadedSubmasksWithGuid = new SubmaskList(loadedMask.Handle).ToArray();

				if (loadedSubmasksWithGuid.Any())
				{
					var shouldReplaceSubmasks = false;

					// Populate default submask metadata for masks that don't have it
					for (var j = 0; j < loadedSubmasksWithGuid.Count(); j++)
					{
						if (!LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(loadedSubmasksWithGuid[j], "SubmaskName", out string? _))
						{
							var defaultName = loadedSubmasksWithGuid[j].GetImageCoreMaskType() == IC_MaskType.Luma ? Localize.SUBMASK_LUMA_NO_INDEX : m_defaultSubmaskName;
							LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(loadedSubmasksWithGuid[j], "SubmaskName", defaultName);
							shouldReplaceSubmasks = true;
						}
					}

					if (shouldReplaceSubmasks)
					{
						// The sidecar record's generator and skin values are stored on the first
						// submask before the rebuild.
						LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(loadedSubmasksWithGuid[0], "MaskGenerator", loadedMask.MaskContent);
						LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(loadedSubmasksWithGuid[0], "SkinOptions", loadedMask.SkinMaskOptions);

						// Have to replace the sub masks, since name was missing.
						var icResult = IC_MaskCompositeBuild(loadedSubmasksWithGuid, out var newCaret);
						IcException.ThrowOnError(icResult, nameof(IC_MaskCompositeBuild), nameof(GetHandle));
						if (newCaret != null)
						{
							m_handle = newCaret;
						}
					}
				}
				else
				{
					// Without submasks, generator and skin come from the sidecar record. They are
					// set on the fields directly, raising PropertyChanged only when a value
					// differs.
					if (m_generatedMaskContentsType != loadedMask.MaskContent)
					{
						m_generatedMaskContentsType = loadedMask.MaskContent;
						OnPropertyChanged(nameof(GeneratedMaskContents));
					}

					if (!m_skinMaskOptions.Equals(loadedMask.SkinMaskOptions))
					{
						m_skinMaskOptions = loadedMask.SkinMaskOptions;
						OnPropertyChanged(nameof(SkinMaskOptions));
					}
				}

				return m_handle;
			}

			Log.LogLineAndDebugFail(
				Log.TraceLevel.Error,
				Log.TraceTag.Local_Adjustments,
				"Mask corrupted, regenerating. Path: " + img.LocalAdjustmentsPath + " Image: " + img.FileName + Environment.NewLine + Environment.NewLine +
				$"Requested UUID: {Environment.NewLine}{GUID}{Environment.NewLine}" +
				$"UUIDs in file: {Environment.NewLine}{string.Join(", ", allHandles.Keys)}{Environment.NewLine}{Environment.NewLine}" +
				$"Stack: {Environment.StackTrace}"
			);

			// This is Very Very Bad!!
			// Tracking analytics so that we can look into fixing it.
			UserAnalyticsMonitor.TrackFeature(
				c_maskCorruptedAnalyticsKey + nameof(GetHandle),
				"MissingMaskHandle"
			);

			// Reports the missing mask by image file name before regeneration starts.
			m_maskMissingErrorBroadcaster.PostMaskMissingError(img.FileName);

			// Create a backup of the corrupted file.
			var laPath = img.LocalAdjustmentsPath;
			if (!string.IsNullOrEmpty(laPath))
			{
				TryBackup(laPath);
			}

			// The replacement uses the default clone method and goes through SetHandle, so it is
			// dirty and will be written on the next save.
			m_handle = SetNewEmptyMask(img, default);
			return m_handle;
		}

		/// <summary>
		/// Copies the file to "&lt;path&gt;.bck", or to a free variant of that name picked by
		/// PathHelper. Any exception is logged and swallowed, so a failed backup never stops
		/// regeneration.
		/// </summary>
		private static void TryBackup(string argPath)
		{
			try
			{
				var backupPath = argPath + ".bck";
				backupPath = PathHelper.FindFreeFilename(backupPath);
				File.Copy(argPath, backupPath);
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, "Mask corrupted, copied comask file in :" + backupPath);
			}
			catch (Exception ex)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, "Mask corrupted, copied comask FAILED: " + ex);
			}
		}

		private static Guid CreateGuid()
		{
			return Guid.NewGuid();
		}
		#endregion

		#region Public methods - Modify mask

		public event Action? MaskContentChangedEvent;
		public event Action? SubmasksChangedEvent;

		/// <summary>
		/// Reads the count under the buffer lock, because producers on other threads add to the
		/// list.
		/// </summary>
		public bool HasBufferedDrawingOperations()
		{
			lock (m_bufferedDrawOperationsLock)
			{
				return m_bufferedDrawOperations.Count > 0;
			}
		}

		/// <summary>
		/// Repair masks are left unchanged. On success the generator flag is cleared and the
		/// rasterized handle is installed as a change; a native failure or null result is logged
		/// and the handle stays as it was.
		/// </summary>
		public void RasterizeMask(bool argAffectMainMaskIfNoSubmaskSelected)
		{
			if (IsRepairMask()) return;

			var handle = GetHandle();
			if (handle is not null)
			{
				var res = handle.RasterizeMask(argAffectMainMaskIfNoSubmaskSelected, out var result);

				if (res != IC_Result.resOK || result == null)
				{
					Log.LogLineApplication("RasterizeMask failed: " + ICS_ResultToString(res));
					return;
				}

				if (GeneratedMaskContents != GeneratedMaskContentsType.None)
				{
					GeneratedMaskContents = GeneratedMaskContentsType.None;
				}

				SetHandle(result, false);
			}
		}

		/// <summary>
		/// Returns at once when no handle is available or nothing is buffered. Otherwise it takes
		/// the whole buffer as a snapshot and replays it in order. Each Draw receives the current
		/// handle and returns a new one that feeds the next action. A failed action is logged and
		/// reported to analytics, and the chain continues from the last good handle.
		/// </summary>
		public void PerformBufferedDrawingOperations(ImageCoreImageHandle argImgHandle, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, int argMaskIndexInProcSettings, ref IC_ProcessSettings argIcProcSetts)
		{
			var handle = GetHandle();
			var handleBeforeDrawing = handle;
			if (handle == null) return;

			if (!HasBufferedDrawingOperations()) return;

			List<IMaskDrawingAction> snapshotOfBufferedToRun;
			lock (m_applyingDrawOperationsLock)
			{
				lock (m_bufferedDrawOperationsLock)
				{
					// The swap lets producers keep queuing into a fresh list while this snapshot
					// runs.
					snapshotOfBufferedToRun = m_bufferedDrawOperations;
					m_bufferedDrawOperations = new List<IMaskDrawingAction>();
				}
			}

			// The local function captures handle by reference, so the reassignments inside it
			// carry the final handle back to the code after the call.
			void RunDrawOperations(ref IC_ProcessSettings argProcSetts)
			{
				lock (m_applyingDrawOperationsLock)
				{
					foreach (var drawingAction in snapshotOfBufferedToRun)
					{
						if (drawingAction is UndoGroupingAction undoGroupingAction)
						{
							// Undo grouping actions run their callback inline, in queue order,
							// between the drawing actions around them.
							undoGroupingAction.HandleUndoGrouping();
						}
						else
						{
							var success = drawingAction.Draw(handle, argMaskIndexInProcSettings, ref argProcSetts, argExecuteBlockingDrawingOperation, out var newHandle);

							if (!success || newHandle == null)
							{
								Log.LogLineAndDebugFail(
									"Drawing operation failed when PerformBufferedDrawingOperations" + Environment.NewLine +
									$"Mask Guid: {GUID}" + Environment.NewLine +
									$"Mask handle: {handle}" + Environment.NewLine +
									$"Mask index: {argMaskIndexInProcSettings}" + Environment.NewLine +
									$"Mask type: {m_maskType?.ToString() ?? "NULL"}" + Environment.NewLine +
									$"PathDrawingInProgress: {m_pathDrawingInProgress}" + Environment.NewLine +
									$"Is auto masking: {m_isAutomasking}" + Environment.NewLine +
									$"Is magic brushing: {m_isMagicbrushing}" + Environment.NewLine +
									$"Operation: {drawingAction}" + Environment.NewLine +
									$"Operations buffer: " + Environment.NewLine +
									string.Join(Environment.NewLine, snapshotOfBufferedToRun.Select(op => " - " + op))
								);
								MaskAnalyticsReporter.Instance.TrackBrushingFailedByPerformDrawingOperations(m_maskType, m_pathDrawingInProgress, m_isAutomasking, m_isMagicbrushing, drawingAction);
							}
							else
							{
								handle = newHandle;
							}
						}
					}
				}
			}

			// When any buffered operation carries a dispatcher (only undo grouping actions do), the
			// whole snapshot runs synchronously on that dispatcher; otherwise on the calling thread.
			var invkD = snapshotOfBufferedToRun.OfType<UndoGroupingAction>().FirstOrDefault(x => x.Dispatcher != null)?.Dispatcher;

			if (invkD != null)
			{
				// A ref parameter cannot be captured by a lambda, so the settings are copied in,
				// run on the dispatcher, and copied back.
				var procSetts = argIcProcSetts;
				invkD.Invoke((Delegate)new Action(() => RunDrawOperations(ref procSetts)));
				argIcProcSetts = procSetts;
			}
			else
			{
				RunDrawOperations(ref argIcProcSetts);
			}

			// Set even when every action failed and the handle is unchanged.
			handle.IsDirty = true;

			// A new handle goes through SetHandle, which raises the change events itself; an
			// unchanged handle only raises the content event.
			if (handle != handleBeforeDrawing)
			{
				SetHandle(handle, false);
			}
			else
			{
				MaskContentChangedEvent?.Invoke();
			}
		}

		/// <summary>
		/// Runs on a timer thread. It advances the last point's timestamp by the interval and
		/// re-adds it to the current path; for example 1500 becomes 1600 with the 100 ms interval.
		/// </summary>
		private void AirBrushTimer_Elapsed(object? sender, ElapsedEventArgs e)
		{
			m_airBrushTimer.Value.Stop();

			lock (m_bufferedDrawOperationsLock)
			{
				// If the drawing is complete, we don't want to make additional drawing operations.
				if (m_prevBrushPoint is not { } prevPoint || !prevPoint.AirBrushEnabled) return;

				prevPoint.CoordinateWithTimeStamp.TimeStamp += (int)m_airBrushTimer.Value.Interval;
				m_prevBrushPoint = prevPoint;

				// Appends to the current path with airbrush on, which restarts the timer for the
				// next tick.
				UnsafeAddPointsToDrawPath(new[] { prevPoint.Brush }, new[] { prevPoint.CoordinateWithTimeStamp }, false, true);
			}

			MaskContentChangedEvent?.Invoke();
		}

		/// <summary>
		/// Takes the buffer lock and raises the content event only after points were queued.
		/// </summary>
		public void AddPointsToDrawPath(IC_Brush[] argBrushData, RawCoordinateWithTimeStamp[] argCoordinates, bool argNewPath, bool argAirBrushEnabled)
		{
			// This is pretty common. We need to early out here to prevent unnecessary invocation of MaskContentChangedEvent.
			if (argCoordinates.Length == 0) return;

			lock (m_bufferedDrawOperationsLock)
			{
				UnsafeAddPointsToDrawPath(argBrushData, argCoordinates, argNewPath, argAirBrushEnabled);
			}

			MaskContentChangedEvent?.Invoke();
		}

		/// <summary>
		/// The caller must hold m_bufferedDrawOperationsLock. Brush and coordinate arrays must be
		/// the same length; otherwise it throws ArgumentException. Any running airbrush timer is
		/// stopped first and restarted at the end only when argAirBrushEnabled is true.
		/// </summary>
		private void UnsafeAddPointsToDrawPath(IC_Brush[] argBrushData, RawCoordinateWithTimeStamp[] argCoordinates, bool argNewPath, bool argAirBrushEnabled)
		{
			if (m_airBrushTimer.IsValueCreated)
			{
				m_airBrushTimer.Value?.Stop();
			}

			if (argCoordinates.Length == 0)
			{
				Log.LogLineAndDebugFail("WARNING! No points when drawing mask");
				return;
			}

			if (argCoordinates.Length != argBrushData.Length)
			{
				throw new ArgumentException($"Mismatch of coordinates and brush properties when adding points to draw path. Coordinates count: {argCoordinates.Length} Brush count: {argBrushData.Length}");
			}

			RetainedDrawPath drawPath;
			// A new path always gets its own RetainedDrawPath. Otherwise points join the last
			// queued path when it is last in the queue, or start a continuation path (false) after
			// another kind of action.
			if (argNewPath)
			{
				drawPath = new RetainedDrawPath(true);
				m_bufferedDrawOperations.Add(drawPath);
			}
			else
			{
				var lastOperation = m_bufferedDrawOperations.LastOrDefault();
				// Points after a queued end of path are dropped, because that path is already
				// closed.
				if (lastOperation is EndRetainedDrawPath)
				{
					Log.LogLineAndDebugFail("Cannot draw on a path that has already been ended");
					return;
				}

				if (lastOperation is RetainedDrawPath existingPath)
				{
					drawPath = existingPath;
				}
				else
				{
					drawPath = new RetainedDrawPath(false);
					m_bufferedDrawOperations.Add(drawPath);
				}
			}

			if (argNewPath || m_cachedArbitraryPoint.IsEmpty)
			{
				m_cachedArbitraryPoint = argCoordinates[0].Coordinate;
			}

			if (m_prevBrushPoint is { } previousPoint)
			{
				var previousTimeStamp = previousPoint.CoordinateWithTimeStamp.TimeStamp;
				// Example: previous point at 1000 ms and an incoming batch starting at 900 gives
				// an offset of 100. Every point moves forward by 100, so the batch starts at 1000.
				// The caller's array contents are modified.
				if (argCoordinates[0].TimeStamp < previousTimeStamp)
				{
					var timeStampOffset = previousTimeStamp - argCoordinates[0].TimeStamp;
					for (var i = 0; i < argCoordinates.Length; i++)
					{
						argCoordinates[i].TimeStamp += timeStampOffset;
					}
				}
			}

			drawPath.AddPoints(argBrushData, argCoordinates);
			// Remembers the batch's last brush and point, together with the airbrush flag the
			// timer checks.
			m_prevBrushPoint = new AirBrushPrevious(argBrushData[argBrushData.Length - 1], argCoordinates[argCoordinates.Length - 1], argAirBrushEnabled);

			if (argAirBrushEnabled)
			{
				m_airBrushTimer.Value?.Start();
			}
		}

		/// <summary>
		/// Only queues the gradient. It takes effect at the next PerformBufferedDrawingOperations,
		/// and argErrorCallbackBeginDrawFailed is given to the action for its failures.
		/// </summary>
		public void DrawLinearGradient(RawCoordinate argP1, RawCoordinate argP2, Action<IC_Result> argErrorCallbackBeginDrawFailed, float argMidpoint = .5f)
		{
			var action = new LinearGradientMaskGeneratingDrawingAction(argP1, argP2, argMidpoint, argErrorCallbackBeginDrawFailed);

			lock (m_bufferedDrawOperationsLock)
			{
				m_bufferedDrawOperations.Add(action);
			}

			MaskContentChangedEvent?.Invoke();
		}

		/// <summary>
		/// When submasks exist, reads the selected submask, or submask 0 when none is selected;
		/// otherwise reads the main handle. Returns Empty for a null handle, a non-radial mask, or
		/// missing parameters.
		/// </summary>
		public CoreRadialGradientMask GetRadialMask()
		{
			var h = GetHandle();

			var wi = SelectedSubmaskIndex == -1 ? 0 : SelectedSubmaskIndex;

			if (Submasks.Count() > 0 && Submasks.ElementAt(wi) is not null)
			{
				h = Submasks.ElementAt(wi);
			}

			var handle = h;

			if (handle == null)
			{
				Log.LogLineAndDebugFail("Could not " + nameof(GetRadialMask) + "(), due to mask handle is NULL");
				return CoreRadialGradientMask.Empty;
			}

			if (handle.GetParametricMaskType() != CoreParametricMaskType.RadialGradient)
			{
				Log.LogLineAndDebugFail("Trying to get radial parameters from non radial mask. A check of mask type should be added before invoking this method.");
				return CoreRadialGradientMask.Empty;
			}

			var radialParameters = handle.GetRadialMaskParameters();

			if (radialParameters == null) return CoreRadialGradientMask.Empty;

			return CoreRadialGradientMaskConverter.ConvertFromImageCore(radialParameters.Value);
		}

		/// <summary>
		/// Queues the parameters. The radial shape is set when the buffer is replayed, not now.
		/// </summary>
		public void DrawRadialMask(CoreRadialGradientMask argRadialMask, Action<IC_Result> argErrorCallbackBeginDrawFailed)
		{
			var undrawOperation = new RadialSetMaskGeneratingParameters(CoreRadialGradientMaskConverter.ToImageCore(argRadialMask), argErrorCallbackBeginDrawFailed);

			lock (m_bufferedDrawOperationsLock)
			{
				m_bufferedDrawOperations.Add(undrawOperation);
			}

			MaskContentChangedEvent?.Invoke();
		}
		#endregion

		/// <summary>
		/// Fills a three-float shape for the brush. When the native query fails, it returns false
		/// with the shape [1, 1, -1].
		/// </summary>
		public static bool GetCircularBrushShape(float argSize, float argHardness, float argOpacity, float argFlow, CoreBrushMode argBrushMode, bool argIsAutoMasking, out float[] argShape)
		{
			var imageCoreMode = LocalAdjustmentsTypesTranslator.ConvertToImageCoreBrushMode(argBrushMode, argIsAutoMasking);

			var brush = new IC_Brush
			{
				size = argSize,
				hardness = argHardness,
				opacity = argOpacity,
				flow = argFlow
			};

			if (!GetBrushShape(ref brush, imageCoreMode, out var shapeType, out argShape))
			{
				argShape = [1f, 1f, -1f];
				return false;
			}

			// set the second dot radius to -1 (negative values will create a single dot)
			if (shapeType != 2) argShape[2] = -1.0f;

			return true;
		}

		/// <summary>
		/// Marshals the brush to unmanaged memory. The finally block destroys and frees it even
		/// when the native call throws.
		/// </summary>
		private static bool GetBrushShape(ref IC_Brush argBrush, IC_BrushMode argMode, out int argShapeType, out float[] argShape)
		{
			var brushPtr = argBrush.ToNative();
			argShape = new float[3];
			IC_Result r;
			try
			{
				r = IC_MaskGetBrushShapeTransitional(brushPtr, argMode, IntPtr.Zero, out argShapeType, argShape);
			}
			finally
			{
				Marshal.DestroyStructure<IC_Brush>(brushPtr);
				Marshal.FreeHGlobal(brushPtr);
			}

			return r == IC_Result.resOK;
		}
		#region Public methods - Pan

		/// <summary>
		/// Must be called before Pan or PanSelectedSubmask; otherwise those log and do nothing.
		/// PanDone clears the snapshot.
		/// </summary>
		public void PanStarted()
		{
			m_maskHandleBeforePanning = GetHandle();
		}

		/// <summary>
		/// Moves every non-luma submask. With fewer than two submasks the whole mask moves and the
		/// predicate is not consulted.
		/// </summary>
		public void Pan(RawVector argOffset, RawCoordinate argAbsPoint, ICoreImage argImage)
		{
			PanInternal(argOffset, argAbsPoint, argImage, static (_, submask) => (submask.GetImageCoreMaskType() != IC_MaskType.Luma));
		}

		/// <summary>
		/// When submasks exist and none is selected, the first one is panned. The count comes from
		/// SubmaskNames, which skips null or invalid submasks.
		/// </summary>
		public void PanSelectedSubmask(RawVector argOffset, RawCoordinate argAbsPoint, ICoreImage argImage)
		{
			var submaskCount = SubmaskNames.Count;
			var selectedSubmask = SelectedSubmaskIndex;

			if (submaskCount > 0 && selectedSubmask == -1)
			{
				// Select 0 if not selected
				selectedSubmask = 0;
			}

			PanInternal(argOffset, argAbsPoint, argImage, (submaskIndex, _) => (submaskIndex == selectedSubmask));
		}

		/// <summary>
		/// Offsets are cast to int, which truncates toward zero, so (12.7, -3.2) becomes (12, -3).
		/// With fewer than two submasks the moved clone is installed as a lazy load, which is not
		/// dirtied. Otherwise each chosen submask is moved, keeps its composition, and the list is
		/// rebuilt through ReplaceSubMasks.
		/// </summary>
		private void PanInternal(RawVector argOffset, RawCoordinate argAbsPoint, ICoreImage argImage, Func<int, LocalAdjustmentsMaskHandle, bool> argShouldWePanThisSubmask)
		{
			if (m_maskHandleBeforePanning == null)
			{
				Log.LogLineAndDebugFail("MaskHandleBeforePanning was null when panning.");
				return;
			}

			LocalAdjustmentsMaskHandle? movedHandle = null;

			var submasks = new SubmaskList(m_maskHandleBeforePanning).ToArray();

			if (submasks.Length < 2)
			{
#pragma warning disable CS0618
				movedHandle = m_maskHandleBeforePanning.CloneMove((int)argOffset.Dx, (int)argOffset.Dy);
#pragma warning restore CS0618
				if (movedHandle != null) SetHandle(movedHandle, true);
			}
			else
			{
				for (var i = 0; i < submasks.Length; i++)
				{
					var currentSubmask = submasks[i];

					if (argShouldWePanThisSubmask.Invoke(i, currentSubmask))
					{
#pragma warning disable CS0618
						// If the move returns null, the unmoved submask is used, so its
						// composition is still reapplied.
						var panned = currentSubmask.CloneMove((int)argOffset.Dx, (int)argOffset.Dy) ?? currentSubmask;
#pragma warning restore CS0618
						IC_MaskCompositionGet(currentSubmask, out var currentSubmaskComposition);
						panned = panned.SetCompositionForNewMask(currentSubmaskComposition);
						if (panned != null) submasks[i] = panned;
					}
				}

				ReplaceSubMasks(submasks);
			}

			// Raised on both branches, so the display refreshes even though the single-mask branch
			// installs without SetHandle's events.
			MaskContentChangedEvent?.Invoke();

			var panningInProgress = PanningInProgressEvent;
			panningInProgress?.Invoke(this, new PanningDoneEventArgs(argAbsPoint.X, argAbsPoint.Y, argImage));
		}

		public void PanDone()
		{
			m_maskHandleBeforePanning = null;
		}
		#endregion

		/// <summary>
		/// A missing image handle is logged and the path is not started; the repair variants below
		/// throw instead. Magic-brush state is true for all four magic-brush modes.
		/// </summary>
		public void StartAdjustmentPathDrawing(ICoreImage argImage, CoreBrushMode argBrushMode, bool argIsAutoMasking, bool argIsAirBrushEnabled, Action<IC_Result>? argErrorCallbackBeginDrawFailed = null)
		{
			var handle = argImage?.Handle?.Handle;

			if (handle == null)
			{
				Log.LogLineAndDebugFail($"Error: Image handle is NULL when {nameof(StartAdjustmentPathDrawing)}");
				return;
			}

			var imageCoreBrushMode = LocalAdjustmentsTypesTranslator.ConvertToImageCoreBrushMode(argBrushMode, argIsAutoMasking);

			var beginDrawPathAction = new BeginRetainedDrawPath(handle, imageCoreBrushMode, argIsAirBrushEnabled, argErrorCallbackBeginDrawFailed);
			var magicMask = argBrushMode == CoreBrushMode.MagicBrush || argBrushMode == CoreBrushMode.MagicBrushAdd || argBrushMode == CoreBrushMode.MagicBrushASub || argBrushMode == CoreBrushMode.MagicBrushDSub;

			StartPathDrawing(
				argBeginPathAction: beginDrawPathAction,
				argIsAutomasking: argIsAutoMasking,
				argIsMagicBrushing: magicMask,
				argUpdateMode: MaskArrowUpdateMode.Off
			);
		}

		/// <summary>
		/// Throws when the image has no native handle. argIsNeverDisplayMask chooses
		/// ClearMaskThenRefresh over AlwaysDisplayMask for the arrow update queued before the path.
		/// </summary>
		public void StartAutoHealPathDrawing(ICoreImage argImage, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, Action<IC_Result>? argErrorCallbackBeginDrawFailed = null)
		{
			var handle = argImage.Handle?.Handle;

			if (handle == null)
			{
				throw new NullReferenceException($"Error: Image handle is NULL when {nameof(StartAutoHealPathDrawing)}");
			}

			var responsibleForDrawingThisControl = new BeginRepairRetainedDrawPathFactory();
			var beginDrawPathAction = responsibleForDrawingThisControl.CreateAutoHeal(
				argImageHandle: handle,
				argAirBrushEnabled: argIsAirBrushEnabled,
				argErrorCallbackBeginDrawFailed: argErrorCallbackBeginDrawFailed
			);

			StartPathDrawing(
				argBeginPathAction: beginDrawPathAction,
				argIsAutomasking: false,
				argIsMagicBrushing: false,
				argUpdateMode: argIsNeverDisplayMask ? MaskArrowUpdateMode.ClearMaskThenRefresh : MaskArrowUpdateMode.AlwaysDisplayMask
			);
		}

		/// <summary>
		/// Both points must be non-empty; otherwise ArgumentException is thrown. Throws
		/// NullReferenceException when the image has no native handle.
		/// </summary>
		public void StartManualPathDrawingUsingNewArrow(ICoreImage argImage,
														ManualRepairMode argManualRepairMode,
														RawCoordinate argSourcePoint,
														RawCoordinate argTargetPoint,
														bool argIsAirBrushEnabled,
														bool argIsNeverDisplayMask,
														Action<MaskArrow>? argCallbackArrowCreated = null,
														Action<IC_Result>? argErrorCallbackBeginDrawFailed = null)
		{
			var handle = argImage.Handle?.Handle;

			if (handle == null)
			{
				throw new NullReferenceException($"Error: Image handle is NULL when {nameof(StartManualPathDrawingUsingNewArrow)}");
			}

			if (argSourcePoint.IsEmpty || argTargetPoint.IsEmpty)
			{
				throw new ArgumentException($"Error: neither source nor target point can be empty when {nameof(StartManualPathDrawingUsingNewArrow)}. Source: {argSourcePoint} Target: {argTargetPoint}");
			}

			// Called only so that the mask handle is loaded and cached; the return value is not
			// used.
			GetHandle();

			var responsibleForDrawingThisControl = new BeginRepairRetainedDrawPathFactory();
			var beginDrawPathAction = responsibleForDrawingThisControl.CreateManualUsingNewArrow(
				argImageHandle: handle,
				argManualRepairMode: argManualRepairMode,
				argSourcePoint: argSourcePoint,
				argTargetPoint: argTargetPoint,
				argAirBrushEnabled: argIsAirBrushEnabled,
				argCallbackArrowCreated: argCallbackArrowCreated,
				argErrorCallbackBeginDrawFailed: argErrorCallbackBeginDrawFailed
			);

			StartPathDrawing(
				argBeginPathAction: beginDrawPathAction,
				argIsAutomasking: false,
				argIsMagicBrushing: false,
				argUpdateMode: argIsNeverDisplayMask ? MaskArrowUpdateMode.ClearMaskThenRefresh : MaskArrowUpdateMode.AlwaysDisplayMask
			);
		}

		/// <summary>
		/// Reuses the arrow identified by argArrowId. The null-handle and update-mode rules match
		/// StartManualPathDrawingUsingNewArrow.
		/// </summary>
		public void StartManualPathDrawingUsingExistingArrow(ICoreImage argImage,
			ManualRepairMode argManualRepairMode,
			MaskArrowId argArrowId,
			bool argIsAirBrushEnabled,
			bool argIsNeverDisplayMask,
			Action<IC_Result>? argErrorCallbackBeginDrawFailed = null)
		{
			var handle = argImage.Handle?.Handle;

			if (handle == null)
			{
				throw new NullReferenceException($"Error: Image handle is NULL when {nameof(StartManualPathDrawingUsingExistingArrow)}");
			}

			var responsibleForDrawingThisControl = new BeginRepairRetainedDrawPathFactory();
			var beginDrawPathAction = responsibleForDrawingThisControl.CreateManualUsingExistingArrow(
				argImageHandle: handle,
				argManualRepairMode: argManualRepairMode,
				argArrowId: argArrowId,
				argAirBrushEnabled: argIsAirBrushEnabled,
				argErrorCallbackBeginDrawFailed: argErrorCallbackBeginDrawFailed
			);

			StartPathDrawing(
				argBeginPathAction: beginDrawPathAction,
				argIsAutomasking: false,
				argIsMagicBrushing: false,
				argUpdateMode: argIsNeverDisplayMask ? MaskArrowUpdateMode.ClearMaskThenRefresh : MaskArrowUpdateMode.AlwaysDisplayMask
			);
		}

		/// <summary>
		/// Uses the erase-specific arrow update modes, EraseRepair or
		/// EraseRepairClearMaskThenRefresh.
		/// </summary>
		public void StartEraseRepairPathDrawing(ICoreImage argImage, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, Action<IC_Result>? argErrorCallbackBeginDrawFailed = null)
		{
			var handle = argImage.Handle?.Handle;

			if (handle == null)
			{
				throw new NullReferenceException($"Error: Image handle is NULL when {nameof(StartEraseRepairPathDrawing)}");
			}

			var responsibleForDrawingThisControl = new BeginRepairRetainedDrawPathFactory();
			var beginDrawPathAction = responsibleForDrawingThisControl.CreateForErase(
				argImageHandle: handle,
				argAirBrushEnabled: argIsAirBrushEnabled,
				argErrorCallbackBeginDrawFailed: argErrorCallbackBeginDrawFailed
			);

			StartPathDrawing(
				argBeginPathAction: beginDrawPathAction,
				argIsAutomasking: false,
				argIsMagicBrushing: false,
				argUpdateMode: argIsNeverDisplayMask ? MaskArrowUpdateMode.EraseRepairClearMaskThenRefresh : MaskArrowUpdateMode.EraseRepair
			);
		}

		/// <summary>
		/// For repair masks the arrow update is queued before the begin action, so replay runs the
		/// update first. The flags and the begin action are set together under the buffer lock.
		/// </summary>
		private void StartPathDrawing(IMaskDrawingAction argBeginPathAction, bool argIsAutomasking, bool argIsMagicBrushing, MaskArrowUpdateMode argUpdateMode)
		{
			if (m_pathDrawingInProgress)
			{
				Log.LogLineAndDebugFail("Warning: Trying to start path drawing when last path drawing has not been finished. Forcing end of path drawing.");
				EndPathDrawing();
			}

			if (IsRepairMask()) UpdateArrowsBuffered(argUpdateMode);

			lock (m_bufferedDrawOperationsLock)
			{
				m_pathDrawingInProgress = true;
				m_isAutomasking = argIsAutomasking;
				m_isMagicbrushing = argIsMagicBrushing;
				m_bufferedDrawOperations.Add(argBeginPathAction);
			}
		}

		public bool IsDrawingInProgress => m_pathDrawingInProgress;

		/// <summary>
		/// The timer is stopped before the lock is taken. A second call returns early because the
		/// flag is already cleared. The end action gets the magic-brush blocking message when magic
		/// brushing, otherwise the auto-mask one.
		/// </summary>
		public void EndPathDrawing()
		{
			if (m_airBrushTimer.IsValueCreated)
			{
				m_airBrushTimer.Value?.Stop();
			}

			lock (m_bufferedDrawOperationsLock)
			{
				if (!m_pathDrawingInProgress) return;

				m_pathDrawingInProgress = false;
				m_prevBrushPoint = null;

				var executeBlockingDrawOperationParameters = m_isMagicbrushing ? s_magicBrushDrawOperationParameters : s_autoMaskDrawOperationParameters;

				var endDrawOperation = new EndRetainedDrawPath(
					m_isAutomasking,
					m_isMagicbrushing,
					executeBlockingDrawOperationParameters
				);

				m_bufferedDrawOperations.Add(endDrawOperation);
				m_isAutomasking = false;
				m_isMagicbrushing = false;
			}

			MaskContentChangedEvent?.Invoke();

			// Repair masks queue an arrow refresh in Off mode after the end action.
			if (IsRepairMask()) UpdateArrowsBuffered(MaskArrowUpdateMode.Off);
		}

		internal bool TryGetArrow(MaskArrowId argArrowId, [MaybeNullWhen(false)] out MaskArrow argArrow)
		{
			var handle = GetHandle();

			if (handle == null)
			{
				Log.LogLineAndDebugFail("Mask handle was null when " + nameof(TryGetArrow));
				argArrow = null;
				return false;
			}

			return MaskArrowOperations.TryGetArrow(handle, argArrowId, out argArrow);
		}

		/// <summary>
		/// Final moves use SetArrowWithSetPosition; intermediate drag moves use
		/// SetArrowToPathEndpoint. Nothing is queued when the handle or the arrow cannot be found.
		/// </summary>
		internal void MoveSourceOfArrow(MaskArrowId argCurrentlyDraggedArrow, RawCoordinate argNewSourceCoordinate, bool argIsFinal)
		{
			var setPositionMode = argIsFinal
				? MaskArrowSetPositionMode.SetArrowWithSetPosition
				: MaskArrowSetPositionMode.SetArrowToPathEndpoint;

			var handle = GetHandle();
			if (handle != null && MaskArrowOperations.TryGetArrow(handle, argCurrentlyDraggedArrow, out var argArrow))
			{
				var action = new UpdateMaskArrowSourceAction(argArrow, argNewSourceCoordinate, setPositionMode);

				lock (m_bufferedDrawOperationsLock)
				{
					m_bufferedDrawOperations.Add(action);
				}

				MaskContentChangedEvent?.Invoke();
			}
		}

		/// <summary>
		/// Only Clone and Heal masks get an arrow update, with the matching blocking message; other
		/// types are logged and skipped. Throws when the parent image has no native handle.
		/// </summary>
		internal void UpdateArrowsBuffered(MaskArrowUpdateMode argUpdateMode)
		{
			var handle = m_parentVariant?.CoreImage?.Handle?.Handle;

			if (handle == null)
			{
				throw new NullReferenceException("Image handle was null when " + nameof(UpdateArrowsBuffered) + ". This should never be possible as an image and variant should always be present to reach this point.");
			}

			if (!TryGetMaskType(out var maskType))
			{
				Log.LogLineAndDebugFail("UpdateArrowsBuffered failed, TryGetMaskType returned false.");
				return;
			}

			ExecuteBlockingDrawOperationParameters executeBlockingDrawOperationParameters;
			switch (maskType)
			{
				case CoreCloneMethod.Clone:
					executeBlockingDrawOperationParameters = s_updateCloneArrowsDrawOperationParameters;
					break;
				case CoreCloneMethod.Heal:
					executeBlockingDrawOperationParameters = s_updateHealArrowsDrawOperationParameters;
					break;
				default:
					Log.LogLineAndDebugFail("UpdateArrowsBuffered called on mask of type " + maskType + ".");
					return;
			}

			lock (m_bufferedDrawOperationsLock)
			{
				var action = new UpdateArrowsMaskDrawingAction(handle, argUpdateMode, executeBlockingDrawOperationParameters);
				m_bufferedDrawOperations.Add(action);
			}
		}

		#region Public methods - Generate mask

		internal void Invert()
		{
			// Wraps the native invert as a handle-to-handle function and installs the result
			// through SetNewMask.
			SetNewMask(m => (IC_MaskInvert(m, out var newCaret), newCaret), false);
		}

		internal void Fill()
		{
			// Parametric masks are refused and must be rasterized first.
			if (IsParametricMask())
			{
				Log.LogLineAndDebugFail("Cannot fill on a parametric layer. Layer should be rasterized before invoking this method.");
				return;
			}

			// We do not want to affect the entire mask if user has not chosen a submask to work with
			SetNewMask(m => (IC_MaskFill(m, out var newCaret), newCaret), false);
		}

		/// <summary>
		/// Sets the mask to the uniform density argDensity through IC_MaskHomogenize.
		/// </summary>
		public bool Fill(float argDensity)
		{
			return SetNewMask(m => (IC_MaskHomogenize(m, out var newCaret, argDensity), newCaret));
		}

		/// <summary>
		/// Resets the arbitrary point and strips arrows before clearing. The generator flag is
		/// cleared only on success and when argResetGeneratedMaskContentsFlag is true. The true
		/// passed to SetNewMask lets the main mask be cleared when no submask is selected.
		/// </summary>
		public bool Clear(bool argResetGeneratedMaskContentsFlag = true)
		{
			m_cachedArbitraryPoint = RawCoordinate.Empty;
			var getHandleResult = GetHandle();
			if (getHandleResult == null)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataCore, "Clear() failed getting mask handle at stack: " + Environment.StackTrace);
				return false;
			}

			// If a clear is performed the overall mask may shrink to match the maximum extent of submask(s). Thus arrows needs to be removed to not end up out of sync.
			m_handle = MaskArrowOperations.ClearArrows(getHandleResult);

			var success = SetNewMask(m =>
			{
				// The cover type is read before clearing and written onto the cleared handle, so a
				// repair mask keeps its type. A failed clear returns its result with the unusable
				// handle, and SetNewMask then reports failure.
				IC_MaskCoverGetType(m, out var maskType);
				var res = IC_MaskClear(m, out var newCaret);

				if (res != IC_Result.resOK)
				{
					Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataCore, nameof(Clear) + "()"
																			+ " failed with : " + ICS_ResultToString(res)
																			+ " when " + nameof(IC_MaskClear) + "()"
																			+ " Mask handle: " + m
																			+ " Mask type: " + maskType
																			+ " at stack: " + Environment.StackTrace);
					return (res, newCaret);
				}

				return (IC_MaskCoverSetType(newCaret, out var result, maskType), result);
			}, true);

			if (argResetGeneratedMaskContentsFlag && success)
			{
				ClearGeneratedMaskContentsTypeFlag();
			}

			return success;
		}

		/// <summary>
		/// Adapts the tuple-returning function to the out-parameter delegate that
		/// PerformOperationOnMainMask expects. A non-OK result or a null handle is logged and
		/// returns false without changing the mask.
		/// </summary>
		private bool SetNewMask(Func<LocalAdjustmentsMaskHandle, (IC_Result, LocalAdjustmentsMaskHandle?)> argMask2MaskFunc, bool argAffectMainMaskIfNoSubmaskSelected = false)
		{
			IC_Result operationOnMainMask(LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput)
			{
				var r = argMask2MaskFunc(argInput);
				argOutput = r.Item2!;
				return r.Item1;
			}

			var handle = GetHandle();
			if (handle is null)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataCore, nameof(SetNewMask) + " failed because the mask handle is null at stack: " + Environment.StackTrace);
				return false;
			}


			var res = handle.PerformOperationOnMainMask(
				argOperationNameForLogging: nameof(SetNewMask),
				out var newCaret,
				argFunc: operationOnMainMask,
				argAffectMainMaskIfNoSubmaskSelected: argAffectMainMaskIfNoSubmaskSelected
			);

			if (res != IC_Result.resOK || newCaret == null)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataCore, nameof(SetNewMask) + " failed with : " + ICS_ResultToString(res) + " at stack: " + Environment.StackTrace);
				return false;
			}

			// Marked dirty before install, then installed through SetHandle, which also raises the
			// change events.
			newCaret.IsDirty = true;
			SetHandle(newCaret, false);
			return true;
		}

		/// <summary>
		/// Clones first, so the immutable mask does not share the live handle.
		/// </summary>
		internal ImmutableLocalAdjustmentsMask CloneAsImmutable()
		{
			return Clone().GetAsImmutableMask();
		}

		/// <summary>
		/// A clone must be made when drawing into it, so that doesn't replace the version used for showing the mask on screen. This clone can be used to
		/// disconnect the underlying memory so that when the mask is drawn to, the original is intact.
		/// </summary>
		internal ClonedLocalAdjustmentsMask Clone([CallerMemberName] string? argCaller = null)
		{
			var newMask = new LocalAdjustmentsMask(GUID, MaskMissingErrorBroadcaster.DefaultInstance, m_maskMemoryControl);
			var handle = GetHandle();
			if (handle == null)
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataCore, $"Could not get handle when cloning mask. Caller: {argCaller} MaskType: {m_maskType}");
				MaskAnalyticsReporter.Instance.TrackEditFailedByCloneHandleWasNull(argCaller, m_maskType);
			}
			else
			{
#pragma warning disable CS0618
				var newClone = handle.Clone();
#pragma warning restore CS0618
				if (newClone == null)
				{
					Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataCore, $"Cloned handle was null when cloning mask. Caller: {argCaller} MaskType: {m_maskType}");
					MaskAnalyticsReporter.Instance.TrackEditFailedByCloneFailed(argCaller, m_maskType);
				}
				else if (newClone.IsInvalid)
				{
					Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataCore, $"Cloned handled was invalid when cloning mask. Caller: {argCaller} MaskType: {m_maskType}");
					MaskAnalyticsReporter.Instance.TrackEditFailedByCloneInvalid(argCaller, m_maskType);
				}

				if (newClone != null) newMask.SetHandle(newClone, false);
			}

			return new ClonedLocalAdjustmentsMask(newMask, m_pathDrawingInProgress);
		}

		/// <summary>
		/// Returns Empty until a path has been drawn, and again after Clear.
		/// </summary>
		public RawCoordinate GetArbitraryPointInMask()
		{
			return m_cachedArbitraryPoint;
		}

		#endregion

		#region Feather Logic

		/// <summary>
		/// Result of the latest FeatherPreview; ApplyFeatherMask installs it when set.
		/// </summary>
		private LocalAdjustmentsMaskHandle? m_maskHandleAfterFeather;

		internal LocalAdjustmentsMaskHandle? GetOriginalMaskHandleFromBeforeFeather() => m_originalMaskHandleBeforeFeather;

		/// <summary>
		/// Rasterized copy of the pre-feather state. Each preview feathers from this copy, so
		/// changing the radius does not stack blurs.
		/// </summary>
		internal LocalAdjustmentsMaskHandle? m_rasterizedMaskHandleBeforeFeather;
		/// <summary>
		/// Clone taken before feathering. CancelFeather restores it, and
		/// GetOriginalMaskHandleFromBeforeFeather exposes it for undo.
		/// </summary>
		private LocalAdjustmentsMaskHandle? m_originalMaskHandleBeforeFeather;

		/// <summary>
		/// Ends a feather session by dropping all three session handles.
		/// </summary>
		internal void ResetMasksPreview()
		{
			m_maskHandleAfterFeather = null;
			m_rasterizedMaskHandleBeforeFeather = null;
			m_originalMaskHandleBeforeFeather = null;
		}

		/// <summary>
		/// Starts a feather session and needs an empty draw buffer. The expected order is this
		/// call, any number of FeatherPreview calls, then ApplyFeatherMask or CancelFeather.
		/// Returns false when the clone or its rasterization fails.
		/// </summary>
		public bool CreateFeatherMaskUndo()
		{
			if (HasBufferedDrawingOperations())
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataCore, "Drawing buffer has to be empty before cloning mask handle. Call PerformBufferedDrawingOperations(). Note: It is accepable to have an ongoing draw path in progress though.");
				return false;
			}

			var orgHandle = GetHandle();
			if (orgHandle is null)
			{
				Log.LogLineAndDebugFail($"Handle was NULL when {nameof(CreateFeatherMaskUndo)}. Guid: {GUID}");
				return false;
			}


#pragma warning disable CS0618
			// Cloning to be able to undo back to the state that the orgMask has
			m_originalMaskHandleBeforeFeather = orgHandle.CloneWithLogging(nameof(CreateFeatherMaskUndo));

			if (m_originalMaskHandleBeforeFeather is null || m_originalMaskHandleBeforeFeather.RasterizeMask(false, out m_rasterizedMaskHandleBeforeFeather) != IC_Result.resOK)
			{
				Log.LogLineAndDebugFail($"Failed to rasterize mask for feathering. Guid: {GUID} Mask handle: {orgHandle}");
				return false;
			}
#pragma warning restore CS0618
			
			return true;
		}

		/// <summary>
		/// Installs the last preview when one exists, ends interactive mode and clears the session.
		/// Without a preview it feathers the current handle at argRadius.
		/// </summary>
		public bool ApplyFeatherMask(ICoreImage argOwningImage, float argRadius)
		{
			if (m_maskHandleAfterFeather != null)
			{
				SetHandle(m_maskHandleAfterFeather, false);

				if (!MaskCoverFunc.EndMaskInteractiveModeIfNeeded(argOwningImage, m_maskHandleAfterFeather))
				{
					Log.LogLineAndDebugFail("Warning: Could not end mask interactive mode when " + nameof(ApplyFeatherMask));
				}

				// We should be done with this one now
				ResetMasksPreview();
			}
			else if (!ApplyFeatherMaskRedoAction(argOwningImage, argRadius))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Feathers the current handle and installs the result. Failing to end interactive mode is
		/// only logged and still returns true.
		/// </summary>
		public bool ApplyFeatherMaskRedoAction(ICoreImage argOwningImage, float argRadius)
		{
			var maskHandle = GetHandle();

			if (maskHandle == null)
			{
				Log.LogLineAndDebugFail("Error: Could not " + nameof(ApplyFeatherMaskRedoAction) + " because mask handle is NULL");
				return false;
			}

			var maskAfterFeather = FeatherMaskOperation(argRadius, maskHandle);

			if (maskAfterFeather == null)
			{
				Log.LogLineAndDebugFail("Error: Could not " + nameof(ApplyFeatherMaskRedoAction) + " because " + nameof(FeatherMaskOperation) + " return NULL as mask handle");
				return false;
			}

			SetHandle(maskAfterFeather, false);

			if (!MaskCoverFunc.EndMaskInteractiveModeIfNeeded(argOwningImage, maskAfterFeather))
			{
				Log.LogLineAndDebugFail("Warning: Could not end mask interactive mode when " + nameof(ApplyFeatherMaskRedoAction));
			}

			return true;
		}

		/// <summary>
		/// Returns false when no session was started. If cancelled, the previous preview stays in
		/// m_maskHandleAfterFeather, because the assignment never happens.
		/// </summary>
		public bool FeatherPreview(float argRadius)
		{
			if (m_rasterizedMaskHandleBeforeFeather is null)
			{
				return false;
			}

			try
			{
				m_maskHandleAfterFeather = FeatherMaskOperation(argRadius, m_rasterizedMaskHandleBeforeFeather);

				if (m_maskHandleAfterFeather == null)
				{
					Log.LogLineAndDebugFail("Error: Could not " + nameof(FeatherPreview) + " because " + nameof(FeatherMaskOperation) + " return NULL as mask handle");
					return false;
				}

				SetHandle(m_maskHandleAfterFeather, false);
				return true;
			}
			catch (OperationCanceledException)
			{
				// Feather was canceled while trying to execute
				return false;
			}
		}

		/// <summary>
		/// Installs the given handle as a change. A null handle returns false and changes nothing.
		/// </summary>
		public bool UndoFeatherMask(ICoreImage argOwningImage, LocalAdjustmentsMaskHandle? argOriginalHandle)
		{
			if (argOriginalHandle is null)
			{
				return false;
			}

			SetHandle(argOriginalHandle, false);

			if (!MaskCoverFunc.EndMaskInteractiveModeIfNeeded(argOwningImage, argOriginalHandle))
			{
				Log.LogLineAndDebugFail("Warning: Could not update heal cover parameters when " + nameof(UndoFeatherMask));
			}

			return true;
		}

		/// <summary>
		/// Restores the pre-feather clone but leaves the session fields set; ResetMasksPreview
		/// clears them.
		/// </summary>
		public bool CancelFeather()
		{
			if (m_originalMaskHandleBeforeFeather != null)
			{
				SetHandle(m_originalMaskHandleBeforeFeather, false);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a new feathered handle without installing it. Parametric masks are rasterized
		/// first, and argMaskHandle is reassigned to the rasterized copy. Feathering targets the
		/// selected submask only, because the main-mask flag is false.
		/// </summary>
		public LocalAdjustmentsMaskHandle? FeatherMaskOperation(float argRadius, LocalAdjustmentsMaskHandle? argMaskHandle)
		{
			if (argMaskHandle == null)
			{
				return null;
			}
			
			IC_Result doFeather(LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput)
			{
				return IC_MaskFeather(argInput, out argOutput, argRadius);
			}

			if (argMaskHandle.IsParametricMask())
			{
				// Rasterize the parametric mask so it can be feathered
				var rrResult = argMaskHandle.RasterizeMask(false, out argMaskHandle);

				if (rrResult != IC_Result.resOK || argMaskHandle is null)
				{
					Log.LogLineAndDebugFail("Couldn't rasterize mask for feather: " + ICS_ResultToString(rrResult));
					return null;
				}
			}
			
			var res = argMaskHandle.PerformOperationOnMainMask(
				argOperationNameForLogging: nameof(FeatherMaskOperation),
				out var newCaret,
				argFunc: doFeather,
				argAffectMainMaskIfNoSubmaskSelected: false
			);

			if (res != IC_Result.resOK || newCaret == null)
			{
				Log.LogLineAndDebugFail("Couldn't feather mask handle: " + ICS_ResultToString(res));
				return null;
			}

			// We want to make sure that "is dirty" is set to false, since this should be used as a preview only
			newCaret.IsDirty = false;

			return newCaret;
		}

		#endregion

		/// <summary>
		/// With no submasks, the handle to work on (or the main handle) becomes the first submask.
		/// It is named from the layer Name, or from the next generated name when the layer was
		/// renamed. The new luma submask is enabled at full opacity with argBlendMode, named, and
		/// tagged with a fresh GUID. Native exceptions are logged and swallowed; only a missing
		/// handle returns resInvalidParameter.
		/// </summary>
		public IC_Result CreateLumaMask(ImageCoreImageHandle argImageHandle, IC_MaskRangeParametersLuma argMaskParameters, int argSelectedLocalAdjustmentIndex, IC_CompositeMaskBlendMode argBlendMode, ref IC_ProcessSettings argProcessingSettings, bool argWasLayerRenamed, out LocalAdjustmentsMaskHandle? argCreatedLumaHandle)
		{
			argCreatedLumaHandle = null;
			try
			{
				// Taken before any change, so an empty list stays empty until the first mask is
				// added below.
				var submasks = Submasks.ToList();

				var mainMaskHandle = GetHandle();
				if (mainMaskHandle == null)
				{
					Log.LogLineAndDebugFail("Error: " + nameof(CreateLumaMask) + " failing because the mask handle could not be retrieved");
					return IC_Result.resInvalidParameter;
				}

				// Without submasks the current mask becomes the first submask
				if (!Submasks.Any())
				{
					var firstMask = Submasks.HandleToWorkOn ?? mainMaskHandle;
					
					submasks.Add(firstMask);
					var firstName = argWasLayerRenamed ? LayerNaming.NextSubmaskName(GetSubmaskType(mainMaskHandle), SubmaskNames) : Name;
					SetHandleMetadata(firstMask, firstName, GeneratedMaskContents, SkinMaskOptions);
				}

				var lumaHandle = mainMaskHandle.CreateLumaMask(
					argImageHandle,
					argMaskParameters,
					argSelectedLocalAdjustmentIndex,
					ref argProcessingSettings);

				var composition = new IC_MaskCompositionParameters
				{
					BlendMode = argBlendMode,
					Enable = true,
					Opacity = 1.0f,
					UserFlags = 0
				};
				
				lumaHandle = lumaHandle.SetCompositionForNewMask(composition);
				
				submasks.Add(lumaHandle);

				var lumaName = LayerNaming.NextSubmaskName(Submask.Luma, SubmaskNames);
				SetHandleMetadata(lumaHandle, lumaName, GeneratedMaskContentsType.None, default);

				// Assign a GUID to the luma mask, to enable matching it later
				LocalAdjustmentsMaskHandleMetadataHelper.SetGuidInfo(lumaHandle, CreateGuid());

				argCreatedLumaHandle = lumaHandle;

				ReplaceSubMasks(submasks);
			}
			catch (IcException ex)
			{
				Log.LogExceptionAndDebugFail(ex, Log.TraceLevel.Error, 0, "Unexpected error. ");
			}

			return IC_Result.resOK;
		}

		/// <summary>
		/// Rebuilds the luma submask whose GUID matches argGuid with new range parameters. It keeps
		/// that submask's composition and name, falling back to the localized luma name, and the
		/// GUID. With no submasks it returns resOK without doing anything.
		/// </summary>
		public IC_Result UpdateLumaMask(ImageCoreImageHandle argImageHandle, IC_MaskRangeParametersLuma argMaskParameters, int argSelectedLocalAdjustmentIndex, ref IC_ProcessSettings argProcessingSettings, Guid argGuid)
		{
			try
			{
				var submasks = Submasks.ToList();

				var mainMaskHandle = GetHandle();
				if (mainMaskHandle == null)
				{
					Log.LogLineAndDebugFail("Error: " + nameof(UpdateLumaMask) + " failing because the mask handle could not be retrieved");
					return IC_Result.resInvalidParameter;
				}

				// With no submasks we will create new luma. Thus, no need for updating luma mask.
				if (!Submasks.Any())
				{
					return IC_Result.resOK;
				}

				// Find all luma masks
				var lumaMasks = submasks.Where(sm => sm.GetImageCoreMaskType() == IC_MaskType.Luma).ToList();

				// GUIDs of all luma submasks, collected before replacement. Each match writes the
				// next unused one back onto the replaced handle.
				var allOriginalGuids = new List<Guid>();

				foreach (var luma in lumaMasks)
				{
					if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetGuidInfo(luma, out var lumaMaskGuid))
					{
						allOriginalGuids.Add(lumaMaskGuid);
					}
				}

				var icGuidIndex = 0;

				// Find the luma mask with the same GUID as the luma mask being edited
				foreach (var luma in lumaMasks)
				{
					LocalAdjustmentsMaskHandleMetadataHelper.TryGetGuidInfo(luma, out var maskGuid);
					if (argGuid.Equals(maskGuid))
					{
						// Replace the luma mask 
						var indexInArray = submasks.IndexOf(luma);

						LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(luma, "SubmaskName", out string? submaskName);

						var newLumaHandle = mainMaskHandle.CreateLumaMask(
							argImageHandle,
							argMaskParameters,
							argSelectedLocalAdjustmentIndex,
							ref argProcessingSettings);

						IC_MaskCompositionGet(luma, out var currentLumaComposition);

						// Have to set the blend mode and other parameters to the new mask.
						newLumaHandle = newLumaHandle.SetCompositionForNewMask(currentLumaComposition);

						submasks[indexInArray] = newLumaHandle;

						SetHandleMetadata(newLumaHandle, submaskName ?? Localize.SUBMASK_LUMA_NO_INDEX, GeneratedMaskContentsType.None, default);

						// Reaaply guid
						LocalAdjustmentsMaskHandleMetadataHelper.SetGuidInfo(newLumaHandle, argGuid);

						// Re-apply the original guid on the original luma mask
						if (icGuidIndex < allOriginalGuids.Count)
						{
							LocalAdjustmentsMaskHandleMetadataHelper.SetGuidInfo(luma, allOriginalGuids[icGuidIndex]);
							icGuidIndex++;
						}
					}
				}

				// Runs even when no GUID matched, which rebuilds the composite from the unchanged
				// list.
				ReplaceSubMasks(submasks);
			}
			catch (IcException ex)
			{
				Log.LogExceptionAndDebugFail(ex, Log.TraceLevel.Error, 0, "Unexpected error. ");
			}

			return IC_Result.resOK;
		}

		/// <summary>
		/// Writes all three keys, overwriting whatever was stored. A null handle is ignored.
		/// </summary>
		public static void SetHandleMetadata(LocalAdjustmentsMaskHandle argHandle, string argName, GeneratedMaskContentsType argGeneratedMaskContentsType = GeneratedMaskContentsType.None, SkinMaskType argSkinMaskType = default)
		{
			if (argHandle == null) return;

			LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argHandle, "SubmaskName", argName);
			LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argHandle, "MaskGenerator", argGeneratedMaskContentsType);
			LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(argHandle, "SkinOptions", argSkinMaskType);
		}

		/// <summary>
		/// This method should be used only when the submask order have changed.
		/// Changed submask list order should only be assumed, if replacement submask and affected submasks have the same submask name as the old submask(s).
		/// </summary>
		/// <param name="argSubmasks"></param>
		/// <summary>
		/// Takes the luminosity submasks out of the mask; the other submasks stay.
		/// </summary>
		public void RemoveLumaMask()
		{
			// No-op when no submask is luma. Otherwise the remaining submasks are rebuilt; a
			// single one left becomes the whole mask.
			var submasks = Submasks.ToList();
			if (!submasks.Any(sm => sm.GetImageCoreMaskType() == IC_MaskType.Luma))
			{
				return;
			}
			ReplaceSubMasks(submasks.Where(sm => sm.GetImageCoreMaskType() != IC_MaskType.Luma).ToList());
		}

		/// <summary>
		/// A single submask becomes the whole mask, taking its generator and skin values from its
		/// own metadata. More submasks are combined by native build, which throws IcException on
		/// error. The composite is installed with main-level generator None and default skin, while
		/// each submask keeps its own metadata.
		/// </summary>
		public void ReplaceSubMasks(IReadOnlyList<LocalAdjustmentsMaskHandle> argSubmasks)
		{
			if (argSubmasks.Count == 1)
			{
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argSubmasks[0], "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argSubmasks[0], "SkinOptions", out SkinMaskType skinMaskType);
				SetHandle(argSubmasks[0], false, generatedMaskContentsType, skinMaskType);
				return;
			}

			var icResult = IC_MaskCompositeBuild(argSubmasks.ToArray(), out var newCaret);
			IcException.ThrowOnError(icResult, nameof(IC_MaskCompositeBuild), nameof(ReplaceSubMasks));

			if (newCaret != null)
			{
				SetHandle(newCaret, false, GeneratedMaskContentsType.None, default);
			}
		}

		/// <summary>
		/// argSubmaskIndex is in Submasks order, which is the reverse of SubmaskNames. Blank names
		/// and out-of-range indexes are logged and return false. On success the composite is
		/// rebuilt so the new handle holds the name, and both list properties are announced.
		/// </summary>
		public bool RenameSubmask(int argSubmaskIndex, string argNewName)
		{
			if (string.IsNullOrWhiteSpace(argNewName))
			{
				Log.LogLineAndDebugFail("Warning: RenameSubmask called with an empty name. The submask will not be renamed.");
				return false;
			}

			var submasks = Submasks.ToArray();

			if (argSubmaskIndex < 0 || argSubmaskIndex >= submasks.Length)
			{
				Log.LogLineAndDebugFail($"Error: {nameof(RenameSubmask)} called with an invalid index: {argSubmaskIndex}.");
				return false;
			}

			var submask = submasks[argSubmaskIndex];
			var toReturn = LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(submask, "SubmaskName", argNewName);

			if (toReturn)
			{
				submask.IsDirty = true;
				ReplaceSubMasks(submasks);

				var mainHandle = GetHandle();
				if (mainHandle != null) mainHandle.IsDirty = true;
				OnPropertyChanged(nameof(SubmasksInformation));
				OnPropertyChanged(nameof(SubmaskNames));
			}

			return toReturn;
		}

		/// <summary>
		/// Checks only the main handle's type; HasLumaMask also looks at submasks.
		/// </summary>
		public bool IsLumaMask
		{
			get
			{
				var handle = GetHandle();
				if (handle == null) return false;
				return handle.GetImageCoreMaskType() == IC_MaskType.Luma;
			}
		}

		/// <summary>
		/// Computed on first read and cached. SetHandle refreshes the cache for every new handle.
		/// </summary>
		public bool HasLumaMask
		{
			get
			{
				lock (m_hasLumaMaskLock)
				{
					return m_hasLumaMask ??= CheckForLumaMask(GetHandle());
				}
			}
		}

		/// <summary>
		/// Raises PropertyChanged for both luma properties only when the cached value changes, and
		/// outside the lock.
		/// </summary>
		private void UpdateCachedLumaMaskValue(bool? argNewLayerHasLuma)
		{
			lock (m_hasLumaMaskLock)
			{
				if (m_hasLumaMask == argNewLayerHasLuma) return;

				m_hasLumaMask = argNewLayerHasLuma;
			}

			OnPropertyChanged(nameof(HasLumaMask));
			OnPropertyChanged(nameof(IsLumaMask));
		}

		/// <summary>
		/// Announces the change under the property name "CloneMethod" only when the cover type
		/// actually differs.
		/// </summary>
		private void UpdateCachedMaskType(IC_MaskCoverType argNewMaskType)
		{
			lock (m_maskTypeLock)
			{
				if (m_maskType == argNewMaskType) return;

				m_maskType = argNewMaskType;
			}

			OnPropertyChanged("CloneMethod");
		}

		/// <summary>
		/// With submasks, true when any one is luma; otherwise true when the handle itself is luma.
		/// Null gives false.
		/// </summary>
		private static bool CheckForLumaMask(LocalAdjustmentsMaskHandle? argHandle)
		{
			if (argHandle == null)
			{
				return false;
			}

			var submasks = new SubmaskList(argHandle);

			if (submasks.Any()) return submasks.Any(m => m.GetImageCoreMaskType() == IC_MaskType.Luma);

			return argHandle.GetImageCoreMaskType() == IC_MaskType.Luma;
		}

		/// <summary>
		/// Returns false when no submask is selected (-1) or the index is past the end.
		/// </summary>
		public bool IsSelectedSubmaskLuma()
		{
			if (SelectedSubmaskIndex > -1 && SelectedSubmaskIndex < Submasks.Count())
			{
				return Submasks.ElementAt(SelectedSubmaskIndex).GetImageCoreMaskType() == IC_MaskType.Luma;
			}

			return false;
		}

		/// <summary>
		/// Without an argument, reads the first luma submask. Returns null when there is none or
		/// the native query fails.
		/// </summary>
		public IC_MaskRangeParametersLuma? TryGetLumaRange(LocalAdjustmentsMaskHandle? argLocalAdjustmentsMaskHandle = null)
		{
			if (argLocalAdjustmentsMaskHandle is null)
			{
				var lumaMaskHandle = Submasks.FirstOrDefault(m => m.GetImageCoreMaskType() == IC_MaskType.Luma);

				if (lumaMaskHandle is null)
				{
					return null;
				}

				if (IC_MaskRangeLumaGet(lumaMaskHandle, out var existingRange) == IC_Result.resOK)
				{
					return existingRange;
				}

				return null;
			}

			if (IC_MaskRangeLumaGet(argLocalAdjustmentsMaskHandle, out var range) == IC_Result.resOK)
			{
				return range;
			}

			return null;
		}

		public event Action? SelectedIndexChanged;

		/// <summary>
		/// Stored as metadata on the cached handle rather than in a field, so installing another
		/// handle can change it; SetHandle restores it. Reads use m_handle directly and never
		/// trigger a load. The setter ignores equal values and a missing handle, and raises
		/// SelectedIndexChanged only when the write succeeds.
		/// </summary>
		public int SelectedSubmaskIndex
		{
			get
			{
				if (m_handle == null) return -1;
				if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(m_handle, "SelectedSubmaskIndex", out int selectedSubmaskIndex))
				{
					return selectedSubmaskIndex;
				}

				return -1;
			}
			set
			{
				if (m_handle == null) return;
				if (!SelectedSubmaskIndex.Equals(value) && LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(m_handle, "SelectedSubmaskIndex", value))
				{
					SelectedIndexChanged?.Invoke();
				}
			}
		}

		/// <summary>
		/// Skips null or invalid submasks; a missing name becomes an empty string. Example:
		/// submasks [A, B, C] give names [C, B, A].
		/// </summary>
		public List<string> SubmaskNames
		{
			get
			{
				var submaskNames = new List<string>();
				if (m_handle == null) return submaskNames;

				foreach (var handle in Submasks)
				{
					if (handle != null && !handle.IsInvalid)
					{
						if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(handle, "SubmaskName", out string? name) && !string.IsNullOrEmpty(name))
						{
							submaskNames.Add(name);
						}
						else
						{
							submaskNames.Add(string.Empty);
						}
					}
				}

				submaskNames.Reverse(); // Submask order is the reverse of the name order.
				return submaskNames;
			}
		}

		/// <summary>
		/// A submask counts as brush when it has no generator metadata and is not luma, linear or
		/// radial. The blend mode is null when the composition query fails. Entries are reversed
		/// like SubmaskNames.
		/// </summary>
		public List<SubmaskInformation> SubmasksInformation
		{
			get
			{
				var submasksInformation = new List<SubmaskInformation>();
				if (m_handle == null) return submasksInformation;

				foreach (var handle in Submasks)
				{
					if (handle != null && !handle.IsInvalid)
					{
						var generatedMaskContentsTypeIfUsedSomething = LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(handle, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType) ? generatedMaskContentsType : (GeneratedMaskContentsType?)null;
						var isLumaMask = handle.GetImageCoreMaskType() == IC_MaskType.Luma;
						var isLinearGradientMask = handle.GetImageCoreMaskType() == IC_MaskType.LinearGradient;
						var isRadialGradient = handle.GetImageCoreMaskType() == IC_MaskType.RadialGradient;

						var isBrushMask = generatedMaskContentsTypeIfUsedSomething == null && !isLumaMask && !isLinearGradientMask && !isRadialGradient;

						var name = LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(handle, "SubmaskName", out string? submaskName)
							? submaskName ?? string.Empty
							: string.Empty;

						var submaskType = IC_MaskCompositionGet(handle, out var composition) == IC_Result.resOK
							? composition.BlendMode
							: (IC_CompositeMaskBlendMode?)null;

						var submaskInformation = new SubmaskInformation(
							name,
							submaskType,
							generatedMaskContentsTypeIfUsedSomething,
							isLumaMask,
							isRadialGradient,
							isLinearGradientMask,
							isBrushMask
						);

						submasksInformation.Add(submaskInformation);
					}
				}

				submasksInformation.Reverse(); // Submask order is the reverse of the name order.
				return submasksInformation;
			}
		}

		/// <summary>
		/// Gives the new submask an enabled, full-opacity composition with argMaskBlendMode. With
		/// no submasks, the main mask becomes the first one. When the list then holds exactly one
		/// entry, that entry is renamed from the layer Name, or from the next generated name when
		/// the layer was renamed. The new submask is appended, named and rebuilt in. Throws
		/// IcException when no handle is available.
		/// </summary>
		public void AddSubmask(LocalAdjustmentsMaskHandle argSubmask, Submask argSubmaskType, IC_CompositeMaskBlendMode argMaskBlendMode, bool argWasLayerRenamed, GeneratedMaskContentsType argGeneratedMaskContentsType = GeneratedMaskContentsType.None, SkinMaskType argSkinMaskType = default)
		{
			var argComposition = new IC_MaskCompositionParameters
			{
				BlendMode = argMaskBlendMode,
				Enable = true,
				Opacity = 1.0f,
				UserFlags = 0
			};

			argSubmask = argSubmask.SetCompositionForNewMask(argComposition);

			var submasks = Submasks.ToList();

			var mainMask = GetHandle();
			if (mainMask == null)
			{
				throw new IcException(nameof(AddSubmask), IC_Result.resInvalidParameter, "Mask handle was null when trying to add submask.");
			}

			if (!submasks.Any())
			{
				submasks.Add(mainMask);
			}

			if (submasks.Count == 1)
			{
				// Name first submask
				var firstName = argWasLayerRenamed ? LayerNaming.NextSubmaskName(GetSubmaskType(mainMask), SubmaskNames) : Name;
				SetHandleMetadata(submasks[0], firstName, GeneratedMaskContents, SkinMaskOptions);
			}

			submasks.Add(argSubmask);

			// Names come from the current handle's submasks, which do not yet include the new one.
			var newName = LayerNaming.NextSubmaskName(argSubmaskType, SubmaskNames);
			SetHandleMetadata(argSubmask, newName, argGeneratedMaskContentsType, argSkinMaskType);

			ReplaceSubMasks(submasks);
		}

		// When working with submasks for generated masks like Subject, Skin, changing: brightness, contrast, white balance, and other will
		// mean that both the normal mask and the guide mask does no longer match. For this scenario we want the UI gem to changed back, 
		// and that thing we are doing is to remove the GeneratedMaskContentsType flag from the submasks.
		public void ClearGeneratedMaskContentsTypeFlag()
		{
			var h = GetHandleToWorkWith();
			if (h != null)
			{
				if (Submasks.Count() > 0)
				{
					if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(h, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType))
					{
						LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(h, "MaskGenerator", GeneratedMaskContentsType.None);
						LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(h, "SkinOptions", default(SkinMaskType));

						var submasks = Submasks.ToArray();

						var workingIndex = SelectedSubmaskIndex == -1 ? 0 : SelectedSubmaskIndex;

						// Write new submask to toSubmask
						submasks[workingIndex] = h;

						// Replace with updated submask
						ReplaceSubMasks(submasks);
					}
				}
				else
				{
					// Still preferably we should reset this value so that our buttons moves back to its normal state.
					if (GeneratedMaskContents != GeneratedMaskContentsType.None)
					{
						GeneratedMaskContents = GeneratedMaskContentsType.None;
						SkinMaskOptions = default;
					}
				}
			}
		}
		
		/// <summary>
		/// Generator metadata takes precedence for Subject, Background and Skin. Any other value
		/// falls through to the mask type, with Brush as the fallback.
		/// </summary>
		private Submask GetSubmaskType(LocalAdjustmentsMaskHandle argHandle)
		{
			if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argHandle, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType))
			{
				switch (generatedMaskContentsType)
				{
					case GeneratedMaskContentsType.Subject:
						return Submask.Subject;
					case GeneratedMaskContentsType.Background:
						return Submask.Background;
					case GeneratedMaskContentsType.Skin:
						return Submask.People;
				}
			}
			
			return argHandle.GetImageCoreMaskType() switch
			{
				IC_MaskType.LinearGradient => Submask.LinearGradient,
				IC_MaskType.RadialGradient => Submask.RadialGradient,
				IC_MaskType.Luma => Submask.Luma,
				_ => Submask.Brush
			};
		}
		
		/// <summary>
		/// Invalid indexes are logged and ignored. SubmasksChangedEvent is raised here
		/// unconditionally, in addition to any raised by SetHandle during the rebuild.
		/// </summary>
		public void RemoveSubmask(int argSubmaskIndex)
		{
			var submasks = Submasks.ToList();

			if (argSubmaskIndex < 0 || argSubmaskIndex >= submasks.Count)
			{
				Log.LogLineAndDebugFail($"Error: {nameof(RemoveSubmask)} called with invalid index: {argSubmaskIndex}");
				return;
			}

			submasks.RemoveAt(argSubmaskIndex);
			ReplaceSubMasks(submasks);
			SubmasksChangedEvent?.Invoke();
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Checks the working handle, which is the selected submask or the main mask; false when
		/// none is available.
		/// </summary>
		public bool IsParametricMask()
		{
			var handle = GetHandleToWorkWith();

			if (handle == null)
			{
				return false;
			}

			return handle.IsParametricMask();
		}

		public CoreParametricMaskType GetParametricMaskType()
		{
			var handle = GetHandleToWorkWith();

			if (handle == null)
			{
				return CoreParametricMaskType.Undefined;
			}

			return handle.GetParametricMaskType();
		}

		internal IC_LinearGradientParameters? GetMaskLinearGradient()
		{
			var handle = GetHandleToWorkWith();
			if (handle == null)
			{
				return null;
			}

			return handle.GetLinearGradientMaskParameters();
		}

		/// <summary>
		/// Uses the selected submask, or submask 0 when none is selected; for example, -1 with
		/// three submasks gives submask 0. Falls back to the main handle when there are no
		/// submasks.
		/// </summary>
		public LocalAdjustmentsMaskHandle? GetHandleToWorkWith()
		{
			var h = GetHandle();

			// Start out knowing we are working with the very mask
			var workingIndex = SelectedSubmaskIndex == -1 ? 0 : SelectedSubmaskIndex;

			if (Submasks.Count() > 0 && Submasks.ElementAt(workingIndex) is not null)
			{
				return Submasks.ElementAt(workingIndex);
			}

			return h;
		}

		#region Delete arrow from mask
		/// <summary>
		/// The arrow queries and edits below throw NullReferenceException when no handle can be
		/// obtained.
		/// </summary>
		internal int GetArrowsCount()
		{
			var handle = GetHandle();
			if (handle is null)
			{
				throw new NullReferenceException($"Error: {nameof(GetHandle)} returned null for mask {GUID}, {m_maskType}");
			}

			return MaskArrowOperations.GetArrowsCount(handle);
		}

		internal MaskArrow[] GetArrows()
		{
			var handle = GetHandle();
			if (handle is null)
			{
				throw new NullReferenceException($"Error: {nameof(GetHandle)} returned null for mask {GUID}, {m_maskType}");
			}

			return MaskArrowOperations.GetArrows(handle);
		}

		/// <summary>
		/// Deletes the arrow and refreshes the remaining arrows in Off mode right away, not through
		/// the buffer, then installs the result as a change. Throws when the mask or image handle
		/// is missing.
		/// </summary>
		public void DeleteArrow(MaskArrowId argMaskArrowId)
		{
			var handle = GetHandle();
			if (handle is null)
			{
				throw new NullReferenceException($"Error: {nameof(GetHandle)} returned null for mask {GUID}, {m_maskType}");
			}

			var parentImage = m_parentVariant?.CoreImage;

			var imageHandle = parentImage?.Handle?.Handle;
			if (imageHandle == null)
			{
				throw new NullReferenceException($"Image handle was null when {nameof(DeleteArrow)}. This should never be possible as an image and variant should always be present to reach this point.");
			}

			var resultHandle = MaskArrowOperations.DeleteArrow(handle, argMaskArrowId);
			var newHandle = MaskArrowOperations.UpdateArrows(imageHandle, resultHandle, MaskArrowUpdateMode.Off);

			SetHandle(newHandle, false);
		}
		#endregion

		/// <summary>
		/// Links the valid handles into a native chain in dictionary enumeration order. Each handle
		/// first gets its GUID and metadata, then is linked to the one before it. The last one is
		/// terminated with Empty. Returns the first handle, or null when none is valid; errors are
		/// logged and reported, not thrown.
		/// </summary>
		internal static LocalAdjustmentsMaskHandle? CreateLinkedMaskList(string argLaPath, IReadOnlyDictionary<Guid, SideCarsPersistency.HandleWithExtraData> argMasks, MaskAnalyticsReporter argAnalyticsReporter)
		{
			LocalAdjustmentsMaskHandle? firstMaskCaret = null;
			LocalAdjustmentsMaskHandle? prevMaskCaret = null;

			foreach (var mask in argMasks)
			{
				var currentMaskCaret = mask.Value.Handle;

				if (currentMaskCaret != null && !currentMaskCaret.IsInvalid)
				{
					// We cannot save a mask handle that the external process knows.
					if (currentMaskCaret.IsLoadedInExternalProcess)
					{
						// A handle loaded in the external process is reported but still tagged and
						// linked.
						Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, "Error: Can't save handles loaded in the external process for " + argLaPath);
						argAnalyticsReporter.TrackSaveFailedByMaskFromExternalProcess();
					}

					AddGUIDToMask(mask.Key, mask.Value.MaskContent, mask.Value.SkinMaskOptions, currentMaskCaret);

					if (firstMaskCaret == null)
					{
						firstMaskCaret = currentMaskCaret;
					}
					else
					{
						var icResult = IC_SetNextMask(prevMaskCaret, currentMaskCaret);

						if (icResult != IC_Result.resOK)
						{
							Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, "Error: LA Handle store: SetNextMask returned: " + ICS_ResultToString(icResult) + " on " + argLaPath);
							argAnalyticsReporter.TrackSaveFailedBySetNextMask("AddingMask", icResult);
						}
					}

					prevMaskCaret = currentMaskCaret;
				}
			}

			if (prevMaskCaret != null)
			{
#pragma warning disable CS0618
				var icResult = IC_SetNextMask(prevMaskCaret, LocalAdjustmentsMaskHandle.Empty);
#pragma warning restore CS0618

				if (icResult != IC_Result.resOK)
				{
					Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Local_Adjustments, "Error: LA Handle store: SetNextMask returned: " + ICS_ResultToString(icResult) + " on " + argLaPath);
					argAnalyticsReporter.TrackSaveFailedBySetNextMask("EndMaskList", icResult);
				}

				// Keeps the last handle reachable until the native terminate call has returned.
				GC.KeepAlive(prevMaskCaret);
			}


			return firstMaskCaret;
		}

		/// <summary>
		/// Writes the GUID as UTF-8 text in the default Guid format (36 characters) as the mask
		/// info. A JSON metadata block of type Type1 is written only when the generator maps to an
		/// option. Both buffers are pinned so the native side reads a fixed address, and freed in
		/// finally.
		/// </summary>
		private static void AddGUIDToMask(Guid argGuid, GeneratedMaskContentsType argGeneratedMaskContents, SkinMaskType argSkinMaskType, LocalAdjustmentsMaskHandle argHandle)
		{
			if (argHandle != null && !argHandle.IsInvalid)
			{
				var data = new StringBuilder();
				data.Append(argGuid);
				var buffer = Encoding.UTF8.GetBytes(data.ToString());
				var bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try
				{
					var icResult = IC_MaskSetInfo(argHandle, buffer.Length, bufferPinned.AddrOfPinnedObject());
					if (icResult != IC_Result.resOK)
					{
						Log.LogLineAndDebugFail("LA Handle store: AddGUIDToMask failed: " + icResult);
					}

					GC.KeepAlive(argHandle);
				}
				finally
				{
					bufferPinned.Free();
				}

				// Here we should add the mask metadata as a usable buffer using IC_DrawBufUserBlockType.Type1
				var generatedMaskContentsTypeOption = DrawBufUserBlockDataObject.MaskGeneratorOptions.GeneratedMaskContentsTypeToOption(argGeneratedMaskContents);
				// A null option means no data block is written for this handle.
				if (generatedMaskContentsTypeOption != null)
				{
					var drawBufUserBlockDataObject = new DrawBufUserBlockDataObject
					{
						MaskGenerator = generatedMaskContentsTypeOption,
						SkinOptions = new DrawBufUserBlockDataObject.SkinMaskTypeJsonFormat(argSkinMaskType)
					};

					var byteArrayDataBlock = drawBufUserBlockDataObject.SerializeToUtf8Json();

					var dataBlockPinned = GCHandle.Alloc(byteArrayDataBlock, GCHandleType.Pinned);
					try
					{
						var dataIcResult = IC_MaskSetDataBlock64(argHandle, IC_DrawBufUserBlockType.Type1, (ulong)byteArrayDataBlock.Length, dataBlockPinned.AddrOfPinnedObject());
						if (dataIcResult != IC_Result.resOK)
						{
							Log.LogLineAndDebugFail("LA Handle store: Add mask metadata failed: " + dataIcResult);
						}

						GC.KeepAlive(argHandle);
					}
					finally
					{
						dataBlockPinned.Free();
					}
				}
			}
			else
			{
				Log.LogLineAndDebugFail("LA Handle store: Handle was null in AddGUIDToMask");
			}
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string? argPropertyName = null)
			=> PropertyChanged?.Invoke(this, new(argPropertyName));

		/// <summary>
		/// Queued like a drawing action. Its dispatcher makes PerformBufferedDrawingOperations run
		/// the whole snapshot on that dispatcher.
		/// </summary>
		public void AddUndoGroupingActionToBufferedOperations(Action argAction, Dispatcher argDispatcher)
		{
			var action = new UndoGroupingAction(argAction, argDispatcher);

			lock (m_bufferedDrawOperationsLock)
			{
				m_bufferedDrawOperations.Add(action);
			}
		}

		/// <summary>
		/// Null means not yet computed; HasLumaMask fills it on demand.
		/// </summary>
		private bool? m_hasLumaMask;
		/// <summary>
		/// Null until the first SetHandle. Used in failure logs and analytics.
		/// </summary>
		private IC_MaskCoverType? m_maskType;
		private IMaskMissingErrorBroadcaster m_maskMissingErrorBroadcaster;
		private GeneratedMaskContentsType m_generatedMaskContentsType = GeneratedMaskContentsType.None;
		private SkinMaskType m_skinMaskOptions;
		private readonly object m_hasLumaMaskLock = new();
		private readonly object m_maskTypeLock = new();

		/// <summary>
		/// Switches the arrows into DragSource mode immediately, not through the buffer, and
		/// installs the result as a change. Throws when the mask or image handle is missing.
		/// </summary>
		public void StartSourcePointMove()
		{
			var handle = GetHandle();

			if (handle == null)
			{
				throw new NullReferenceException($"Error: {nameof(GetHandle)} returned null for mask {GUID}, {m_maskType}");
			}

			var parentImage = m_parentVariant?.CoreImage;

			var imageHandle = parentImage?.Handle?.Handle;
			if (imageHandle == null)
			{
				throw new NullReferenceException($"Image handle was null when {nameof(StartSourcePointMove)}. This should never be possible as an image and variant should always be present to reach this point.");
			}

			var newHandle = MaskArrowOperations.UpdateArrows(imageHandle, handle, MaskArrowUpdateMode.DragSource);
			SetHandle(newHandle, false);
		}

		/// <summary>
		/// Installs the handle as a change, taking generator and skin from its own metadata. Null
		/// is ignored.
		/// </summary>
		public void RestoreMaskState(LocalAdjustmentsMaskHandle? argHandle)
		{
			if (argHandle != null)
			{
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argHandle, "MaskGenerator", out GeneratedMaskContentsType generatedMaskContentsType);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argHandle, "SkinOptions", out SkinMaskType skinMaskType);

				SetHandle(argHandle, false, generatedMaskContentsType, skinMaskType);
			}
		}

		#region Operation callbacks
		/// <summary>
		/// Chosen by EndPathDrawing: the magic-brush message when magic brushing, otherwise the
		/// auto-mask one.
		/// </summary>
		private static readonly ExecuteBlockingDrawOperationParameters s_autoMaskDrawOperationParameters = new(Resources.I18N.BLOCKING_NOTIFICATION_CALCULATING_AUTO_MASK, c_defaultWaitMilliSeconds);
		private static readonly ExecuteBlockingDrawOperationParameters s_magicBrushDrawOperationParameters = new(Localize.NOTIFICATION_CALCULATING_MASK, c_defaultWaitMilliSeconds);

		/// <summary>
		/// Chosen by UpdateArrowsBuffered from the mask's clone method.
		/// </summary>
		private static readonly ExecuteBlockingDrawOperationParameters s_updateHealArrowsDrawOperationParameters = new(Resources.I18N.BLOCKING_NOTIFICATION_OPTIMIZING_HEAL, c_defaultWaitMilliSeconds);
		private static readonly ExecuteBlockingDrawOperationParameters s_updateCloneArrowsDrawOperationParameters = new(Resources.I18N.BLOCKING_NOTIFICATION_OPTIMIZING_CLONE, c_defaultWaitMilliSeconds);
		#endregion

		/// <summary>
		/// Carries the absolute raw point passed to Pan and the image it belongs to.
		/// </summary>
		public class PanningDoneEventArgs : EventArgs
		{
			public readonly ICoreImage Img;
			public readonly double RawPosX;
			public readonly double RawPosY;

			public PanningDoneEventArgs(double argRawPosX, double argRawPosY, ICoreImage argImg)
			{
				RawPosX = argRawPosX;
				RawPosY = argRawPosY;

				Img = argImg;
			}
		}

		/// <summary>
		/// Eight body-part flags with sequential layout. The default value has every flag false,
		/// and the setters compare values through field-by-field struct equality.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		public struct SkinMaskType
		{
			public bool Body;
			public bool Face;
			public bool Eyebrows;
			public bool Lips;
			public bool Hair;
			public bool IrisAndPupil;
			public bool Sclera;
			public bool Clothes;
		}

		/// <summary>
		/// Stored as "MaskGenerator" metadata. GetSubmaskType maps Skin to the People submask kind,
		/// and None means the mask was not generated.
		/// </summary>
		public enum GeneratedMaskContentsType
		{
			None,
			Subject,
			Background,
			Skin,
		}
	}
	#endregion
}
