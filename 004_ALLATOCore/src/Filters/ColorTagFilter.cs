/*
 * Filters variants by colour tag id, one of eight values 0 to 7, and keeps a count of variants per
 * tag. ValidateCondition checks a proposed tag, TestCompliance tests a variant's tag for equality
 * or inequality, and ApplyToVariant writes the condition's tag onto the variant. GetFilterMetadata
 * builds the counts once, from a fast stats provider or by scanning. The two update methods then
 * shift the counts as tags change or as variants join and leave.
 */
namespace ALLATO.Core.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using ALLATO.Core.ModelEntities.Internals.Collections;
    using ALLATO.Core.ModelEntities.Persistency;

    internal static class ColorTagFilter
    {
        /// <summary>
        /// Allowed tag ids; GetFilterMetadata also seeds one field per entry so every tag appears
        /// in the counts, even at zero.
        /// </summary>
        internal static readonly List<Int32> validConditions = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7 };

        public static bool ValidateCondition(Object argValue)
        {
            // Requires a boxed int exactly: a long 3 or the string "3" is rejected even though the
            // number is in range.
            if ((argValue is int) && validConditions.Contains((int)argValue))
            {
                return true;
            }

            return false;
        }

        internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            var isCompliant = false;

            var variantValue = 0;
            
            variantValue = ((ICoreVariant)argVariant).ColorTagId;

            // Checked before the unboxing cast below, which would throw on null; a null condition
            // matches nothing, even for eOpNotEqual.
            if (argData.Condition == null)
            {
                return false;
            }
            
            var searchValue = (int)argData.Condition;

            switch (argData.Attribute)
            {
                case FilterAttributeType.eOpEquals:
                    if (variantValue == searchValue)
                    {
                        isCompliant = true;
                    }

                    break;

                case FilterAttributeType.eOpNotEqual:
                    if (variantValue != searchValue)
                    {
                        isCompliant = true;
                    }

                    break;

                default:
                    throw new Exception("This attribute is not supported by the colorTag filter");
            }

            return isCompliant;
        }

        internal static BaseFilterCategoryMetadata GetFilterMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argCategory, CancellationToken argCancellationToken, BaseFilterCategoryMetadata argCmt = null, ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            var cmt = argCmt ?? new BaseFilterCategoryMetadata(argCategory);
            foreach (Int32 item in validConditions)
            {
                cmt.AddField(item);
            }

            if (argFastStatsProvider != null)
            {
                if (argFastStatsProvider.CanGetFastSearchStatsForCategory(argCategory))
                {
                    var items = argFastStatsProvider.GetFastStatsForCategory(argCategory, argCancellationToken);
                    // Unlike the boolean filter, any non-null result is accepted whatever its
                    // length, and it replaces the scan entirely.
                    if (items != null)
                    {
                        foreach (var value in items)
                        {
                            if (argCancellationToken.IsCancellationRequested)
                            {
                                return null;
                            }

                            cmt.SetField(value);
                        }
                        return cmt;
                    }
                }
            }

            foreach (ICoreVariant variant in argVariantList)
            {
                if (argCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                cmt.IncrementFieldCount(variant.ColorTagId);
            }

            return cmt;
        }

        /// <summary>
        /// Overwrites the variant's tag with the condition; the unboxing cast throws unless the
        /// condition is a boxed int, and no range check happens here.
        /// </summary>
        internal static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            ((ICoreVariant)argVariant).ColorTagId = (int)argData.Condition;
        }

        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null || argCmt == null)
            {
                return false;
            }

            // A missing old or new value counts as tag 0, e.g. clearing tag 3 moves one count from
            // field 3 to field 0.
            if (argOldValue == null)
            {
                argOldValue = 0;
            }

            if (argNewValue == null)
            {
                argNewValue = 0;
            }

            argCmt.DecrementFieldCount(argOldValue);
            // The field is added before incrementing so the new value has a field to count into.
            argCmt.AddField(argNewValue);
            argCmt.IncrementFieldCount(argNewValue);
            return true;
        }

        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
        {
            // Counts by each variant's current tag, so removals must be reported before the tags
            // change.
            foreach (var v in argVariants)
            {
                if (argItemsAdded)
                {
                    argCmt.IncrementFieldCount(v.ColorTagId);
                }
                else
                {
                    argCmt.DecrementFieldCount(
                        v.ColorTagId);
                }
            }

            return argCmt;
        }
    }
}
