/*
 * Filters variants by star rating, one of six values 0 to 5, and keeps a count of variants per
 * rating. TestCompliance compares a variant's rating with the condition using six ordering
 * operators. ApplyToVariant writes the condition onto the variant as its new rating.
 * GetFilterMetadata seeds a field for every rating, then fills the counts from a fast stats
 * provider or by scanning. UpdateFilterMetadata and UpdateFilterMetadataWithVariants then shift
 * counts as ratings change or as variants join and leave.
 */
namespace ALLATO.Core.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using ALLATO.Core.ModelEntities.Internals.Collections;
    using ALLATO.Core.ModelEntities.Persistency;

    internal static class RatingFilter
    {
        /// <summary>
        /// Allowed ratings, and also the fields GetFilterMetadata seeds, so unused ratings still
        /// show with a count of zero.
        /// </summary>
        internal static readonly List<Int32> validConditions = new List<int> { 0, 1, 2, 3, 4, 5 };

        public static bool ValidateCondition(Object argValue)
        {
            // Only a boxed int from 0 to 5 passes; 6, -1 or a long 3 fail.
            if ((argValue is int) && validConditions.Contains((int)argValue))
            {
                return true;
            }

            return false;
        }

        internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            var isCompliant = false;
            var variantValue = ((ICoreVariant)argVariant).Rating;

            // A null condition matches nothing; this check must stay ahead of the unboxing cast,
            // which throws on null or on any type but int.
            if (argData.Condition == null)
            {
                return false;
            }

            isCompliant = false;
            var searchValue = (int)argData.Condition;

            switch (argData.Attribute)
            {
                // With condition 3, for example, eOpGreaterOrEqual matches ratings 3, 4 and 5,
                // while eOpSmaller matches 0, 1 and 2.
                case FilterAttributeType.eOpGreaterOrEqual:
                    if (variantValue >= searchValue)
                    {
                        isCompliant = true;
                    }

                    break;
                case FilterAttributeType.eOpGreater:
                    if (variantValue > searchValue)
                    {
                        isCompliant = true;
                    }

                    break;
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

                case FilterAttributeType.eOpSmaller:
                    if (variantValue < searchValue)
                    {
                        isCompliant = true;
                    }

                    break;
                case FilterAttributeType.eOpSmallerOrEqual:
                    if (variantValue <= searchValue)
                    {
                        isCompliant = true;
                    }

                    break;

                default:
                    throw new Exception("This attribute is not supported by the rating filter");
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
                    // Any non-null provider result replaces the scan; ratings the provider omits
                    // keep the fields added above.
                    if (items != null)
                    {
                        foreach (var value in items)
                        {
                            if (argCancellationToken.IsCancellationRequested)
                            {
                                // A cancelled run returns null rather than partial counts.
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

                cmt.IncrementFieldCount(variant.Rating);
            }

            return cmt;
        }

        /// <summary>
        /// Sets the rating from the condition; unboxing throws unless the condition is a boxed int,
        /// and the 0 to 5 range is checked only by ValidateCondition.
        /// </summary>
        internal static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            ((ICoreVariant)argVariant).Rating = (int)argData.Condition;
        }

        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null || argCmt == null)
            {
                return false;
            }

            // A missing old or new rating counts as 0, e.g. rating an unrated variant 4 moves one
            // count from field 0 to field 4.
            if (argOldValue == null)
            {
                argOldValue = 0;
            }

            if (argNewValue == null)
            {
                argNewValue = 0;
            }

            argCmt.DecrementFieldCount(argOldValue);
            // The field is added first so the new rating has one to count into.
            argCmt.AddField(argNewValue);
            argCmt.IncrementFieldCount(argNewValue);
            return true;
        }

        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
        {
            // A missing metadata object is replaced with an empty rating one; unlike
            // GetFilterMetadata, no fields are seeded here.
            if (argCmt == null)
            {
                argCmt = new BaseFilterCategoryMetadata(FilterCategoryType.rating);
            }

            // Counts by each variant's current rating, so removals must be reported while the
            // variants still hold the rating they were counted under.
            foreach (var v in argVariants)
            {
                if (argItemsAdded)
                {
                    argCmt.IncrementFieldCount(v.Rating);
                }
                else
                {
                    argCmt.DecrementFieldCount(
                        v.Rating);
                }
            }

            return argCmt;
        }
    }
}
