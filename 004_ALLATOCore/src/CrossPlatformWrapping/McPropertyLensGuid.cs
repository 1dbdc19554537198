/*
 * Reads a Guid property. If the first lookup fails, it asks
 * McVariantLayerWrapper.UpdgradeLensesIfNeeded to update the dictionary and then tries exactly
 * once more, returning that second result.
 */
using System;
using GARTARO.ModelCoreWrapper;
using ALLATO.Framework;

namespace ALLATO.Core.CrossPlatformWrapping {
    internal class McPropertyLensGuid : McPropertyGuid {
        public McPropertyLensGuid(int argPropertyEnumName) : base(argPropertyEnumName, GetLensGuid) { }

        private static bool GetLensGuid(IMcDictionary argL, int argE, out Guid argR)
        {
            if (argL.TryGetGuid(argE, out argR))
            {
                return true;
            }
            McVariantLayerWrapper.UpdgradeLensesIfNeeded(argL);
            return argL.TryGetGuid(argE, out argR);
        }
    }
}
