/*
 * Bundles the image-core process settings with the rotation, processing mode, canvas-constrained
 * crop, overlay and recipe scales, and watermark settings and text. The constructor copies each
 * argument into a public field. IcProcessSettings and OverlaysProportionalScale are writable
 * fields, while the rest are readonly, so only those two can change after construction.
 */
using ImgCore;
using ALLATO.Core.ModelEntities;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing
{
    public sealed class ThumbnailOverlayOnlyVariantProcessSettings
    {
        public IC_ProcessSettings IcProcessSettings;
        public readonly float Rotation;
        public readonly ProcessingMode ProcessingMode;
        public readonly CropRectangle CropCanvasConstrained;
        public float OverlaysProportionalScale;
        public readonly float RecipeScale;
        public readonly IWatermarkProcessingSettings WatermarkProcessingSettings;
        public readonly string WatermarkText;

        /// <summary>
        /// The ref parameter is only read here; the constructor never assigns it back.
        /// </summary>
        public ThumbnailOverlayOnlyVariantProcessSettings(
            ref IC_ProcessSettings argIcProcessSettings,
            float argRotation,
            ProcessingMode argProcessingMode,
            CropRectangle argCropCanvasConstrained,
            float argOverlaysProportionalScale,
            float argRecipeScale,
            IWatermarkProcessingSettings argWatermarkProcessingSettings,
            string argWatermarkText)
        {
            IcProcessSettings = argIcProcessSettings;
            Rotation = argRotation;
            this.ProcessingMode = argProcessingMode;
            CropCanvasConstrained = argCropCanvasConstrained;
            OverlaysProportionalScale = argOverlaysProportionalScale;
            RecipeScale = argRecipeScale;
            WatermarkProcessingSettings = argWatermarkProcessingSettings;
            WatermarkText = argWatermarkText;
        }
    }
}
