/*
 * Converts a colour property between the native McRGB32F and ColorRGB, copying R, G and B one to
 * one. An absent property reads as false with null.
 */
using System.Collections.Generic;
using ALLATO.Common;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping {
    internal class McPropertyRGB32F : McProperty {
        public McPropertyRGB32F(int argPropertyEnumName) : base(argPropertyEnumName) { }

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
        {
            McRGB32F val;
            if (!argMcLayer.TryGetRGB32F(PropertyEnumName, out val))
            {
                argValue = null;
                return false;
            }
            argValue = new ColorRGB(val.R, val.G, val.B);
            return true;
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            // argValue must be a ColorRGB, or the cast throws.
            var v = ((ColorRGB) argValue);
            argMcLayer.SetRGB32F(PropertyEnumName, new McRGB32F(v.R, v.G, v.B));
        }
    }
}
