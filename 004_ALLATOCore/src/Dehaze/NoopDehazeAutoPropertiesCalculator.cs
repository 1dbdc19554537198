/*
 * Calculator that ignores its arguments and always returns an undefined haze color with default
 * levels. These results fail the color and level checks in DehazePropertiesProvider.
 */
using ALLATO.Common;
using ALLATO.ImageCoreWrapper.Dehaze;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    public class NoopDehazeAutoPropertiesCalculator : IDehazeAutoPropertiesCalculator
    {
        /// <summary>
        /// One shared instance of the default levels is reused for every result.
        /// </summary>
        private static readonly DehazeLevels s_noDehazeLevels = new DehazeLevels(DehazeOperations.DefaultLevelsLow, DehazeOperations.DefaultLevelsHigh);

        public DehazeAutoProperties Calculate(ICoreVariant argVariant, int argLayerIndexIgnoringDisabledLayers)
        {
            return new DehazeAutoProperties(DehazeOperations.UndefinedHazeColor, s_noDehazeLevels);
        }
    }
}
