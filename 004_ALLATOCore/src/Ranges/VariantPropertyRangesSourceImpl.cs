/*
 * Serves a variant property's range for one processing engine, preferring ranges read from an
 * image over the built-in defaults.
 */
using System.Collections.Generic;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Ranges
{
   internal class VariantPropertyRangesSourceImpl : IVariantPropertyRangesSource
   {
      private readonly CoProcessingEngine m_processingEngine;
      private readonly IReadOnlyDictionary<string, ALLATO.Common.ImageCore.PropertyRange> m_ranges;

      internal VariantPropertyRangesSourceImpl(IReadOnlyDictionary<string, ALLATO.Common.ImageCore.PropertyRange> argRanges, CoProcessingEngine argEngine)
      {
         m_processingEngine = argEngine;
         m_ranges = argRanges;
      }


      public CoProcessingEngine ProcessingEngine { get { return m_processingEngine; } }

      public ALLATO.Common.ImageCore.PropertyRange GetVariantPropertyRange(string argPropertyName)
      {
         // A null table or a missing name falls back to GetDefaultPropertyRange, which yields
         // PropertyRange.Empty for names it does not know.
         if(m_ranges != null && m_ranges.TryGetValue(argPropertyName, out var range)) return range;
         return RangeDefinitions.GetDefaultPropertyRange(argPropertyName);
      }
   }
}
