/*
 * Describes what each ranges info-block name means and builds the lookup table from
 * property-to-stem pairs. Every stem expands into four block names, each tied to its variant
 * property, to start or end, and to global or local scope.
 */
using System.Collections.Generic;

namespace ALLATO.Core.Ranges
{
   internal struct RangeEntryInfo
   {
      public readonly bool IsStartRange;
      public readonly string VariantPropertyName;
      public readonly bool IsLocal;
      public bool IsGlobal { get { return !IsLocal; } }

      internal RangeEntryInfo(bool argIsStartRange, string argVariantPropertyString, bool argIsLocal = false)
      {
         IsStartRange = argIsStartRange;
         VariantPropertyName = argVariantPropertyString;
         IsLocal = argIsLocal;
      }
   }


   internal class RangeEntryInfoConverter
   {
      const string c_globalBeginTag = "_START";
      const string c_globalEndTag = "_END";

      const string c_localBeginTag = "_LOCAL_START";
      const string c_localEndTag = "_LOCAL_END";

      /// <summary>
      /// Example: ("Exposure", "IB_F_EXPOSURE") adds IB_F_EXPOSURE_START, IB_F_EXPOSURE_END,
      /// IB_F_EXPOSURE_LOCAL_START and IB_F_EXPOSURE_LOCAL_END. Dictionary.Add throws on a repeated
      /// key, so a stem shared by two properties fails the whole call. Empty input gives an empty
      /// table.
      /// </summary>
      internal static Dictionary<string, RangeEntryInfo> ConvertToRangeEntryInfos(IReadOnlyDictionary<string, string> argVariantPropertyToRangeInfoBlockStrings)
      {
         Dictionary<string, RangeEntryInfo> rangeEntryInfos = new Dictionary<string, RangeEntryInfo>();
         foreach (KeyValuePair<string, string> kvp in argVariantPropertyToRangeInfoBlockStrings)
         {
            var variantPropertyName = kvp.Key;
            var rangeInfoBlockName = kvp.Value;
            rangeEntryInfos.Add(rangeInfoBlockName + c_globalBeginTag, new RangeEntryInfo(true, variantPropertyName));
            rangeEntryInfos.Add(rangeInfoBlockName + c_globalEndTag, new RangeEntryInfo(false, variantPropertyName));
            rangeEntryInfos.Add(rangeInfoBlockName + c_localBeginTag, new RangeEntryInfo(true, variantPropertyName, true));
            rangeEntryInfos.Add(rangeInfoBlockName + c_localEndTag, new RangeEntryInfo(false, variantPropertyName, true));
         }
         return rangeEntryInfos;
      }
   }
}
