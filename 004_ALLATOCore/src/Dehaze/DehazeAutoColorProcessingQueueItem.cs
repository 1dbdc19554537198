/*
 * Describes one request for a dehaze auto-color calculation. It records the variant, the layer
 * index counted with and without disabled layers, whether the request was manual, and a queue key.
 * The constructor is private, and the two factory methods decide between the background layer and
 * a specific layer. Items are read-only after construction.
 */
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    internal class DehazeAutoColorProcessingQueueItem
    {
        [NotNull]
        public ICoreVariant Variant { get; }
        public int LayerIndex { get; }
        public int LayerIndexIgnoringDisabledLayers { get; }
        public bool IsManualRecalculate { get; }
        public DehazeAutoColorProcessingQueue.QueueKey QueueKey { get; }

        /// <summary>
        /// Index used for the background layer. It fills both index properties, so a background
        /// item never refers to a real layer.
        /// </summary>
        private const int c_backgroundLayerIndex = -1;

        private DehazeAutoColorProcessingQueueItem ([NotNull] ICoreVariant argVariant, int argLayerIndex, int argLayerIndexIgnoringDisabledLayers, bool argIsManualRecalculate)
        {
            Variant = argVariant;
            LayerIndex = argLayerIndex;
            LayerIndexIgnoringDisabledLayers = argLayerIndexIgnoringDisabledLayers;
            IsManualRecalculate = argIsManualRecalculate;
            // The key uses only the variant UUID and LayerIndex. For example, two background items
            // for the same variant both get the key (UUID, -1).
            QueueKey = new DehazeAutoColorProcessingQueue.QueueKey(Variant.UUID, LayerIndex);
        }

        public static DehazeAutoColorProcessingQueueItem CreateForBackgroundLayer([NotNull] ICoreVariant argVariant, bool argIsManualRecalculate)
        {
            return new DehazeAutoColorProcessingQueueItem(argVariant, c_backgroundLayerIndex, c_backgroundLayerIndex, argIsManualRecalculate);
        }

        public static DehazeAutoColorProcessingQueueItem CreateForLayer([NotNull] ICoreVariant argVariant, int argLayerIndex, int argLayerIndexIgnoringDisabledLayers, bool argIsManualRecalculate)
        {
            return new DehazeAutoColorProcessingQueueItem(argVariant, argLayerIndex, argLayerIndexIgnoringDisabledLayers, argIsManualRecalculate);
        }
    }
}
