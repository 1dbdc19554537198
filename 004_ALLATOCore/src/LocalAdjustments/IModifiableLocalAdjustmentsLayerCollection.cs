/*
 * Mutating side of a layer collection: selection by index, capacity checks, and adding, moving,
 * removing and clearing layers. Add, Move, Remove and Clear take an image, whereas the NoUndo
 * variants do not.
 */
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IModifiableLocalAdjustmentsLayerCollection
	{
		int SelectedLayerIndex { get; set; }
		/// <summary>
		/// Asks whether the given number of layers, one by default, can still be added.
		/// </summary>
		bool CanMoreLayersBeAdded(int layersToAdd = 1);

		/// <summary>
		/// Try selecting the topmost layer which is enabled
		/// </summary>
		/// <returns>False if the entire collection is empty or has all layers disabled, True otherwise</returns>
		bool TrySelectTopmostEnabledLayer();
		void Add(CoreLocalAdjustmentsLayer argLayer, ICoreImage argImg, IMessageBus? argMessageBus = null);
		/// <summary>
		/// AddNew and AddNewRepairLayer may return null; the layer name defaults to null, and the
		/// repair variant uses the Clone method by default.
		/// </summary>
		CoreLocalAdjustmentsLayer? AddNew(ICoreVariant argVariant, string argLayerName = null, IMessageBus? argMessageBus = null);
		CoreLocalAdjustmentsLayer? AddNewRepairLayer(ICoreVariant argVariant, CoreCloneMethod argMethod = CoreCloneMethod.Clone, string argLayerName = null, IMessageBus? argMessageBus = null);
		/// <summary>
		/// The insert index defaults to -1, and the flag tells whether the layer is being loaded
		/// from persisted data.
		/// </summary>
		void AddWithNoUndo(CoreLocalAdjustmentsLayer argLayer, bool argIsLoadingFromPersistency, int argInsertAtIndex = -1);
		void Move(int argSrcIndex, int argDstIndex, ICoreImage argImg);
		bool Remove(CoreLocalAdjustmentsLayer argLayer, ICoreImage argImg);
		bool RemoveNoUndo(CoreLocalAdjustmentsLayer argLayer);
		bool RemoveAtNoUndo(int argIndex);
		void Clear(ICoreImage argImg);
	}
}
