/*
 * Undoable removal of the local adjustments layer at a fixed index, keeping the removed layer in a
 * swapper created by the supplied factory and moved to disk. Do removes the layer only once the
 * swap succeeds. Undo builds a new layer from the swapper's value, reinserts it at the same index,
 * restores the selection and disposes the swapper, so the next Do creates a fresh one.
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
	/// Undo action for removing a LocalAdjustments layer.
	/// </summary>
	internal class RemoveLayerAction : GeometryAwareAction
	{
		[NotNull] private readonly Func<CoreLocalAdjustmentsLayer, IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer>> m_createObjectToDiskSwapper;
		private readonly IReadWriteLocalAdjustmentsLayerCollection m_layers;
		private readonly int m_removedAtIndex;
		/// <summary>
		/// Non-null only between a successful Do and its Undo, which is exactly when CanUndo is
		/// true.
		/// </summary>
		private IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer> m_layerSwapper;
		private int m_selectedIndexBeforeRemoval = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveLayerAction" /> class.
		/// </summary>
		/// <param name="argCreateObjectToDiskSwapper">The function to create the object to disk swapper.</param>
		/// <param name="argLayers">The collection of all local adjustments layers.</param>
		/// <param name="argImage">The active image.</param>
		/// <param name="argRemovedAtIndex">The index the layer got removed at.</param>
		public RemoveLayerAction([NotNull] Func<CoreLocalAdjustmentsLayer, IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer>> argCreateObjectToDiskSwapper, IReadWriteLocalAdjustmentsLayerCollection argLayers, ICoreImage argImage, int argRemovedAtIndex) : base(argImage)
		{
			m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
			m_layers = argLayers;
			m_removedAtIndex = argRemovedAtIndex;
		}

		/// <inheritdoc />
		public override string Name => I18N.REMOVE_LOCAL_ADJUSTMENTS_LAYER;

		/// <inheritdoc />
		public override bool CanUndo => m_layerSwapper != null;

		/// <inheritdoc />
		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Do has no try/catch, so the exception thrown below for a null layer reaches the
			// caller.
			var layer = m_layers[m_removedAtIndex];
			if (layer == null)
			{
				throw new NullReferenceException(
					$"Layer was NULL at index {m_removedAtIndex} when Do() of {nameof(RemoveLayerAction)}. Layers count {m_layers.Count}");
			}

			m_layerSwapper = m_createObjectToDiskSwapper.Invoke(layer);
			// If the factory returns null or the swap fails, the layer stays in the collection and
			// the swapper is cleared, so CanUndo stays false.
			if (m_layerSwapper == null || !m_layerSwapper.TrySwapToDisk())
			{
				Log.LogLineAndDebugFail("ERROR Failed when swapping layer to disk as part of RemoveLayerAction.");
				DisposeLayerSwapper();
				return;
			}

			// Captured before removal so that Undo can put the selection back as it was.
			m_selectedIndexBeforeRemoval = m_layers.SelectedLayerIndex;
			m_layers.RemoveAtNoUndo(m_removedAtIndex);
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			SerializableCoreLocalAdjustmentsLayer result;
			// Without a swapper, because Do failed, was skipped or was already undone, Undo does
			// nothing.
			if (m_layerSwapper == null || !m_layerSwapper.TryGetValue(out result))
			{
				return;
			}

			// A new layer object is built, so a later redo removes this instance, not the
			// original.
			var layer = new CoreLocalAdjustmentsLayer(result.Mask, result.Properties, ALLATO.Core.UndoSupport.NoUndoManager.CreateForTemporaryUse("Undo"));
			m_layers.AddWithNoUndo(layer, false, m_removedAtIndex);
			m_layers.SelectedLayerIndex = m_selectedIndexBeforeRemoval;

			// Clears the swapper, which makes CanUndo false until the next Do.
			DisposeLayerSwapper();
		}

		private void DisposeLayerSwapper()
		{
			(m_layerSwapper as IDisposable)?.Dispose();
			m_layerSwapper = null;
		}
	}
}
