using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Presets;

namespace ALLATO.Core.MatchLook
{
    /// <summary>
    /// Applies a match-look preset (the reference looks and what to match of them, with the
    /// tool's <see cref="Model"/>) to a variant: on a given layer, on a new layer or as settings of
    /// the background layer. Matching a look is the image engine's analysis of the reference and
    /// target images; the engine's stand-in has none, so no look settings are found and nothing
    /// is applied: the layer stays as it is, no new layer is made and no background settings
    /// come back.
    /// </summary>
    public class MatchLookManager
    {
        public MatchLookManager(MatchLookModel argModel)
        {
            Model = argModel;
        }

        public MatchLookModel Model { get; }

        /// <summary>
        /// Whether the tool applies a look on a new layer (the model's setting). The style setter
        /// asks here, so applying any style does not load the model, whose WPF thumbnails Mono
        /// cannot load.
        /// </summary>
        public bool ApplyToNewLayer => Model.ApplyToNewLayer;

        public void ApplyPresetOnLayer(ICoreVariant argVariant, MatchLookPresetModel argPreset, ref CoreLocalAdjustmentsLayer argLayer, IMatchLookErrorHandler argErrorHandler)
        {
            var settings = GetBackgroundLayerStyleSettings(argVariant, argPreset);
            if (settings != null && argLayer != null)
            {
                argLayer.SetValues(settings);
            }
        }

        public CoreLocalAdjustmentsLayer ApplyPresetOnNewLayer(ICoreVariant argVariant, MatchLookPresetModel argPreset)
        {
            return null;
        }

        public IPropertySet GetBackgroundLayerStyleSettings(ICoreVariant argVariant, MatchLookPresetModel argPreset)
        {
            return null;
        }
    }
}
