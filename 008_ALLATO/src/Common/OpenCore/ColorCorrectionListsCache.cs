/*
 * Returns a shared instance for lists equal to Empty or to the default six-slice list, and
 * otherwise returns the argument itself.
 */
using System.Collections.Generic;

namespace ALLATO.Common.OpenCore
{
    internal class ColorCorrectionListsCache : IColorCorrectionListsCache
    {
        private static readonly IList<ColorCorrectionList> s_knownCommonCorrections =
            new List<ColorCorrectionList> {
                ColorCorrectionList.Default6SliceBasicCorrection,
                ColorCorrectionList.Empty
            };

        public static readonly ColorCorrectionListsCache DefaultInstance = new ColorCorrectionListsCache();

        public ColorCorrectionList TryToGetFromCache(ColorCorrectionList argNewList)
        {
            lock (s_knownCommonCorrections)
            {
                // IndexOf compares with the lists' overridden Equals, under a lock shared by every
                // lookup.
                var index = s_knownCommonCorrections.IndexOf(argNewList);
                return (index <= -1) ? argNewList : s_knownCommonCorrections[index];
            }
        }
    }
}
