/*
 * Message carrying the clone method of a newly created local adjustments layer.
 */
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments.Messaging
{
    public record LayerCreatedMessage
    {
        public CoreCloneMethod LayerMethod { get; set; }
        public LayerCreatedMessage(CoreCloneMethod argLayerMethod)
        {
            LayerMethod = argLayerMethod;
        }
    }

}
