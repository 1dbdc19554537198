/*
 * Builds per-engine range sources from an image's ranges info block and keeps them in a
 * weak-reference cache. GetVariantPropertyRangesSource first looks for a live cached source with
 * the same processing engine. Otherwise ReadRangesFromImage fetches the block for that engine, and
 * ReadRangesInfoBlock folds its entries into one PropertyRange per variant property, using the
 * block-name table given to the constructor. If the block cannot be read, reading retries once
 * with the current engine version.
 */
using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;
using GARTARO.ModelCoreWrapper;
using ALLATO.Framework;

namespace ALLATO.Core.Ranges
{
   internal class VariantPropertyRangeReader
   {
      [NotNull]
      private readonly Dictionary<string, RangeEntryInfo> m_knownRanges;
      /// <summary>
      /// Holds weak references only, so a source stays cached only while some caller keeps it. The
      /// list is created on the first read.
      /// </summary>
      private List<WeakReference> m_variantPropertyRanges;
      internal VariantPropertyRangeReader([NotNull] Dictionary<string, RangeEntryInfo> argKnownRanges)
      {
         m_knownRanges = argKnownRanges;
      }

      internal IVariantPropertyRangesSource GetVariantPropertyRangesSource(ImageCoreWrapper.ImageCore.IInfoBlockReader argBlockReader, CoProcessingEngine argEngine)
      {
         if(m_variantPropertyRanges != null)
         {
            // The index advances only when an entry is kept, because RemoveAt shifts the next item
            // into slot i. Dead entries are pruned on each lookup.
            for(int i = 0; i < m_variantPropertyRanges.Count;)
            {
               var item = m_variantPropertyRanges[i];
               VariantPropertyRangesSourceImpl ranges = item.Target as VariantPropertyRangesSourceImpl;
               if (ranges == null)
               {
                  m_variantPropertyRanges.RemoveAt(i);
                  continue;
               }
               if(ranges.ProcessingEngine == argEngine) return ranges;
               i++;
            }
         }
         // A null reader can still be served from the cache above, but cannot start a read.
         if(argBlockReader == null) return null;
         IVariantPropertyRangesSource ranges1 = ReadRangesFromImage(argBlockReader, argEngine);
         m_variantPropertyRanges = m_variantPropertyRanges ?? new List<WeakReference>();
         // After a fallback, the stored source reports the current engine rather than argEngine,
         // so later requests for argEngine miss the cache and repeat the read. A null result is
         // stored too and pruned on the next scan.
         m_variantPropertyRanges.Add(new WeakReference(ranges1));
         return ranges1;
      }

      private IVariantPropertyRangesSource ReadRangesFromImage(ImageCoreWrapper.ImageCore.IInfoBlockReader argBlockReader, CoProcessingEngine argEngine)
      {
         IEnumerable<ALLATO.Common.ImageCore.ImageCoreImage.InfoBlockEntry> rangesBlock = null;
         // A failed engine translation leaves rangesBlock null and takes the same fallback path as
         // a missing block.
         if(ProcessingEngineHelper.TryTranslateAppProcEngineToICProcEngine(argEngine, out var imageCoreEngine, nameof(ReadRangesFromImage)))
            rangesBlock = argBlockReader.ReadInfoBlock(ImgCore.IC_InfoBlockType.infbRanges, imageCoreEngine);
         if(rangesBlock == null)
         {
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ImageFileAccess, $"ERROR : Unable to get variant ranges for {argEngine} engine. Falling back to the latest version.");
            // Stops the fallback after one step, since the current engine has nothing newer to
            // try.
            if(argEngine == ProcessingEngineHelper.CurrentVersionEngine) return null;
            CoProcessingEngine latestVersion = ProcessingEngineHelper.CurrentVersionEngine;
            return GetVariantPropertyRangesSource(argBlockReader,latestVersion);
         }
         return new VariantPropertyRangesSourceImpl(ReadRangesInfoBlock(rangesBlock, m_knownRanges), argEngine);
      }


      private static Dictionary<string, ALLATO.Common.ImageCore.PropertyRange> ReadRangesInfoBlock(IEnumerable<ALLATO.Common.ImageCore.ImageCoreImage.InfoBlockEntry> argRangesBlock, [NotNull] Dictionary<string, RangeEntryInfo> argKnownRanges)
      {
         Dictionary<string, ALLATO.Common.ImageCore.PropertyRange> ranges = new Dictionary<string, ALLATO.Common.ImageCore.PropertyRange>();
         foreach(ALLATO.Common.ImageCore.ImageCoreImage.InfoBlockEntry entry in argRangesBlock)
         {
            if(argKnownRanges.TryGetValue(entry.BlockName, out RangeEntryInfo info))
            {
               if(ranges.ContainsKey(info.VariantPropertyName))
               {
                  // Later entries rebuild the global/local pair and change one end of the matching
                  // scope. An entry for a scope not yet seen edits a default range instead of
                  // mirroring. A repeated block name overwrites the earlier value.
                  var existingRange = ranges[info.VariantPropertyName];
                  var globalRange = existingRange.GlobalRange;
                  var localRange = existingRange.HasLocalRange() ? existingRange.LocalRange : default;
                  if(info.IsGlobal) globalRange = info.IsStartRange ? new ALLATO.Common.Range(ImagePersistency.SafeParseFloat(entry.BlockValue), globalRange.End) : new ALLATO.Common.Range(globalRange.Start, ImagePersistency.SafeParseFloat(entry.BlockValue));
                  else localRange = info.IsStartRange ? new ALLATO.Common.Range(ImagePersistency.SafeParseFloat(entry.BlockValue), localRange.End) : new ALLATO.Common.Range(localRange.Start, ImagePersistency.SafeParseFloat(entry.BlockValue));
                  ranges[info.VariantPropertyName] = new ALLATO.Common.ImageCore.PropertyRange(globalRange, localRange);
               }
               else
               {
                  // The first entry seen for a property sets both ends by mirroring its value.
                  // IB_F_EXPOSURE_END = 2.5 gives a global range of -2.5 to 2.5; a later
                  // IB_F_EXPOSURE_START = -1 replaces only the start, giving -1 to 2.5. The other
                  // scope stays default.
                  float value = ImagePersistency.SafeParseFloat(entry.BlockValue);
                  ALLATO.Common.Range range = info.IsStartRange ? new ALLATO.Common.Range(value, -value) : new ALLATO.Common.Range(-value, value);
                  if(info.IsGlobal) ranges[info.VariantPropertyName] = new ALLATO.Common.ImageCore.PropertyRange(range, default);
                  else ranges[info.VariantPropertyName] = new ALLATO.Common.ImageCore.PropertyRange(default, range);
               }
            }
            else
            {
               // Unmapped names are reported unless they are listed in
               // RangeDefinitions.IgnoredRanges.
               if(!RangeDefinitions.IgnoredRanges.Contains(entry.BlockName))
                  Log.LogLineAndDebugFail($"ERROR : Unknown Ranges Info Block Entry : {entry.BlockName} = {entry.BlockValue}. Maybe the variant property hasn't been specified as part of known ranges list '{nameof(RangeDefinitions.ValidVariantPropertyRanges)}'");
            }
         }
         return ranges;
      }
   }
}
