using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.StylesSupport;

public class LayerSelectorStyleLayer : ILayerSelector
{
    [NotNull]
    public static ILayerSelector Instance { get; } = new LayerSelectorStyleLayer();

    /// <summary>
    /// Always succeeds with a null layer.
    /// </summary>
    public LayerSelectorError SelectLayer(ICoreVariant argVariant, out LocalAdjustments.CoreLocalAdjustmentsLayer? argLayer)
    {
        // No layer: apply the style itself to the variant
        argLayer = null;
        return LayerSelectorError.NoError;
    }
}

public class LayerSelectorActiveLayer : ILayerSelector
{
    [NotNull]
    public static ILayerSelector Instance { get; } = new LayerSelectorActiveLayer();

    /// <summary>
    /// A null variant gives a null layer but still reports NoError, and so does having no active
    /// layer.
    /// </summary>
    public LayerSelectorError SelectLayer(ICoreVariant argVariant, out LocalAdjustments.CoreLocalAdjustmentsLayer? argLayer)
    {
        // Use the selected layer if available
        argLayer = argVariant?.LocalAdjustmentsLayers.ActiveLayer;
        return LayerSelectorError.NoError;
    }
}

public class LayerSelectorTopMost : ILayerSelector
{
    [NotNull]
    public static ILayerSelector Instance { get; } = new LayerSelectorTopMost();

    /// <summary>
    /// The last layer in the collection counts as the top-most one. NoLayers is returned when the
    /// variant is null or has no layers.
    /// </summary>
    public LayerSelectorError SelectLayer(ICoreVariant argVariant, out LocalAdjustments.CoreLocalAdjustmentsLayer? argLayer)
    {
        // Tag the style onto the Top-Most layer
        argLayer = argVariant?.LocalAdjustmentsLayers.LastOrDefault();
        if (argLayer != null)
        {
            return LayerSelectorError.NoError;
        }

        return LayerSelectorError.NoLayers;
    }
}

public class LayerSelectorNewLayer : ILayerSelector
{
    [NotNull]
    public static ILayerSelector Instance { get; } = new LayerSelectorNewLayer();

    /// <summary>
    /// Adds a new adjustment layer on top and selects it; MaxLayersReached when the variant takes
    /// no more layers, NoLayers without a variant.
    /// </summary>
    public LayerSelectorError SelectLayer(ICoreVariant argVariant, out LocalAdjustments.CoreLocalAdjustmentsLayer? argLayer)
    {
        argLayer = null;
        if (argVariant == null)
        {
            return LayerSelectorError.NoLayers;
        }
        if (!argVariant.LocalAdjustmentsLayers.CanMoreLayersBeAdded())
        {
            return LayerSelectorError.MaxLayersReached;
        }

        argLayer = LocalAdjustments.CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(argVariant.CoreImage, argVariant);
        argVariant.LocalAdjustmentsLayers.Add(argLayer, argVariant.CoreImage);
        return LayerSelectorError.NoError;
    }
}
