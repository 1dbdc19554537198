/*
 * Bundles image-core process settings, a rotation and a local adjustments layer collection. Only
 * IcProcessSettings stays writable after construction, and its ref argument is only read.
 */
using ImgCore;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.DestinationProcessing
{
    public sealed class ThumbnailWithoutOverlayVariantProcessSettings
    {
        public IC_ProcessSettings IcProcessSettings;
        public readonly float Rotation;
        public readonly LocalAdjustmentsLayerCollection Layers;

        public ThumbnailWithoutOverlayVariantProcessSettings(
            ref IC_ProcessSettings argIcProcessSettings,
            float argRotation,
            LocalAdjustmentsLayerCollection argLayers)
        {
            IcProcessSettings = argIcProcessSettings;
            Rotation = argRotation;
            Layers = argLayers;
        }
    }
}
