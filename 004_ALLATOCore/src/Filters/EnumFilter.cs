/*
 * Builds and maintains per-value counts for six camera-setting categories (white balance, flash,
 * exposure program, exposure mode, metering, drive mode), and tests single images against an
 * equality condition on them. Each category maps to one integer key in the image metadata.
 * GetValue reads that key for counting and TestCompliance reads it for matching. GetFilterMetadata
 * seeds the metadata with every enum value from GetValidConditionsForCategory, then fills counts
 * either from a fast stats provider or by scanning variants. The two Update methods adjust those
 * counts incrementally when a value changes or when variants are added or removed, so they expect
 * metadata built earlier by GetFilterMetadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImgCore;
using ALLATO.Common.ImageCore;
using System.Threading;
using ALLATO.Core.ModelEntities.Internals.Collections;
using System.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Persistency.Metadata;

namespace ALLATO.Core.Filters
{
    internal static class EnumFilter
    {

        /// <summary>
        /// Returns the counts for one category. When argCmt is given, it is filled in place instead
        /// of creating a new instance. Null is returned if cancellation is seen, and by then argCmt
        /// may already have been partly changed.
        /// </summary>
        internal static BaseFilterCategoryMetadata GetFilterMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argFilterCategoryType, CancellationToken argCancellationToken, BaseFilterCategoryMetadata argCmt = null, ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            // Holds the values already seen during the slow scan. GetValue returns boxed ints and
            // List.Contains uses Equals, so two boxes holding 3 match by value.
            var dict = new List<object>();

            var cmt = argCmt ?? new BaseFilterCategoryMetadata(argFilterCategoryType);

            var conds = GetValidConditionsForCategory(argFilterCategoryType);

            // Every enum value of the category gets a field up front, so values absent from all
            // images still appear. argFilterCategoryType must be one of the six categories: for
            // any other, the lookup returns null and iterating it throws.
            foreach (var cond in conds)
            {
                cmt.AddField(new object[] { cond.Key });
            }

            // Retrieve counts in the fastest possible manner 
            if ((argFastStatsProvider != null) && (argFastStatsProvider.CanGetFastSearchStatsForCategory(argFilterCategoryType)))
            {
                var fastStats = argFastStatsProvider.GetFastStatsForCategory(argFilterCategoryType, argCancellationToken);

                if (fastStats != null)
                {
                    // Provider results are written through SetField. No variant is read on this
                    // path, so argVariantList is ignored whenever the provider returns a non-null
                    // result.
                    foreach (BaseFilterCategoryMetadataSlim result in fastStats)
                    {
                        if (argCancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        cmt.SetField(result);
                    }

                    // We have our result
                    return cmt;
                }
                // Else we fall back to the slow path
            }

            // Slow path, with one metadata read per variant. Each element is cast to IVariant, so
            // an ICoreVariant that is not an IVariant throws InvalidCastException.
            foreach (IVariant variant in argVariantList)
            {
                if (argCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                var test = GetValue(variant, argFilterCategoryType);

                // Null means the variant has no image or metadata, and it is left out of every
                // count.
                if (test != null)
                {
                    // The first sighting adds the field before incrementing, which also covers
                    // values outside the enum seed. For example, metadata values 2, 2, 7 give
                    // field 2 two increments and field 7 one.
                    if (!dict.Contains(test))
                    {
                        dict.Add(test);
                        cmt.AddField(new object[] { test });
                        cmt.IncrementFieldCount(new object[] { test });
                    }
                    else
                    {
                        cmt.IncrementFieldCount(new object[] { test });
                    }
                }

            }

            return cmt;
        }

        /// <summary>
        /// Reads the category's metadata key as an int and returns it boxed. Null covers a missing
        /// variant, image or metadata, and any category outside the six.
        /// </summary>
        private static object GetValue(IVariant argVariant, FilterCategoryType argFilterCategoryType)
        {
            if (argVariant == null)
            {
                return null;
            }
            else if (argVariant.Image == null)
            {
                return null;
            }
            else if (argVariant.Image.ImageMetadata == null)
            {
                return null;
            }

            switch (argFilterCategoryType)
            {
                case FilterCategoryType.whitebalance:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_WHITEBALANCE");
                case FilterCategoryType.flashmode:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_FLASHMODE");
                case FilterCategoryType.exposureprogram:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREPROG");
                case FilterCategoryType.exposuremode:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREMODE");
                case FilterCategoryType.meteringmode:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_METERINGMODE");
                case FilterCategoryType.drivemode:
                    return argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_DRIVEMODE");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Moves one image from argOldValue's field to argNewValue's field. A null old value skips
        /// the decrement and a null new value skips the increment, so changing 3 to null only
        /// lowers field 3. Returns false only when the variant or the metadata is null; the variant
        /// is not otherwise read.
        /// </summary>
        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null)
            {
                return false;
            }

            if (argCmt == null)
            {
                return false;
            }

            if (argOldValue != null)
            {
                argCmt.DecrementFieldCount(new object[] { argOldValue });
            }

            if (argNewValue != null)
            {
                argCmt.AddField(new object[] { argNewValue });
                argCmt.IncrementFieldCount(new object[] { argNewValue });
            }

            return true;
        }

        /// <summary>
        /// Applies a batch add (itemsAdded true) or a batch removal to the counts, reading each
        /// variant's value with the metadata's own category. Removed values are only decremented,
        /// and ClearNonOccuringFields runs once after the whole batch.
        /// </summary>
        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> variants, bool itemsAdded, BaseFilterCategoryMetadata cmt)
        {
            foreach (ICoreVariant variant in variants)
            {
                var testVal = GetValue((IVariant)variant, cmt.CategoryType);

                if (testVal != null)
                {
                    if (itemsAdded)
                    {
                        cmt.AddField(new object[] { testVal });
                        cmt.IncrementFieldCount(new object[] { testVal });
                    }
                    else
                    {
                        cmt.DecrementFieldCount(new object[] { testVal });
                    }
                }

            }

            cmt.ClearNonOccuringFields();

            return cmt;
        }

        /// <summary>
        /// Accepts a boxed int or a value of any of the six enum types. Every other value,
        /// including null, is rejected.
        /// </summary>
        public static bool ValidateCondition(object argValue)
        {
            if (argValue is int)
            {
                return true;
            }
            else if (argValue is IC_POMDWhiteBalance_t)
            {
                return true;
            }
            else if (argValue is IC_POMDExposureMode_t)
            {
                return true;
            }
            else if (argValue is IC_POMDExposureProgram_t)
            {
                return true;
            }
            else if (argValue is IC_POMDFlash_t)
            {
                return true;
            }
            else if (argValue is IC_POMDMeteringMode_t)
            {
                return true;
            }
            else if (argValue is IC_POMDDriveMode_t)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The six enum categories return without changing the variant. Every other category,
        /// including places and dimensions, throws ArgumentOutOfRangeException.
        /// </summary>
        public static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            switch (argData.Category)
            {
                case FilterCategoryType.flashmode:
                    break;
                case FilterCategoryType.flashcompensation:
                    throw new ArgumentOutOfRangeException();
                case FilterCategoryType.exposureprogram:
                    break;
                case FilterCategoryType.exposuremode:
                    break;
                case FilterCategoryType.meteringmode:
                    break;
                case FilterCategoryType.drivemode:
                    break;
                case FilterCategoryType.colorspace:
                    throw new ArgumentOutOfRangeException();
                case FilterCategoryType.dimensions:
                    throw new ArgumentOutOfRangeException();
                case FilterCategoryType.places:
                    throw new ArgumentOutOfRangeException();
                case FilterCategoryType.whitebalance:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The metadata checks run before the condition check, so a missing image returns false
        /// even when the condition is null.
        /// </summary>
        public static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            bool retVal = false;

            if (argVariant == null)
            {
                return false;
            }
            else if (argVariant.Image == null)
            {
                return false;
            }
            else if (argVariant.Image.ImageMetadata == null)
            {
                return false;
            }

            if (argData.Condition == null)
            {
                return false;
            }

            // A category outside the six leaves val at 0, so the comparison then runs against 0.
            int val = 0;
            switch (argData.Category)
            {
                case FilterCategoryType.whitebalance:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_WHITEBALANCE");
                    break;
                case FilterCategoryType.flashmode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_FLASHMODE");
                    break;
                case FilterCategoryType.exposureprogram:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREPROG");
                    break;
                case FilterCategoryType.exposuremode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREMODE");
                    break;
                case FilterCategoryType.meteringmode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_METERINGMODE");
                    break;
                case FilterCategoryType.drivemode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_DRIVEMODE");
                    break;
            }
            // The condition is cast to int here. For example, a white balance reading of 1 with
            // condition 1 passes eOpEquals and fails eOpNotEqual. Any other attribute throws.
            int condition = (int)argData.Condition;
            switch (argData.Attribute)
            {
                case FilterAttributeType.eOpEquals:
                    if (val == condition)
                    {
                        retVal = true;
                    }
                    break;
                case FilterAttributeType.eOpNotEqual:
                    if (val != condition)
                    {
                        retVal = true;
                    }
                    break;
                default:
                    throw new Exception("This attribute is not supported by the numeric filter");
            }

            return retVal; 
        }

        /// <summary>
        /// Maps each numeric enum value to its translated display name through ImageCoreI18N.
        /// Returns null for any other category.
        /// </summary>
        public static Dictionary<int, string> GetValidConditionsForCategory(FilterCategoryType argCategory)
        {
            switch (argCategory)
            {
                case FilterCategoryType.whitebalance:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDWhiteBalance_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateWhiteBalanceEnumValue((IC_POMDWhiteBalance_t)value));

                        return dictionary;
                    }
                case FilterCategoryType.flashmode:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDFlash_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateFlashModeEnumValue((IC_POMDFlash_t)value));

                        return dictionary;
                    }
                case FilterCategoryType.exposureprogram:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDExposureProgram_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateExposureProgramEnumValue((IC_POMDExposureProgram_t)value));

                        return dictionary;
                    }
                case FilterCategoryType.exposuremode:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDExposureMode_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateExposureModeEnumValue((IC_POMDExposureMode_t)value));

                        return dictionary;
                    }
                case FilterCategoryType.meteringmode:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDMeteringMode_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateMeteringModeEnumValue((IC_POMDMeteringMode_t)value));

                        return dictionary;
                    }
                case FilterCategoryType.drivemode:
                    {
                        var ary = Enum.GetValues(typeof(IC_POMDDriveMode_t));

                        var dictionary = ary.Cast<int>().ToDictionary(value => value, value => ImageCoreI18N.TranslateDriveModeEnumValue((IC_POMDDriveMode_t)value));

                        return dictionary;
                    }
                default:
                    return null;
            }

        }
    }
}
