/*
 * Keeps the ordered retouching layers of one variant, together with two optional protection masks,
 * and raises property-change notifications when layers or masks change. Writers take the outer
 * lock first and the inner lock only around the list mutation itself. Readers take only the inner
 * lock, and enumeration works on a copied array. Changes come in two forms: NoUndo methods that
 * edit the list directly, and Add, Remove and the mask-clearing methods, which wrap the change in
 * an undoable action run through the undo manager, or run it directly when none is set. Face
 * lookup picks the layer whose face box best overlaps a given box by an IoU score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Persistency;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Framework;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Events;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Localization;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching
{
	/// <summary>
	/// Clear and CreateLayersIfNeeded use the base class's SuspendEventsInScope to suspend
	/// property-changed events during bulk changes.
	/// </summary>
	public class RetouchingLayerCollection : SuspendPropertyChangedEventsBase, IRetouchingLayerCollection
	{
		/// <summary>
		/// Backing list of layers; its McList is what CopyInsideMcVariant and GetMcList hand out.
		/// </summary>
		private readonly RetLayerList m_layers = new();

		/// <summary>
		/// Serializes writers (add, remove, owner update, layer creation) and is always taken
		/// before the inner lock, so the two locks are acquired in one consistent order.
		/// </summary>
		[NonSerialized]
		private readonly object m_lockAccessWriteOuter = new object();
		/// <summary>
		/// Guards reads and the actual insert/remove, and is held only briefly, so readers wait
		/// only during the list mutation.
		/// </summary>
		[NonSerialized]
		private readonly object m_lockReadAccessInner = new object();

		[NonSerialized]
		private IUndoManager? m_undoManager;

		/// <summary>
		/// Every add and remove in this class sets this to true; clearing it is left to callers
		/// through the property setter.
		/// </summary>
		private bool m_collectionDirty;

		/// <summary>
		/// The best IoU must reach this value for a face to count as a match: 0.96 matches, 0.94
		/// does not.
		/// </summary>
		private const float c_intersectionOverUnionThreshold = 0.95f;

		/// <summary>
		/// -1 means no layer is selected; the setter does not check the value against Count.
		/// </summary>
		private int m_selectedLayerIndex = -1;

		private LocalAdjustmentsMask? m_blemishRemovalProtectionMask;

		private LocalAdjustmentsMask? m_strayHairProtectionMask;

		public RetouchingLayerCollection(IUndoManager? argUndoManager = null)
		{
			m_undoManager = argUndoManager;
		}

		internal McRetouchingLayerList GetMcList()
		{
			return m_layers.McList;
		}

		public bool CollectionDirty
		{
			get
			{
				return m_collectionDirty;
			}
			set
			{
				m_collectionDirty = value;
			}
		}

		public int Count => m_layers.Count;

		public int SelectedLayerIndex
		{
			get => m_selectedLayerIndex;
			set
			{
				// Skips the notification when the value is unchanged.
				if (m_selectedLayerIndex == value)
				{
					return;
				}
				m_selectedLayerIndex = value;
				OnPropertyChanged(nameof(SelectedLayerIndex));
			}
		}

		public ICoreVariant? ParentVariant { get; set; }

		/// <summary>
		/// Retrieves the layer corresponding to the specified index.
		/// </summary>
		/// <param name="argIndex"></param>
		/// <returns>The layer if found, null otherwise.</returns>
		public CoreRetouchingLayer? this[int argIndex]
		{
			get
			{
				lock (m_lockReadAccessInner)
				{
					// Out-of-range indices return null instead of throwing; for example, with
					// Count 3, index 3 or -1 yields null.
					if (argIndex < 0 || argIndex > m_layers.Count - 1)
					{
						return null;
					}

					return m_layers[argIndex];

				}
			}
		}

		/// <summary>
		/// Moves the content-changed subscription from the old mask to the new one, so only the
		/// current mask raises notifications, then records the new mask's GUID (or null) on the
		/// parent variant, passing argNoUndo through.
		/// </summary>
		public void SetBlemishRemovalProtectionMask(LocalAdjustmentsMask? argNewMask, bool argNoUndo = false)
		{
			if (m_blemishRemovalProtectionMask != null)
			{
				m_blemishRemovalProtectionMask.MaskContentChangedEvent -= BlemishMask_ContentChanged;
			}
			m_blemishRemovalProtectionMask = argNewMask;
			if (m_blemishRemovalProtectionMask != null)
			{
				m_blemishRemovalProtectionMask.MaskContentChangedEvent += BlemishMask_ContentChanged;
			}
			ParentVariant?.SetBlemishProtectionMaskUUID(m_blemishRemovalProtectionMask?.GUID, argNoUndo);
		}

		public LocalAdjustmentsMask? BlemishRemovalProtectionMask => m_blemishRemovalProtectionMask;

		private void RemoveBlemishProtectionMask(ICoreImage argImage)
		{
			// The action receives a getter and a setter so it can read and replace the current
			// mask; the setter calls SetBlemishRemovalProtectionMask with argNoUndo: true for the
			// parent variant's UUID update.
			RemoveProtectionMaskAction action = new(
				CreateMaskToDiskSwapper,
				this,
				argImage,
				/* getter: */ l => l.BlemishRemovalProtectionMask,
				/* setter: */ (l, m) => l.SetBlemishRemovalProtectionMask(m, argNoUndo: true),
				Localize.BLEMISH_PROTECTION_RESET_MASK);

			IUndoManager? undoManager = m_undoManager;
			// With no undo manager the removal still runs, but nothing records it; the case is
			// logged as a debug failure.
			if (undoManager is null)
			{
				Log.LogLineAndDebugFail($"Undomanager is null at {nameof(RemoveBlemishProtectionMask)}");
				action.Do();
			}
			else
			{
				undoManager.Do(action);
			}
		}

		public void SetStrayHairProtectionMask(LocalAdjustmentsMask? argNewMask, bool argNoUndo = false)
		{
			if (m_strayHairProtectionMask != null)
			{
				m_strayHairProtectionMask.MaskContentChangedEvent -= StrayHairMask_ContentChanged;
			}
			m_strayHairProtectionMask = argNewMask;
			if (m_strayHairProtectionMask != null)
			{
				m_strayHairProtectionMask.MaskContentChangedEvent += StrayHairMask_ContentChanged;
			}
			ParentVariant?.SetStrayHairProtectionMaskUUID(m_strayHairProtectionMask?.GUID, argNoUndo);
		}

		public LocalAdjustmentsMask? StrayHairProtectionMask => m_strayHairProtectionMask;


		/// <summary>
		/// Same pattern as RemoveBlemishProtectionMask, applied to the stray-hair mask and its
		/// reset label.
		/// </summary>
		private void RemoveStrayHairProtectionMask(ICoreImage argImage)
		{
			RemoveProtectionMaskAction action = new(
				CreateMaskToDiskSwapper,
				this,
				argImage,
				/* getter: */ l => l.StrayHairProtectionMask,
				/* setter: */ (l, m) => l.SetStrayHairProtectionMask(m, argNoUndo: true),
				Localize.HAIR_PROTECTION_RESET_MASK);

			IUndoManager? undoManager = m_undoManager;
			if (undoManager is null)
			{
				Log.LogLineAndDebugFail($"Undomanager is null at {nameof(RemoveStrayHairProtectionMask)}");
				action.Do();
			}
			else
			{
				undoManager.Do(action);
			}
		}

		/// <summary>
		/// Converts the mask to its serializable form and wraps it in a swapper that gets temp
		/// files from the environment's temporary file manager; it is passed to the remove actions
		/// as a factory.
		/// </summary>
		private static IObjectToDiskSwapper<SerializableLocalAdjustmentsMask> CreateMaskToDiskSwapper(LocalAdjustmentsMask argMask)
		{
			return new ObjectToDiskSwapper<SerializableLocalAdjustmentsMask>(
				new CreateTempFile(EnvironmentCommonCore.Default.TemporaryFileManager.GetTempFile),
				LocalAdjustmentsMaskSerializer.ConvertToSerializable(argMask));
		}

		public IEnumerator<CoreRetouchingLayer> GetEnumerator()
		{
			CoreRetouchingLayer[] layersArray;
			// The snapshot is taken under the inner lock, so callers can iterate while other
			// threads add or remove; later changes do not show in the snapshot.
			lock (m_lockReadAccessInner)
			{
				layersArray = m_layers.ToArray();
			}
			return ((IEnumerable<CoreRetouchingLayer>)layersArray).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void CopyInsideMcVariant(McVariantManagedHandle argV)
		{
			// The read lock keeps the list from being mutated while its McList is handed to the
			// variant handle.
			lock (m_lockReadAccessInner)
			{
				argV.SetRetLayers(m_layers.McList);
			}
		}

		public void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager)
		{
			// Both locks are held so that no add or remove interleaves while owner information is
			// rewritten on each layer and on both masks.
			lock (m_lockAccessWriteOuter)
			{
				lock (m_lockReadAccessInner)
				{
					ParentVariant = argCoreVariant;
					m_undoManager = argUndoManager;
					foreach (CoreRetouchingLayer cLayer in m_layers)
					{
						cLayer.UpdateOwningVariantInformation(argCoreVariant, argUndoManager);
					}
					if (BlemishRemovalProtectionMask != null)
					{
						BlemishRemovalProtectionMask.ParentVariant = argCoreVariant;
						ParentVariant.SetBlemishProtectionMaskUUID(m_blemishRemovalProtectionMask?.GUID, argNoUndo: true);
					}
					if (StrayHairProtectionMask != null)
					{
						StrayHairProtectionMask.ParentVariant = argCoreVariant;
						ParentVariant.SetStrayHairProtectionMaskUUID(m_strayHairProtectionMask?.GUID, argNoUndo: true);
					}
				}
			}
		}

		/// <summary>
		/// Routes an action through the undo manager when one is set; otherwise the action runs
		/// directly and is not recorded.
		/// </summary>
		private void Do(UndoableAction argAction)
		{
			var undoManager = m_undoManager;
			if (undoManager is not null)
			{
				undoManager.Do(argAction);
			}
			else
			{
				argAction.Do();
			}
		}

		/// <summary>
		/// Adds a new layer to the current var
		/// </summary>
		/// <param name="argVariant"></param>
		public CoreRetouchingLayer AddNew(ICoreVariant argVariant)
		{
			// The new layer is appended without an undo record.
			CoreRetouchingLayer layer = CoreRetouchingLayerFactory.CreateRetouchingLayer(argVariant);
			AddWithNoUndo(layer);
			return layer;
		}

		/// <summary>
		/// Adds a new layer.  No undo support here, use the Add function to add layers with undo support.
		/// </summary>
		/// <param name="argLayer"></param>
		/// <param name="argInsertAtIndex">-1 if the layer is to be appended</param>
		public void AddWithNoUndo(CoreRetouchingLayer argLayer, int argInsertAtIndex = -1)
		{
			lock (m_lockAccessWriteOuter)
			{
				// Only when both are known; otherwise the layer keeps its own owner information.
				if (ParentVariant != null && m_undoManager != null)
				{
					// if this collection belongs to a variant, then ensure any adding child gets the correct variant and undomanager
					argLayer.UpdateOwningVariantInformation(ParentVariant, m_undoManager);
				}
				// -1 becomes an append at Count (Count 2 gives index 2). Valid indices run from 0
				// to Count inclusive; anything else is logged and returns without adding or
				// notifying.
				argInsertAtIndex = argInsertAtIndex == -1 ? Count : argInsertAtIndex;
				if (argInsertAtIndex < 0 || argInsertAtIndex > Count)
				{
					Log.LogLineAndDebugFail("Tried to insert a layer at an invalid index");
					return;
				}
				lock (m_lockReadAccessInner)
				{
					m_layers.Insert(argInsertAtIndex, argLayer);
				}
				// Subscribing makes the layer's property changes bubble up through
				// Layer_PropertyChanged; RemoveAtNoUndo unsubscribes.
				argLayer.PropertyChanged += Layer_PropertyChanged;
				CollectionDirty = true;
			}
			// Raised outside both locks, so handlers run without this collection's locks held.
			OnPropertyChanged(nameof(ICoreVariant.RetouchingLayers));
		}

		public void Add(CoreRetouchingLayer argLayer)
		{
			// Capturing the current Count makes the action append at the end.
			int index = Count;
			AddRetouchingLayerAction action = new(this, argLayer, index);
			Do(action);
		}

		/// <summary>
		/// Removes the specified layer
		/// </summary>
		/// <param name="argLayer"></param>
		/// <returns>True if the item is successfully removed; otherwise, false. This method also returns false if item was not found in the collection.</returns>
		public bool RemoveNoUndo(CoreRetouchingLayer argLayer)
		{
			// Looks up the layer's position and delegates to the index-based removal.
			int layerIndex = IndexOf(argLayer);
			return RemoveAtNoUndo(layerIndex);
		}

		/// <summary>
		/// Removes layer at the specified index
		/// </summary>
		/// <param name="argIndex"></param>
		/// <returns>True if the item is successfully removed; otherwise, false. This method also returns false if item was not found in the collection.</returns>
		public bool RemoveAtNoUndo(int argIndex)
		{
			lock (m_lockAccessWriteOuter)
			{
				// Unsubscribing before removal stops the removed layer from forwarding its changes
				// here.
				m_layers[argIndex].PropertyChanged -= Layer_PropertyChanged;
				lock (m_lockReadAccessInner)
				{
					m_layers.RemoveAt(argIndex);
				}
				CollectionDirty = true;
			}
			OnPropertyChanged(nameof(ICoreVariant.RetouchingLayers));
			return true;
		}

		/// <summary>
		/// Removes the specified layer
		/// </summary>
		/// <param name="argLayer"></param>
		/// <returns>True if the item is successfully removed; otherwise, false. This method also returns false if item was not found in the collection.</returns>
		public bool Remove(CoreRetouchingLayer argLayer)
		{
			int layerIndex = IndexOf(argLayer);
			// The action receives a layer-to-disk swapper factory and the layer's current index.
			RemoveRetouchingLayerAction action = new(CreateLayerToDiskSwapper, this, layerIndex);
			Do(action);
			return true;
		}

		public bool TryClearBlemishProtectionMask()
		{
			// Returns false when there is no mask or no parent variant, and true once the removal
			// action has been submitted.
			if (BlemishRemovalProtectionMask == null)
			{
				return false;
			}

			if (ParentVariant == null)
			{
				Log.LogLineAndDebugFail($"Parent variant is null when {nameof(TryClearBlemishProtectionMask)}");
				return false;
			}

			RemoveBlemishProtectionMask(ParentVariant.CoreImage);
			return true;
		}

		public bool TryClearStrayHairProtectionMask()
		{
			if (StrayHairProtectionMask == null)
			{
				return false;
			}

			if (ParentVariant == null)
			{
				Log.LogLineAndDebugFail($"Parent variant is null when {nameof(TryClearStrayHairProtectionMask)}");
				return false;
			}

			RemoveStrayHairProtectionMask(ParentVariant.CoreImage);
			return true;
		}

		/// <summary>
		/// Removes all layers
		/// </summary>
		public void Clear()
		{
			// Events stay suspended for the whole clear; the suspension ends when the scope is
			// disposed at method exit.
			using var suspender = SuspendEventsInScope();

			// Each mask is cleared as its own undoable action before the layers are removed.
			TryClearBlemishProtectionMask();
			TryClearStrayHairProtectionMask();
			CoreRetouchingLayer[] layersArray;
			// A snapshot is required because Remove mutates m_layers while the loop runs.
			lock (m_lockReadAccessInner)
			{
				layersArray = m_layers.ToArray();
			}

			foreach (CoreRetouchingLayer layer in layersArray)
			{
				// Each layer is removed by a separate undoable action.
				Remove(layer);
			}

			if (ParentVariant is not null)
			{
				// Saves only the layer-collection sidecar; a persistency failure is logged and not
				// rethrown, so the clear still stands.
				try
				{
					SideCarsPersistency.SaveMasks(
						ParentVariant.CoreImage,
						saveBlemishRemovalMask: false,
						saveStrayHairMask: false,
						saveRetouchingLayerCollection: true);
				}
				catch (SideCarsPersistencyException ex)
				{
					Log.LogException(Log.TraceLevel.Error, Log.TraceTag.BlemishRemoval, ex, $"Failed to save masks when clearing the layer collection");
				}
			}
		}

		public IRetouchingLayerCollection FastClone(IUndoManager? argUndoManagerForTheClone, string? argCallerForAnalytics)
		{
			// The inner lock keeps the source list from changing during cloning. The clone is
			// filled with AddWithNoUndo, so no undo entries are made. It has no ParentVariant, so
			// its owner update is skipped.
			lock (m_lockReadAccessInner)
			{
				RetouchingLayerCollection retouchingLayerCollection = new RetouchingLayerCollection((IUndoManager?)argUndoManagerForTheClone);
				foreach (CoreRetouchingLayer layer in m_layers)
				{
					CoreRetouchingLayer clonedLayer = layer.FastClone(argUndoManagerForTheClone, argCallerForAnalytics);
					retouchingLayerCollection.AddWithNoUndo(clonedLayer);
				}

				if (BlemishRemovalProtectionMask != null)
				{
					// The clone has no ParentVariant, so the setter only attaches the cloned mask
					// and its event handler, and the UUID update is skipped.
					retouchingLayerCollection.SetBlemishRemovalProtectionMask(
						argNewMask: BlemishRemovalProtectionMask.Clone("FastClone").GetAsMutableMask(argCallerForAnalytics),
						argNoUndo: false
						);
				}

				if (StrayHairProtectionMask != null)
				{
					retouchingLayerCollection.SetStrayHairProtectionMask(
						argNewMask: StrayHairProtectionMask.Clone("FastClone").GetAsMutableMask(argCallerForAnalytics),
						argNoUndo: false
						);
				}

				return retouchingLayerCollection;
			}
		}

		public int IndexOf(CoreRetouchingLayer argLayer)
		{
			lock (m_lockReadAccessInner)
			{
				return m_layers.IndexOf(argLayer);
			}
		}

		private static IObjectToDiskSwapper<SerializableCoreRetouchingLayer> CreateLayerToDiskSwapper(CoreRetouchingLayer argLayer)
		{
			return new ObjectToDiskSwapper<SerializableCoreRetouchingLayer>(
				new CreateTempFile(EnvironmentCommonCore.Default.TemporaryFileManager.GetTempFile),
				CoreRetouchingLayerSerializer.ConvertToSerializable(argLayer));
		}

		#region Private methods

		private void Layer_PropertyChanged(object? argSender, PropertyChangedEventArgs? argE)
		{
			// Only named property changes are forwarded, and they are re-raised under the same
			// name on the collection.
			if (argE is not null && argE.PropertyName is not null)
			{
				OnPropertyChanged(argE?.PropertyName);
			}
		}

		/// <summary>
		/// A change to the mask's content is reported as a change of the collection's mask
		/// property.
		/// </summary>
		private void BlemishMask_ContentChanged()
		{
			OnPropertyChanged(nameof(IRetouchingLayerCollection.BlemishRemovalProtectionMask));
		}

		private void StrayHairMask_ContentChanged()
		{
			OnPropertyChanged(nameof(IRetouchingLayerCollection.StrayHairProtectionMask));
		}

		public CoreRetouchingLayer? GetRetouchingLayerForFace(RectangleF argFaceBoundingBox)
		{
			// The whole match runs under the inner lock, so indices stay valid between collecting
			// the boxes and indexing the result.
			lock (m_lockReadAccessInner)
			{
				// No layers, nothing to get
				if (m_layers.Count == 0)
				{
					return null;
				}

				// Matching algorithm based on IoU (see https://pyimagesearch.com/2016/11/07/intersection-over-union-iou-for-object-detection/)

				RectangleF[] faceBoundingBoxes = new RectangleF[m_layers.Count];
				for (int i = 0; i < m_layers.Count; i++)
				{
					// Layers without a face get an empty rectangle, which keeps the array indices
					// aligned with m_layers.
					faceBoundingBoxes[i] = m_layers[i].Face?.BoundingBox ?? RectangleF.Empty;
				}

				uint? faceIndex = TryGetIndexOfFace(argFaceBoundingBox, faceBoundingBoxes);

				// The uint index is cast back to a list index.
				return faceIndex.HasValue
				? m_layers[(int)faceIndex]
				: null;
			}
		}

		ICoreRetouchingLayer? IRetouchingLayerCollection.GetRetouchingLayerForFace(RectangleF argFaceBoundingBox) => GetRetouchingLayerForFace(argFaceBoundingBox);

		/// <summary>
		/// Static, so it can match a box against any sequence of rectangles, not only this
		/// collection's faces.
		/// </summary>
		public static uint? TryGetIndexOfFace(RectangleF argFaceBoundingBox, IEnumerable<RectangleF> argFaces)
		{
			// Nothing to get
			if (!argFaces.Any())
			{
				return null;
			}

			// Matching algorithm based on IoU (see https://pyimagesearch.com/2016/11/07/intersection-over-union-iou-for-object-detection/)
			var (maxIoU, faceIndex) = argFaces
				.Select((f, i) => (f.IoU(argFaceBoundingBox), i))
				.ToArray()
				.OrderByDescending(x => x.Item1)
				.First();

			// If the scores are 0.2, 0.97 and 0.5, index 1 is returned; if the best is 0.9, null
			// is returned. OrderByDescending is stable, so among equal best scores the earliest
			// index wins.
			return maxIoU >= c_intersectionOverUnionThreshold
				? (uint)faceIndex
				: null;
		}

		#endregion

		/// <summary>
		/// Creates one CoreRetouchingLayer per face of <paramref name="argMaskCreator"/>
		/// </summary>
		/// <param name="argMaskCreator"></param>
		public void CreateLayersIfNeeded(RetouchingMaskCreator argMaskCreator)
		{
			// Events are suspended while layers are added. The outer lock is held throughout, so
			// two callers cannot both see an empty collection and both add; re-entering it in
			// AddWithNoUndo works because the lock is reentrant.
			using var eventSuspender = SuspendEventsInScope();
			lock (m_lockAccessWriteOuter)
			{
				// Only an empty collection is populated; existing layers are left untouched.
				if (this.Any())
				{
					return;
				}

				foreach (McRetouchingFace mcRetouchingFace in argMaskCreator.EnumerateFaces())
				{
					// One layer is appended per face without an undo record, and the face is
					// assigned after the add while events are still suspended.
					CoreRetouchingLayer layer = AddNew(argMaskCreator.Variant);
					layer.Face = mcRetouchingFace;
				}
			}
		}
	}
}
