/*
 * Static checks and lookups over property sets for dehaze. A color counts as valid only when the
 * property exists and DehazeOperations considers it defined. Schedulers and processing-settings
 * code combine these checks to decide whether to calculate automatic colors and which color to
 * use.
 */
using ALLATO.Common;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    public static class DehazePropertiesProvider
    {
        public static bool AnyDehazeApplied([NotNull] IReadOnlyPropertySet argProperties)
        {
            // False when the amount is missing or exactly 0. Any other value, including a negative
            // one, counts as applied.
            if (!argProperties.TryGetValue(DehazePropertyNames.DehazeAmount, out float dehazeAmount) ||
                dehazeAmount == 0)
            {
                return false;
            }

            return true;
        }

        public static bool ContainsValidManualDehaze([NotNull] IReadOnlyPropertySet argProperties)
        {
            // A manual dehaze is a defined color stored under DehazeColor.
            return TryGetValidDehazeColor(argProperties, DehazePropertyNames.DehazeColor, out _);
        }

        public static bool TryGetValidDehazeColor([NotNull] IReadOnlyPropertySet argLayerProperties,
            [NotNull] string argPropertyName, out ColorRGB argDehazeColor)
        {
            if (argLayerProperties.TryGetValue(argPropertyName, out argDehazeColor) && DehazeOperations.IsHazeColorDefined(argDehazeColor))
            {
                return true;
            }

            return false;
        }

        public static ColorRGB GetVariantAutoDehazeColor([NotNull] IReadOnlyPropertySet argVariantProperties)
        {
            ColorRGB result;
            // The calculated color is preferred, and an initial color derived from white balance
            // is the fallback.
            if (argVariantProperties.TryGetValue(DehazePropertyNames.CalculatedDehazeColor, out ColorRGB calculatedDehazeColor) &&
                DehazeOperations.IsHazeColorDefined(calculatedDehazeColor))
            {
                result = calculatedDehazeColor;
            }
            else
            {
                result = CalculateInitialAutoHazeColor(argVariantProperties);
            }

            return result;
        }

        public static ColorRGB CalculateInitialAutoHazeColor([NotNull] IReadOnlyPropertySet argVariantProperties)
        {
            var whiteBalance = argVariantProperties.GetValue<ColorRGB>(PropertyNames.WhiteBalance);
            return DehazeOperations.CalculateInitialAutoHazeColor(whiteBalance);
        }

        public static bool ContainsValidDehazeProperties([NotNull] IPropertySet argPropertySet)
        {
            // Either a manual color or a calculated color is enough. The manual one is checked
            // first.
            if (ContainsValidManualDehaze(argPropertySet))
            {
                return true;
            }

            if (ContainsValidCalculatedDehazeColor(argPropertySet))
            {
                return true;
            }

            return false;
        }

        public static bool ContainsValidCalculatedDehazeColor([NotNull] IReadOnlyPropertySet argProperties)
        {
            return argProperties.TryGetValue(DehazePropertyNames.CalculatedDehazeColor, out ColorRGB calculatedDehazeColor) &&
                   DehazeOperations.IsHazeColorDefined(calculatedDehazeColor);
        }

        public static bool ContainsValidDehazeLevels([NotNull] IReadOnlyPropertySet argProperties)
        {
            // Both bounds must differ from their defaults. For example, a default low level with a
            // custom high level returns false.
            var levelsLow = argProperties.GetValue<ColorRGB>(DehazePropertyNames.DehazeLevelLow);
            var levelsHigh = argProperties.GetValue<ColorRGB>(DehazePropertyNames.DehazeLevelHigh);

            // Dehaze Levels might have the default values because of migration from previous versions
            // of the file format that didn't handle these properties.
            return levelsLow != DehazeOperations.DefaultLevelsLow && levelsHigh != DehazeOperations.DefaultLevelsHigh;
        }
    }
}
