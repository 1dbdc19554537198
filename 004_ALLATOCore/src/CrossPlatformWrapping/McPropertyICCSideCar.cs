/*
 * Maps the ICC side-car adjustment property onto a variant layer, reading, writing, testing and
 * clearing it only through the layer's own ICC methods, while the non-cross-platform dictionary is
 * ignored. Every member first casts the given layer to McVariantLayer, and when that cast fails or
 * the layer is null it does nothing or reports the property as unset.
 */
using System.Collections.Generic;

using ALLATO.PluginContracts.Serialization;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
    public class McPropertyICCSideCar : McProperty
    {
        #region constructor

        public McPropertyICCSideCar() : base((int)EnumMcAdjustmentPropertyName.ICCSideCar)
        {
        }

        #endregion

        #region methods public

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argObj)
        {
            McVariantLayer variantLayer = argMcLayer as McVariantLayer;
            // Cleared up front so every false return, including one for a non-variant layer,
            // leaves argObj null.
            argObj = null;

            McICCProfile icc = null;
            // Comparing with true folds the null result of a missing layer into false.
            if (variantLayer?.TryGetICC(out icc) == true)
            {
                argObj = icc;
                return true;
            }
            return false;
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            McVariantLayer variantLayer = argMcLayer as McVariantLayer;

            // Any value that is not a profile, null included, falls through to clearing the ICC
            // instead of being stored.
            if (argValue is McICCProfile property)
            {
                variantLayer?.SetICC(property);
                return;
            }
            if (variantLayer is not null)
            {
                variantLayer.ResetICC();
            }
        }

        public override bool IsPropertySet(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            // Tests for an ICC id on the layer rather than fetching the profile.
            return (argMcLayer as McVariantLayer)?.HasICCId() ?? false;
        }

        public override void ResetProperty(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            (argMcLayer as McVariantLayer)?.ResetICC();
        }

        #endregion
    }
}
