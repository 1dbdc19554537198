/*
 * Keeps the mask adjustment property in two places: the mask object sits in the non-cross-platform
 * dictionary under the "Mask" key, while the cross-platform layer holds only the mask's GUID under
 * this property's enum id. Reads and the set test look only at the dictionary, so the layer-side
 * GUID is written for the layer alone. SetValue is the one writer that fills both places, and
 * ResetProperty removes the dictionary entry before delegating to the base reset for the layer
 * side.
 */
using System.Collections.Generic;

using ALLATO.Core.LocalAdjustments;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.PluginContracts.Serialization;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
    internal class McPropertyMask : McProperty
    {
        #region creator

        public McPropertyMask()
            : base((int)EnumMcAdjustmentPropertyName.Mask)
        {
        }

        #endregion

        #region methods public

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
        {
            // argMcLayer is not consulted, so a GUID on the layer with no dictionary entry reads
            // as absent.
            return argNotCrossPlatformLayer.TryGetValue("Mask", out argValue);
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            // The raw value is stored before any type check, so null or an unexpected type also
            // lands under "Mask".
            argNotCrossPlatformLayer["Mask"] = argValue;
            LocalAdjustmentsMask localAdjustmentsMask = argValue as LocalAdjustmentsMask;

            if (localAdjustmentsMask != null)
            {
                // Only the GUID crosses to the layer; the mask object itself stays in the
                // dictionary.
                argMcLayer.SetGuid(PropertyEnumName, localAdjustmentsMask.GUID);
            }
            else
            {
                if (argValue is null)
                {
                    // The layer entry is unset, but the "Mask" key remains with a null value, so
                    // IsPropertySet still reports true until ResetProperty removes it.
                    argMcLayer.UnSet(PropertyEnumName);
                }
                else
                {
                    // Any other type is logged and the layer side is left untouched, though the
                    // dictionary already holds the value.
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.AdjUiInfra, "An object of type " + argValue.GetType() + " was passed as argument in a McPropertyMask.");
                }
            }
        }

        public override bool IsPropertySet(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            // Presence of the key decides, not whether the stored value is null.
            return argNotCrossPlatformLayer.ContainsKey("Mask");
        }

        public override void ResetProperty(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
        {
            argNotCrossPlatformLayer.Remove("Mask");
            base.ResetProperty(argMcLayer, argNotCrossPlatformLayer);
        }

        #endregion
    }
}
