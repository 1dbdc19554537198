/*
 * Extension methods that keep a filter category's metadata in step with variant data.
 * SetFilterMetadata copies stored slim entries straight into the metadata. The other methods each
 * build a filter for the given category through FilterFactory and pass the metadata to it. That
 * filter then decides how variants are added, removed, populated, invalidated or grouped into
 * field counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ALLATO.Core.Filters.BaseFilters;

public static class BaseFilterMetadataUpdateFunctions
{
   public static bool SetFilterMetadata(     
      this BaseFilterCategoryMetadata argCmt,
      IEnumerable<ALLATO.Core.ModelEntities.Persistency.BaseFilterCategoryMetadataSlim> argData,
      CancellationToken argCancellationTokenToken)
   {
      // A null metadata object or null input is reported as failure and nothing is changed.
      if (argCmt == null || argData == null)
      {
         return false;
      }
      // ToArray materialises the input before the loop, so a lazy sequence is enumerated only
      // once.
      foreach (ALLATO.Core.ModelEntities.Persistency.BaseFilterCategoryMetadataSlim slim in argData.ToArray())
      {
         argCmt.SetOrAddField(slim);
         // Cancellation is checked after each entry is applied, so a cancelled call returns false
         // with earlier entries already set. For example, with three entries and cancellation
         // raised after the second, two entries are written.
         if (argCancellationTokenToken.IsCancellationRequested)
         {
            return false;
         }
      }
      // True means every entry was applied, including when the input sequence is empty.
      return true;
   }

   static internal void UpdateCategoryMetadata(
      this BaseFilterCategoryMetadata argCmt,
      FilterCategoryType  argPropertyCategory,
      object argOldValue,
      object argNewValue,
      string argPropertyName,
      VariantMetadata argMetadata)
   {
      // A new filter is built on every call, chosen only by the category passed in.
      IBaseFilter lFilter = FilterFactory.CreateBaseFilter(argPropertyCategory, null);

      var (oldValues, newValues) = lFilter
         .GroupChangesBetweenOldAndNewObjects(argOldValue, argNewValue, argPropertyName, argMetadata);

      foreach (var lGroupKey in oldValues)
      {
         argCmt.IncrementFieldCount(lGroupKey);
      }

      foreach (var lGroupKey in newValues)
      {
         argCmt.DecrementFieldCount(lGroupKey);
      }
   }
   #region Category Objects


   static internal bool UpdateCategoryMetadataWithNewVariants(
   this BaseFilterCategoryMetadata argCmt,
   IEnumerable<IVariant> argVariantList,
   FilterCategoryType argFilterCategoryType)
   {
      IBaseFilter lFilter = FilterFactory.CreateBaseFilter(argFilterCategoryType, null);

      return lFilter.UpdateCategoryMetadataWithNewVariants(argVariantList, argFilterCategoryType, argCmt);
   }

   static internal bool UpdateCategoryMetadataWithDeletedVariants(
           this BaseFilterCategoryMetadata argCmt,
           IEnumerable<IVariant> argDeletedVariantList,
           FilterCategoryType argFilterCategoryType)
   {
      IBaseFilter lFilter = FilterFactory.CreateBaseFilter(argFilterCategoryType, null);

      return lFilter.UpdateCategoryMetadataWithDeletedVariants(argDeletedVariantList, argFilterCategoryType, argCmt);
   }

   static internal void PopulateCategoryMetadata(
      this BaseFilterCategoryMetadata argCmt,
      IEnumerable<IVariant> argVariantList,
      FilterCategoryType argFilterCategoryType)
   {
      IBaseFilter lFilter = FilterFactory.CreateBaseFilter(argFilterCategoryType, null);
      lFilter.PopulateCategoryMetadata(argVariantList, argFilterCategoryType, argCmt);
   }


   #endregion



   static internal void InvalidateCategoryMetadata(
     this BaseFilterCategoryMetadata argCmt,
     IEnumerable<IVariant> argVariantList,
     FilterCategoryType argFilterCategoryType,
     CancellationToken argCancellationToken)
   {
      IBaseFilter lFilter = FilterFactory.CreateBaseFilter(argFilterCategoryType, null);
      // The token is handed on to the filter, which decides when to stop.
      lFilter.InvalidateCategoryMetadata(argVariantList, argFilterCategoryType, argCmt, argCancellationToken);
   }
}
