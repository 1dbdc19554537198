/*
 * Holds the outcome of applying a style: an error code plus the names of properties that caused
 * trouble. It also translates layer-selector errors into this error code.
 */
using System.ComponentModel;

namespace ALLATO.Core.StylesSupport
{
    public class StyleApplicationResultInfo
    {
        public enum StyleSetterError
        {
            NoError,
            MaxLayersReached,
            NamedLayerCouldNotBeFound,
            VariantNotEditable,
            LocalIccNotFound,
			CantApplyToRepairLayer,
			StyleContainsSettingsThatAreUnsupportedOnLocalAdjLayers,
			NoLayers,
        }

        public StyleSetterError SetError { get; set; }
		public string[] ProblematicProperties { get; }

		public StyleApplicationResultInfo(StyleSetterError argError, string[] argProblematicProperties = null)
        {
            SetError = argError;
			// A null argument becomes an empty array, so callers can iterate ProblematicProperties
			// without a null check.
			ProblematicProperties = argProblematicProperties ?? new string[0];
        }

        /// <summary>
        /// True for any error other than NoError, whether or not problematic properties were given.
        /// </summary>
        public bool Any
        {
            get { return SetError != StyleSetterError.NoError; }
        }

        /// <summary>
        /// Only four LayerSelectorError values have a mapping; any other value throws
        /// InvalidEnumArgumentException instead of being treated as no error.
        /// </summary>
        public static StyleSetterError ConvertLayerSelectorErrorToStyleSetterError(LayerSelectorError argError)
        {
            switch (argError)
            {
                case LayerSelectorError.NoError:
                    return StyleSetterError.NoError;

                case LayerSelectorError.MaxLayersReached:
                    return StyleSetterError.MaxLayersReached;

                case LayerSelectorError.NamedLayerCouldNotBeFound:
                    return StyleSetterError.NamedLayerCouldNotBeFound;

                case LayerSelectorError.NoLayers:
                    return StyleSetterError.NoLayers;

                default:
                    throw new InvalidEnumArgumentException($"{argError} is an unknown enum value");
            }
        }
    }
}
