/*
 * Undoable removal of the retouching layer at a fixed index. Do writes the layer to disk through a
 * swapper made by the supplied factory, remembers the selected index, and removes the layer
 * without recording undo. Undo reads the swapped layer back. It merges the layer into one already
 * present for the same face, or reinserts it at the original index and restores the selection. The
 * swapper is the state shared between Do and Undo; it is disposed after a failed swap and after an
 * undo, and either way CanUndo turns false.
 */
using System.Drawing;
using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching;

internal class RemoveRetouchingLayerAction : UndoableAction
{
    public RemoveRetouchingLayerAction(
        Func<CoreRetouchingLayer, IObjectToDiskSwapper<SerializableCoreRetouchingLayer>> argCreateObjectToDiskSwapper,
        RetouchingLayerCollection argLayers, int argRemovedAtIndex)
    {
        m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
        m_layers = argLayers;
        m_removedAtIndex = argRemovedAtIndex;
    }

    public override string Name => I18N.REMOVE_LOCAL_ADJUSTMENTS_LAYER;

    /// <summary>
    /// True only between a successful swap in Do and the end of Undo.
    /// </summary>
    public override bool CanUndo => m_layerSwapper != null;

    public override void Do()
    {
        CoreRetouchingLayer? layer = m_layers[m_removedAtIndex];

        if (layer is null)
        {
            throw new NullReferenceException(
                $"Layer was NULL at index {m_removedAtIndex} when doing {nameof(RemoveRetouchingLayerAction)}. Layers count: {m_layers.Count}");
        }

        m_layerSwapper = m_createObjectToDiskSwapper(layer);

        // If the swap fails, the layer stays in the collection and the swapper is cleared, so
        // nothing was removed and nothing can be undone.
        if (m_layerSwapper == null || !m_layerSwapper.TrySwapToDisk())
        {
            Log.LogLineAndDebugFail(
                "ERROR Failed when swapping retouching layer to disk as part of RemoveRetouchingLayerAction.");
            DisposeLayerSwapper();
            return;
        }

        // Captured before removal so AddNewLayer can put the selection back as it was before this
        // action.
        m_selectedIndexBeforeRemoval = m_layers.SelectedLayerIndex;
        m_layers.RemoveAtNoUndo(m_removedAtIndex);
    }

    public override void Undo()
    {
        if (m_layerSwapper == null || !m_layerSwapper.TryGetValue(out SerializableCoreRetouchingLayer? layer))
        {
            return;
        }

        // A layer with a Face property is matched by the face's bounding box. If the collection
        // already has a layer for that face, the stored state is merged into it instead of adding
        // a second layer for the same face.
        CoreRetouchingLayer? existingLayer =
            layer.Properties.GetValue<McRetouchingFace?>("Face")?.BoundingBox is RectangleF faceBoundingBox
                ? m_layers.GetRetouchingLayerForFace(faceBoundingBox)
                : null;

        if (existingLayer != null)
        {
            UpdateExistingLayer(existingLayer, layer);
        }
        else
        {
            AddNewLayer(layer);
        }

        // Clearing the swapper makes CanUndo false and makes any further Undo return early.
        DisposeLayerSwapper();
    }

    private static void UpdateExistingLayer(CoreRetouchingLayer argLayer,
        SerializableCoreRetouchingLayer argSerializableLayer)
    {
        argLayer.SetValues(argSerializableLayer.Properties);

        SetMasks(argLayer, argSerializableLayer);
    }

    private void AddNewLayer(SerializableCoreRetouchingLayer argSerializableLayer)
    {
        var argLayer = new CoreRetouchingLayer(argSerializableLayer.Properties, ALLATO.Core.UndoSupport.NoUndoManager.CreateForTemporaryUse("AddNewLayer"));

        SetMasks(argLayer, argSerializableLayer);

        // Reinserted at the same index it was removed from, then the earlier selection is
        // restored.
        m_layers.AddWithNoUndo(argLayer, m_removedAtIndex);
        m_layers.SelectedLayerIndex = m_selectedIndexBeforeRemoval;
    }

    private static void SetMasks(CoreRetouchingLayer argLayer, SerializableCoreRetouchingLayer argSerializedLayer)
    {
        foreach (var entry in argSerializedLayer.Masks)
        {
            var (maskType, mask) = (entry.Key, entry.Value);
            // Only masks the target layer lacks are set; masks an existing layer already has are
            // kept, not overwritten.
            if (argLayer.GetMaskWithType(maskType) == null)
            {
                argLayer.SetMaskWithType(maskType, mask);
            }
        }
    }

    private void DisposeLayerSwapper()
    {
        if (m_layerSwapper is IDisposable disposableLayerSwapper)
        {
            disposableLayerSwapper.Dispose();
        }

        m_layerSwapper = null;
    }

    /// <summary>
    /// Stays -1 until Do has removed a layer.
    /// </summary>
    private int m_selectedIndexBeforeRemoval = -1;

    private readonly Func<CoreRetouchingLayer, IObjectToDiskSwapper<SerializableCoreRetouchingLayer>>
        m_createObjectToDiskSwapper;

    private readonly RetouchingLayerCollection m_layers;
    private IObjectToDiskSwapper<SerializableCoreRetouchingLayer>? m_layerSwapper;
    private readonly int m_removedAtIndex;
}
