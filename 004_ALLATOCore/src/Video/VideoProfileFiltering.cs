/*
 * Builds a copy of a variant reduced to the settings a video profile supports. FilterVariant
 * creates a fresh variant from the same core image and processing engine and copies the global
 * adjustments, optionally minus a fixed list of unsupported keys. It then clones only the enabled
 * local layers whose mask is one constant value of full opacity, or zero when allowed, and unsets
 * the unsupported keys on each clone. ValidateLayer applies the same layer test for reporting.
 */
using System;
using System.Linq;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Video
{
    /// <summary>
    /// Restricts the set of instructions in a variant to a subset allowed for a video profile.
    /// </summary>
    public sealed class VideoProfileFiltering
    {
        public ICoreVariant FilterVariant(ICoreVariant argVariant, bool argDoFilterAdjustments, bool argIncludeEmptyLayer)
        {
            // The temporary variant is created with defaults set, so any key not copied below
            // keeps its default value.
            ICoreVariant resultVariant = CreateVariant(argVariant);
            if (resultVariant == null)
            {
                Log.LogLineApplication("Failed to filter variant due to creating a temp variant failed.");
                return null;
            }
            IReadOnlyPropertySet supportedAdjustments = argVariant.Settings.GetAdjustments(false);
            // When filtering, only keys the source reports as adjusted and not in the unsupported
            // list are fetched. Otherwise the whole adjustment set is copied, unsupported keys
            // included.
            IReadOnlyPropertySet variantAdjustments = argDoFilterAdjustments ? supportedAdjustments.GetValues(
                argVariant.GetAdjustedKeys().Except(s_unsupportedAdjustments).ToArray()) : supportedAdjustments;
            resultVariant.SetValues(variantAdjustments);
            // The cloned layers are given the result variant's undo manager instead of the source
            // variant's.
            resultVariant.LocalAdjustmentsLayers = FilterLocalAdjustments(argVariant.LocalAdjustmentsLayers, resultVariant.UndoManager, argIncludeEmptyLayer);
            return resultVariant;
        }

        private static ILocalAdjustmentsLayerCollection FilterLocalAdjustments(ILocalAdjustmentsLayerCollection argInputLayers, IUndoManager argVariantUndoManager, bool argIncludeEmptyLayer)
        {
            // FastClone receives the support test as a filter, so rejected layers are not in the
            // result. The key cleanup below runs only over the layers it returns.
            ILocalAdjustmentsLayerCollection resultLayers = argInputLayers.FastClone(layer => IsLayerSupported(layer, argIncludeEmptyLayer), argVariantUndoManager);
            foreach (CoreLocalAdjustmentsLayer layer in resultLayers)
            {
                foreach (string key in layer.GetSetKeys())
                {
                    if (s_unsupportedAdjustments.Contains(key))
                    {
                        layer.UnsetValue(key);
                    }
                }
            }
            return resultLayers;
        }

        public static VideoProfileLayerSupport ValidateLayer(ICoreLocalAdjustmentsLayer argLayer, bool argIncludeEmptyLayer)
        {
            bool supported = IsLayerSupported(argLayer, argIncludeEmptyLayer);
            // The layer's name, enabled state and clone/heal flag are returned together with the
            // support result.
            return new VideoProfileLayerSupport(argLayer.Name, argLayer.LayerEnabled, argLayer.IsCloneOrHealLayer, supported);
        }

        private static bool IsLayerSupported(ICoreLocalAdjustmentsLayer argLayer, bool argIncludeEmptyLayer)
        {
            // Because && binds tighter than ||, the test reads: mask equals 1, or
            // (argIncludeEmptyLayer and mask equals 0). A constant 0.5 fails. A constant 0 passes
            // only when argIncludeEmptyLayer is true. A non-constant mask always fails.
            // Short-circuiting means the mask value is compared only after IsConstant has
            // succeeded.
            return argLayer.LayerEnabled && // only enabled layers are included
                   argLayer.Mask.IsConstant(out float constantMaskValue) && // only constant masks
                   (constantMaskValue == 1f || argIncludeEmptyLayer && constantMaskValue == 0); // only full opacity or empty layers are included
        }

        private static ICoreVariant CreateVariant(ICoreVariant argVariant)
        {
            // The new variant gets this dedicated manager from NoUndoManager.CreateForNoUndo, not
            // the source variant's undo manager.
            NoUndoManager undoManager = NoUndoManager.CreateForNoUndo("CreateVariant");
            return argVariant.CoreImage.CreateCoreVariantWithoutAdding(argVariant.ProcessingEngine, argDisableDefaultLensCorrection: false, argApplyEmbeddedStyle: false, argSetVariantDefaults: true, argNewVariantUndoManager: undoManager);
        }

        // Base characteristics.
        public static readonly string[] BaseCharacteristics = { "ColorProfile", "TechnicalProcessingMethod" };

        // LCC keys.
        public static readonly string[] Lcc = { "LensLccBitmapHash", "LCCSideCarInMemory", "LensColorCast", "LensLccDustRemovalEnabled", "LensLccLightFalloff", "LensLccLightFalloffAmount" };

        /// <summary>
        /// Each key group here is concatenated into s_unsupportedAdjustments. Static fields
        /// initialize in textual order, so these arrays must stay declared above that list.
        /// Otherwise Concat would receive null and throw during type initialization.
        /// </summary>
        public static readonly string[] LensCorrection =
        {
            // Lens profile and corrections
            "LensId", "LensRevisionId", "ChromaticAberrationEnabled", "ChromaticAberrationOrigin", "ChromaticAberrationLens",
            "ChromaticAberrationCustom", "ChromaticAberrationCustomName", "LensDiffractionCorrectionEnabled",
            "AllowDistortedCorners",
            // Distortion and vignette
            "LensGeometricAberrationAmount", "LensGeometricAberrationCurve", "LensGeometricAberrationType",
            "LensGeometricAberrationScale",
            "LensLightFallOffAmount", "LensLightFallOffCurve",
            // Sharpness / Contrast
            "LensRadialBlurAmount", "LensRadialBlurRadialCurve", "LensRadialBlurTransverseCurve",
            // Shift / Tilt
            "Shift", "ShiftDirection", "Tilt", "TiltDirection", "LensShiftXY"
        };
        // Noise reduction stuff.
        public static readonly string[] NoiseReduction = { "NoiseReductionAmount", "NoiseDetailsAmount", "ColorNoiseReductionAmount", "CleanNoiseAmount" };
        // Sharpening.
        public static readonly string[] Sharpening = { "UnsharpMaskAmount", "UnsharpMaskRadius", "UnsharpMaskThreshold", "UnsharpMaskHalo" };

        // Unsupported Settings keys.
        private static readonly string[] s_unsupportedAdjustments = new[] { "WhiteBalance", "SpotRemovalList" }.Concat(BaseCharacteristics).Concat(Lcc).Concat(LensCorrection).Concat(
              Sharpening).Concat(NoiseReduction).ToArray();
    }
}
