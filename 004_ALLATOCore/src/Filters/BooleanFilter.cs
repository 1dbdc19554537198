/*
 * Answers yes/no questions about a variant for the processed, adjusted, cropped, file-type and
 * geotagged categories, and keeps true/false tallies for them. TestCompliance reads one flag
 * chosen by the category, then applies the is-true or is-not operator. GetFilterMetadata and both
 * update methods call it with eOpIsTrue, so the flag itself becomes the tally key.
 * GetFilterMetadata builds the tallies from a fast stats provider or by scanning.
 * UpdateFilterMetadata then adjusts them for one changed variant, and
 * UpdateFilterMetadataWithVariants adjusts them as variants join or leave.
 */
namespace ALLATO.Core.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using ALLATO.Core.ModelEntities.Internals.Collections;
    using ALLATO.Core.ModelEntities.Persistency;

    internal static class BooleanFilter
    {
        public static bool ValidateCondition(Object value)
        {
            return true;
        }

        /// <summary>
        /// Works in two stages: the first switch turns the category into a bool, and the second
        /// turns that bool into a match result. An unlisted category or an attribute other than
        /// eOpIsTrue and eOpIsNot throws rather than returning false.
        /// </summary>
        internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            var isCompliant = false;
            // Stays false when a branch breaks early, so a variant without a core image, and any
            // geotagged query, reads as a false flag: eOpIsTrue rejects it and eOpIsNot accepts
            // it.
            var variantValue = default(bool);
            switch (argData.Category)
            {
                case FilterCategoryType.processed:
                    variantValue = ((ICoreVariant)argVariant).HasProcessHistory;
                    break;
                case FilterCategoryType.adjusted:
                    variantValue = ((ICoreVariant)argVariant).IsModified;
                    break;
                case FilterCategoryType.cropped:
                    // Counts as cropped only when the combined settings layer names
                    // CropRawUnconstrained and the stored crop is not empty; both must hold.
                    variantValue = ((ICoreVariant)argVariant).Settings.CombinedLayer.Contains("CropRawUnconstrained") && !((ICoreVariant)argVariant).CropRawUnconstrained.IsEmpty;
                    break;
                case FilterCategoryType.jpeg:
                    if (((ICoreVariant)argVariant).CoreImage == null)
                    {
                        break;
                    }

                    variantValue = ((ICoreImage)argVariant.Image).IsJPEG;
                    break;
                case FilterCategoryType.movie:
                    if (((ICoreVariant)argVariant).CoreImage == null)
                    {
                        break;
                    }

                    variantValue = ((ICoreVariant)argVariant).CoreImage.IsMovie;
                    break;
                case FilterCategoryType.raw:
                    if (((ICoreVariant)argVariant).CoreImage == null)
                    {
                        break;
                    }

                    variantValue = ((ICoreImage)argVariant.Image).IsRawFile;
                    break;

                case FilterCategoryType.tiff:
                    if (((ICoreVariant)argVariant).CoreImage == null)
                    {
                        break;
                    }

                    variantValue = ((ICoreImage)argVariant.Image).IsProcessedTIFF;
                    break;

                case FilterCategoryType.png:
                    if (((ICoreVariant)argVariant).CoreImage == null)
                    {
                        break;
                    }

                    variantValue = ((ICoreImage)argVariant.Image).IsProcessedPNG;
                    break;

                case FilterCategoryType.geotagged:
                    break;

                default:
                    throw new Exception("This filter category is not supported");
            }

            switch (argData.Attribute)
            {
                case FilterAttributeType.eOpIsTrue:
                    if (variantValue)
                    {
                        isCompliant = true;
                    }

                    break;

                case FilterAttributeType.eOpIsNot:
                    if (!variantValue)
                    {
                        isCompliant = true;
                    }

                    break;

                default:
                    throw new Exception("This attribute is not supported by the boolean filter");
            }

            return isCompliant;
        }

        internal static BaseFilterCategoryMetadata GetFilterMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argCategory, CancellationToken argCancellationToken, BaseFilterCategoryMetadata argCmt = null, ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            // Reuses the caller's metadata when given, otherwise starts a fresh one for the
            // category; both true and false fields are added up front so each key exists even at
            // zero.
            var cmt = argCmt ?? new BaseFilterCategoryMetadata(argCategory);
            cmt.AddField(true);
            cmt.AddField(false);
            if (argFastStatsProvider != null)
            {
                if (argFastStatsProvider.CanGetFastSearchStatsForCategory(argCategory))
                {
                    var items = argFastStatsProvider.GetFastStatsForCategory(argCategory, argCancellationToken);
                    // The fast path is taken only when the provider returns exactly two entries;
                    // null or any other count drops through to the full scan below.
                    if (items != null && items.Count() == 2)
                    {
                        foreach (var value in items)
                        {
                            if (argCancellationToken.IsCancellationRequested)
                            {
                                // A cancelled run returns null rather than partial counts, so
                                // callers must check for null.
                                return null;
                            }

                            // Values that are not already bool are converted and rewrapped, e.g. a
                            // stored 1 with count 12 becomes the true field with count 12, and a 0
                            // becomes false.
                            if (!(value.Value is bool))
                            {
                                cmt.SetField(new BaseFilterCategoryMetadataSlim(value.Category, Convert.ToBoolean(value.Value), value.Count));
                            }
                            else
                            {
                                cmt.SetField(value);
                            }
                        }

                        return cmt;
                    }
                }
            }

            foreach (IVariant variant in argVariantList)
            {
                if (argCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // eOpIsTrue makes TestCompliance return the flag unchanged, so each variant adds
                // one to the field for its own flag; an unsupported category throws here.
                bool value = TestCompliance(variant, new ParsedSearchSet { Attribute = FilterAttributeType.eOpIsTrue, Category = argCategory, SearchType = SearchCriteria.FiltersMatchType.Any });
                cmt.IncrementFieldCount(value);
            }

            return cmt;
        }

        internal static void ApplyToVariant(IVariant arg, ParsedSearchSet argData)
        {
        }

        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null || argCmt == null)
            {
                return false;
            }

            // Assumes the variant's flag has just flipped and moves one count from the opposite
            // field to the new one, e.g. a variant that becomes adjusted takes one from false and
            // adds one to true. The old and new value arguments are not read.
            FilterAttributeType attr = FilterAttributeType.eOpIsTrue;
            var newValue = TestCompliance(argVariant, new ParsedSearchSet { Attribute = attr, Category = argCmt.CategoryType, SearchType = SearchCriteria.FiltersMatchType.Any });
            argCmt.DecrementFieldCount(!newValue);
            argCmt.IncrementFieldCount(newValue);
            return true;
        }

        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
        {
            FilterAttributeType attr = FilterAttributeType.eOpIsTrue;
            // Counts by each variant's current flag, so removals must be reported while the
            // variants still hold the values they were counted with.
            foreach (IVariant av in argVariants)
            {
                var variantValue = TestCompliance(av, new ParsedSearchSet { Attribute = attr, Category = argCmt.CategoryType, SearchType = SearchCriteria.FiltersMatchType.Any });

                if (argItemsAdded)
                {
                    argCmt.IncrementFieldCount(variantValue);
                }
                else
                {
                    argCmt.DecrementFieldCount(variantValue);
                }
            }

            return argCmt;
        }
    }
}
