/*
 * Collects one style application result per variant, keyed by variant, so a later result for the
 * same variant overwrites the earlier one.
 */
using System.Collections.Generic;

namespace ALLATO.Core.StylesSupport
{
    public class StyleApplicationErrorsPerVariant
    {
        public Dictionary<ICoreVariant, StyleApplicationResultInfo> ErrorsPerVariant { get; } = new Dictionary<ICoreVariant, StyleApplicationResultInfo>();

        public void SetErrors(ICoreVariant argVariant, StyleApplicationResultInfo argResults)
        {
            ErrorsPerVariant[argVariant] = argResults;
        }

        /// <summary>
        /// Merges another collection into this one; on shared variants the entries from argList
        /// win.
        /// </summary>
        public void SetErrors(StyleApplicationErrorsPerVariant argList)
        {
            foreach (var key in argList.ErrorsPerVariant)
            {
                SetErrors(key.Key, key.Value);
            }
        }
    }
}
