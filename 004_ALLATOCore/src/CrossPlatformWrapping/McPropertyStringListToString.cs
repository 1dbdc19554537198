/*
 * Stores a list of strings in the native dictionary as a single comma-joined string and splits it
 * back on read.
 */
using System;
using System.Collections.Generic;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping {
    internal class McPropertyStringListToString : McProperty {
        public McPropertyStringListToString(int argPropertyEnumName) : base(argPropertyEnumName) { }

        public override bool TryGetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
        {
            string val;
            if (!argLayer.TryGetString(PropertyEnumName, out val))
            {
                argValue = null;
                return false;
            }

            // A stored null string reads as true with a null value, while a missing key reads as
            // false.
            if (val == null)
            {
                argValue = null;
            }
            else
            {
                // Empty entries are dropped, so "a,,b" reads back as ["a", "b"], an empty string
                // gives an empty list, and an item that itself holds a comma comes back as two
                // items.
                argValue = new List<string>(val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }

            return true;
        }

        public override void SetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            if (argValue == null)
            {
                argLayer.SetString(PropertyEnumName, null);
            }
            else
            {
                // argValue must be an IEnumerable<string>; items are joined in their enumeration
                // order.
                argLayer.SetString(PropertyEnumName, string.Join(",", ((IEnumerable<string>) argValue)));
            }
        }
    }
}
