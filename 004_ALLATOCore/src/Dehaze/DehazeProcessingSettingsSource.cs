/*
 * Chooses the haze color that processing should use for a variant or for a layer. A false result
 * means no automatic color applies, either because no dehaze is set or because a valid manual
 * color exists. In that case the out value stays undefined.
 */
using ALLATO.Common;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    internal static class DehazeProcessingSettingsSource
    {
        internal static bool TryGetDehazeColorForVariant([NotNull] IReadOnlyPropertySet argVariantProperties,
            out ColorRGB argDehazeColor)
        {
            // The out value is set first, so every false return leaves it undefined.
            argDehazeColor = DehazeOperations.UndefinedHazeColor;

            if (!DehazePropertiesProvider.AnyDehazeApplied(argVariantProperties))
            {
                return false;
            }

            // A valid manual color takes precedence, so the automatic color is not reported.
            if (DehazePropertiesProvider.ContainsValidManualDehaze(argVariantProperties))
            {
                return false;
            }

            argDehazeColor = DehazePropertiesProvider.GetVariantAutoDehazeColor(argVariantProperties);
            return true;
        }

        internal static bool TryGetDehazeColorForLayer([NotNull] IReadOnlyPropertySet argLayerProperties,
            [NotNull] IReadOnlyPropertySet argVariantProperties, out ColorRGB argDehazeColor)
        {
            argDehazeColor = DehazeOperations.UndefinedHazeColor;

            if (!DehazePropertiesProvider.AnyDehazeApplied(argLayerProperties))
            {
                return false;
            }

            if (DehazePropertiesProvider.ContainsValidManualDehaze(argLayerProperties))
            {
                return false;
            }

            // The layer falls back in this order: its own calculated color, then the variant's
            // manual DehazeColor, then the variant's automatic color. Example: a layer with no
            // calculated color on a variant with a defined DehazeColor returns that variant color.
            if (DehazePropertiesProvider.TryGetValidDehazeColor(argLayerProperties, DehazePropertyNames.CalculatedDehazeColor, out var calculatedDehazeColor))
            {
                argDehazeColor = calculatedDehazeColor;
                return true;
            }

            if (DehazePropertiesProvider.TryGetValidDehazeColor(argVariantProperties, DehazePropertyNames.DehazeColor, out var colorOfTopmostActiveLayer))
            {
                argDehazeColor = colorOfTopmostActiveLayer;
                return true;
            }

            // This last step always succeeds, because GetVariantAutoDehazeColor falls back to a
            // color derived from white balance.
            argDehazeColor = DehazePropertiesProvider.GetVariantAutoDehazeColor(argVariantProperties);
            return true;
        }
    }
}
