/*
 * Maps the LCC side-car adjustment property onto a variant layer through the layer's LCC get, set,
 * has and reset methods. When the given layer is not a McVariantLayer, reads and the set test
 * report nothing stored, a profile write is dropped, and a clearing write is logged as an error.
 */
using System.Collections.Generic;

using ALLATO.Framework;
using ALLATO.PluginContracts.Serialization;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
    public class McPropertyLCCSideCar : McProperty
    {
        #region constructor

        public McPropertyLCCSideCar() : base((int)EnumMcAdjustmentPropertyName.LCCSideCar)
        {
        }

        #endregion

        #region methods public

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argObj)
        {
            McVariantLayer variantLayer = argMcLayer as McVariantLayer;
            // Cleared up front so every false return leaves argObj null.
            argObj = null;

            McLCCProfile lcc = null;
            if (variantLayer?.TryGetLCC(out lcc) == true)
            {
                argObj = lcc;
                return true;
            }
            return false;
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            McVariantLayer variantLayer = argMcLayer as McVariantLayer;

            if (argValue is McLCCProfile property)
            {
                // On a non-variant layer the null-conditional call drops the profile with no log
                // entry.
                variantLayer?.SetLCC(property);
                return;
            }

            // A value that is not an McLCCProfile, null included, clears the LCC on a variant
            // layer.
            if (variantLayer is not null)
            {
                variantLayer.ResetLCC();
                return;
            }
            // Reached only when the value is not an McLCCProfile and the layer is not a
            // McVariantLayer; the layer's runtime type goes into the message.
            Log.LogError(Log.TraceTag.AdjUiInfra, "Trying to get a lcc from a wrong layer type, received type {0}.", argMcLayer.GetType());
        }

        public override bool IsPropertySet(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            return (argMcLayer as McVariantLayer)?.HasLCC() ?? false;
        }

        public override void ResetProperty(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            (argMcLayer as McVariantLayer)?.ResetLCC();
        }

        #endregion
    }
}
