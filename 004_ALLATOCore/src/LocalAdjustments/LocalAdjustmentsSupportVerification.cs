using System;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LocalAdjustments
{
    public static class LocalAdjustmentsSupportVerification
    {
        /// <summary>
        /// Check if an clone method is allowed under the current ICE version and its capability.
        /// </summary>
        public static bool IsMethodAllowed(CoreCloneMethod argMethod, CoProcessingEngine argEngine)
        {
            switch (argMethod)
            {
                case CoreCloneMethod.None:
                    return true;
                // Every method other than None (an adjustment layer), including any value added later, is
                // treated as a repair layer and needs Apex.
                default:
                    // Repair layer is only supported by Apex or higher
                    return argEngine >= CoProcessingEngine.Apex;
            }
        }

        /// <summary>
        /// Check if a property is supported by any layer.
        /// <param name="argPropertyName">The name of the property.</param>
        /// <param name="argEngine">The current ICE version</param>
        /// </summary>
        public static bool IsPropertySupportedByAnyLayer(string argPropertyName, CoProcessingEngine argEngine)
        {
            // A property listed only for repair layers still counts here; today that is only
            // LayerOpacity, which adjustment layers also list.
            return SupportedByAdjustmentLayer(argPropertyName, argEngine) || SupportedByRepairLayer(argPropertyName, argEngine);
        }

        /// <summary>
        /// Check if a property is supported by the layer specified by the clone method.
        /// <param name="argPropertyName">The name of the property.</param>
        /// <param name="argCloneMethod">The type of the layer.</param>
        /// <param name="argEngine">The current ICE version</param>
        /// </summary>
        public static bool IsPropertySupported(string argPropertyName, CoreCloneMethod argCloneMethod, CoProcessingEngine argEngine)
        {
            switch (argCloneMethod)
            {
                case CoreCloneMethod.None:
                    if (SupportedByAdjustmentLayer(argPropertyName, argEngine))
                        return true;
                    break;
                case CoreCloneMethod.Heal:
                case CoreCloneMethod.Clone:
                    if (SupportedByRepairLayer(argPropertyName, argEngine))
                        return true;
                    break;
                default:
                    // Unlike IsMethodAllowed, unknown clone methods throw here rather than being
                    // treated as repair layers.
                    throw new ArgumentOutOfRangeException($"{nameof(CoreCloneMethod)} is unknown to Supports. Name: '{argCloneMethod}'");
            }
            return false;
        }

        private static bool SupportedByAdjustmentLayer(string argPropertyName, CoProcessingEngine argEngine)
        {
            // Unknown property names are unsupported. Engines equal to or above the required one
            // pass; for example Apex110 supports an Apex100 curve property.
            return (LocalAdjustmentsSupport.AllAdjustmentLayerSupportedProperties.TryGetValue(argPropertyName, out var requiredEngine)) && !(argEngine < requiredEngine);
        }

        private static bool SupportedByRepairLayer(string argPropertyName, CoProcessingEngine argEngine)
        {
            return (LocalAdjustmentsSupport.RepairLayerSupportedProperties.TryGetValue(argPropertyName, out var requiredEngine)) && !(argEngine < requiredEngine);
        }
    }
}
