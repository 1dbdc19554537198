/*
 * Undoable insertion of a local adjustments layer at a fixed index. The first Do inserts the layer
 * object it was given. Undo wraps the layer found at that index in a swapper from the supplied
 * factory, asks the swapper to move it to disk, and removes the layer. Each later Do rebuilds the
 * layer from the swapper's value. Both directions record or restore the selected layer index, and
 * any exception inside them is logged rather than rethrown.
 */
using System;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Undo action for adding a LocalAdjustments layer.
	/// </summary>
	internal class AddLayerAction : GeometryAwareAction
	{
		/// <summary>
		/// Wraps a layer in a swapper; called once in the constructor and again on each Undo.
		/// </summary>
		[NotNull] private readonly Func<CoreLocalAdjustmentsLayer, IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer>> m_createObjectToDiskSwapper;
		private readonly IReadWriteLocalAdjustmentsLayerCollection m_layers;
		/// <summary>
		/// Held only until the first Do inserts it; set to null afterwards, so every redo must
		/// rebuild the layer from the swapper.
		/// </summary>
		[CanBeNull] private CoreLocalAdjustmentsLayer m_layer;
		private readonly int m_insertAtIndex;
		/// <summary>
		/// Non-null between construction and Do, and between Undo and the next Do; CanUndo is true
		/// only while it is null, that is after a Do that completed.
		/// </summary>
		private IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer> m_layerSwapper;
		/// <summary>
		/// Selection captured just before inserting and restored by Undo; stays -1 until Do runs.
		/// </summary>
		private int m_selectedIndexBeforeAdding = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="AddLayerAction" /> class.
		/// </summary>
		/// <param name="argCreateObjectToDiskSwapper">The function to create the object to disk swapper.</param>
		/// <param name="argLayers">The collection of all local adjustments layers.</param>
		/// <param name="argLayer">The layer to add.</param>
		/// <param name="argInsertAtIndex">The index to insert the layer at.</param>
		/// <param name="argImage">The active image.</param>
		public AddLayerAction([NotNull] Func<CoreLocalAdjustmentsLayer, IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer>> argCreateObjectToDiskSwapper, IReadWriteLocalAdjustmentsLayerCollection argLayers, CoreLocalAdjustmentsLayer argLayer, int argInsertAtIndex, [CanBeNull] ICoreImage argImage)
			: base(argImage)
		{
			m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
			m_layers = argLayers;
			m_layer = argLayer;
			m_insertAtIndex = argInsertAtIndex;

			m_layerSwapper = m_createObjectToDiskSwapper.Invoke(argLayer);
		}

		/// <inheritdoc />
		public override string Name => I18N.ADD_LOCAL_ADJUSTMENTS_LAYER;

		/// <inheritdoc />
		public override bool CanUndo => m_layerSwapper == null;

		/// <inheritdoc />
		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			try
			{
				CoreLocalAdjustmentsLayer layer;
				// On the first Do, m_layer is set and the swapper has not been swapped, so the
				// original object is inserted; after an Undo, m_layer is null and the layer must
				// come back from the swapper.
				if (m_layer == null || m_layerSwapper.IsSwappedToDisk)
				{
					SerializableCoreLocalAdjustmentsLayer result;
					if (!m_layerSwapper.TryGetValue(out result))
					{
						throw new System.Runtime.Serialization.SerializationException("Serialization of m_layerSwapper has failed in AddLayerAction.Do.");
					}

					// This builds a new layer object, so a later Undo finds this instance, not the
					// original, at m_insertAtIndex.
					layer = new CoreLocalAdjustmentsLayer(result.Mask, result.Properties, ALLATO.Core.UndoSupport.NoUndoManager.CreateForTemporaryUse("Do"));
				}
				else
				{
					layer = m_layer;
				}

				m_layer = null;
				m_selectedIndexBeforeAdding = m_layers.SelectedLayerIndex;
				m_layers.AddWithNoUndo(layer, false, m_insertAtIndex);

				// Disposing and clearing the swapper here is what makes CanUndo true.
				DisposeLayerSwapper();
			}
			catch (Exception ex)
			{
				Log.LogLineAndDebugFail("AddLayerAction do failed: " + ex.ToString());
			}
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			try
			{
				// Relies on the layer inserted by Do still being at m_insertAtIndex.
				var layer = m_layers[m_insertAtIndex];
				m_layerSwapper = m_createObjectToDiskSwapper.Invoke(layer);
				// A failed swap is only logged; removal still goes ahead, and the next Do reads
				// the layer through TryGetValue whatever the swap state.
				if (!m_layerSwapper.TrySwapToDisk())
				{
					Log.LogLineAndDebugFail("TrySwapToDisk failed in AddLayerAction.Do.");
				}

				m_layers.RemoveAtNoUndo(m_insertAtIndex);
				m_layers.SelectedLayerIndex = m_selectedIndexBeforeAdding;
			}
			catch (Exception ex)
			{
				Log.LogLineAndDebugFail("AddLayerAction undo failed: " + ex.ToString());
			}
		}

		private void DisposeLayerSwapper()
		{
			(m_layerSwapper as IDisposable)?.Dispose();
			m_layerSwapper = null;
		}
	}
}
