// Stand-in for the bridge between the model engine and the image engine (GARTARO.MC2ICWrapper) that
// translates a variant's model settings into the image engine's process settings: that translation
// is the engines' own. It fills in only the image's raw size (from the model's image values) and
// gives back the crop the variant layer holds (the whole image when it holds none), which the
// callers apply themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;
using ImgCore;

namespace GARTARO.MC2ICWrapper
{
    public static class IcSettingsFillerWrapper
    {
        /// <summary>
        /// argIcProcessSettings points at the caller's marshalled IC_ProcessSettings; argIcProcEngine
        /// is the image engine's processing engine.
        /// </summary>
        public static CropRectangle GetSettings(McImage argImage, McVariantLayer argLayer, IntPtr argIcProcessSettings, int argIcProcEngine, bool argFillForUpdate)
        {
            return GetCrop(argImage, argLayer, argIcProcessSettings);
        }

        /// <summary>
        /// argUsedRetouchingLayers gets the indexes of the retouching layers the settings use: every
        /// layer of the variant.
        /// </summary>
        public static CropRectangle GetSettings(McImage argImage, McVariantManagedHandle argVariant, IntPtr argIcProcessSettings, int argIcProcEngine,
                                                List<int> argUsedRetouchingLayers, string argHairRemovalMapPath)
        {
            var retouchingLayers = argVariant.GetRetLayers();
            for (int i = 0; i < retouchingLayers.Length(); i++)
            {
                argUsedRetouchingLayers?.Add(i);
            }
            return GetCrop(argImage, argVariant.Layer, argIcProcessSettings);
        }

        /// <summary>
        /// Leaves the local adjustment's engine settings as they are.
        /// </summary>
        public static void GetMaskSettings(McLocalAdjustmentsLayer argLayer, ref IC_LocalAdjustCfg argLayerSettings, bool argPreparingSettingsForUpdateApi)
        {
        }

        /// <summary>
        /// argIcProcessSettings is the marshaller's handle to its box of the settings.
        /// </summary>
        private static CropRectangle GetCrop(McImage argImage, McVariantLayer argLayer, IntPtr argIcProcessSettings)
        {
            int width = 0, height = 0;
            if (argImage != null && argImage.TryGetImageWidth(out width) && argImage.TryGetImageHeight(out height))
            {
                var settings = (StrongBox<IC_ProcessSettings>)GCHandle.FromIntPtr(argIcProcessSettings).Target;
                settings.Value.imageProcessSettings.rawWidth = width;
                settings.Value.imageProcessSettings.rawHeight = height;
            }
            var crop = argLayer?.GetSetValues().Select(x => x.Value).OfType<CropRectangle>().Select(x => (CropRectangle?)x).FirstOrDefault();
            return crop ?? new CropRectangle(width / 2f, height / 2f, width, height);
        }
    }
}
