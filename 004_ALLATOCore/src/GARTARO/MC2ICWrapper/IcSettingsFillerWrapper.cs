// Stand-in for the bridge between the model engine and the image engine (GARTARO.MC2ICWrapper) that
// translates a variant's model settings into the image engine's process settings: that translation
// is the engines' own. It fills nothing in the settings it is handed and gives back the crop the
// variant layer holds (an empty crop when it holds none), which the callers apply themselves.
using System;
using System.Collections.Generic;
using System.Linq;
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
            return GetCrop(argLayer);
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
            return GetCrop(argVariant.Layer);
        }

        /// <summary>
        /// Leaves the local adjustment's engine settings as they are.
        /// </summary>
        public static void GetMaskSettings(McLocalAdjustmentsLayer argLayer, ref IC_LocalAdjustCfg argLayerSettings, bool argPreparingSettingsForUpdateApi)
        {
        }

        private static CropRectangle GetCrop(McVariantLayer argLayer)
        {
            var crop = argLayer?.GetSetValues().Select(x => x.Value).OfType<CropRectangle>().Select(x => (CropRectangle?)x).FirstOrDefault();
            return crop ?? new CropRectangle();
        }
    }
}
