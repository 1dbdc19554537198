/*
 * Filters variants on one camera reading at a time, chosen by category: shutter speed, aperture,
 * focal length, ISO, exposure compensation or flash compensation. GetValue reads that reading as a
 * float and serves both matching and counting. TestCompliance compares it against the condition
 * with six operators, while GetFilterMetadata and the update methods keep one field per distinct
 * value seen. Unlike the fixed-value filters, fields are created as values appear, and
 * UpdateFilterMetadataWithVariants calls ClearNonOccuringFields after each batch.
 * GetDisplayCondition turns a condition back into text for the same six categories.
 */
namespace ALLATO.Core.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using ALLATO.Common.OpenCore.PropertyStringFormatters;
    using ALLATO.Core.ModelEntities.Internals.Collections;
    using ALLATO.Core.ModelEntities.Persistency;

    internal static class NumericFilter
    {
        internal static BaseFilterCategoryMetadata GetFilterMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argFilterCategoryType, CancellationToken argCancellationToken, BaseFilterCategoryMetadata argCmt = null, ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            // Tracks which values already have a field, so AddField runs once per distinct value;
            // e.g. apertures 2.8, 2.8 and 4 give field 2.8 with count 2 and field 4 with count 1.
            var uniqueList = new List<object>();
            var cmt = argCmt ?? new BaseFilterCategoryMetadata(argFilterCategoryType);
            if (argFastStatsProvider != null)
            {
                if (argFastStatsProvider.CanGetFastSearchStatsForCategory(argFilterCategoryType))
                {
                    var items = argFastStatsProvider.GetFastStatsForCategory(argFilterCategoryType, argCancellationToken);
                    // Any non-null provider result replaces the scan, and its entries are stored
                    // as they come, without conversion.
                    if (items != null)
                    {
                        foreach (var value in items)
                        {
                            if (argCancellationToken.IsCancellationRequested)
                            {
                                // Cancellation returns null, not partial counts.
                                return null;
                            }

                            cmt.SetField(value);
                        }

                        return cmt;
                    }
                }
            }

            foreach (var v in argVariantList)
            {
                if (argCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                var value = GetValue(v, argFilterCategoryType);
                if (!uniqueList.Contains(value))
                {
                    uniqueList.Add(value);
                    cmt.AddField(value);
                    cmt.IncrementFieldCount(value);
                }
                else
                {
                    cmt.IncrementFieldCount(value);
                }
            }

            return cmt;
        }

        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null || argCmt == null)
            {
                return false;
            }

            // Either side may be null: a null old value skips the decrement and a null new value
            // skips the add. Unlike the rating and colour tag filters, null is not mapped to 0.
            if (argOldValue != null)
            {
                argCmt.DecrementFieldCount(argOldValue);
            }

            if (argNewValue != null)
            {
                argCmt.AddField(argNewValue);
                argCmt.IncrementFieldCount(argNewValue);
            }

            return true;
        }

        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt, FilterCategoryType argFilterCategoryType)
        {
            // A missing metadata object is replaced with a fresh one for the given category, whose
            // CategoryType then drives GetValue.
            if (argCmt == null)
            {
                argCmt = new BaseFilterCategoryMetadata(argFilterCategoryType);
            }

            foreach (var v in argVariants)
            {
                var value = GetValue(v, argCmt.CategoryType);

                if (argItemsAdded)
                {
                    // Adding creates the field when needed before counting; removing only
                    // decrements, so it depends on the field created when the variant was first
                    // counted.
                    argCmt.AddField(value);
                    argCmt.IncrementFieldCount(value);
                }
                else
                {
                    argCmt.DecrementFieldCount(value);
                }
            }

            // Runs once after all adds and decrements, so it works on the final counts of the
            // batch.
            argCmt.ClearNonOccuringFields();

            return argCmt;
        }

        public static bool ValidateCondition(Object argValue)
        {
            // Accepts only a boxed int, float or double; a long, a decimal or a numeric string is
            // refused.
            return argValue is int || argValue is float || argValue is double;
        }

        /// <summary>
        /// Changes nothing on the variant; it only throws ArgumentOutOfRangeException when the
        /// category is not one of the six numeric ones.
        /// </summary>
        public static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            switch (argData.Category)
            {
                case FilterCategoryType.shutterspeed:
                case FilterCategoryType.aperture:
                case FilterCategoryType.exposurecompensation:
                case FilterCategoryType.focallength:
                case FilterCategoryType.iso:
                case FilterCategoryType.flashcompensation:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            var isCompliant = false;

            // A null condition matches nothing, for every operator.
            if (argData.Condition == null)
            {
                return false;
            }

            var variantValue = (float)0.0;
            
            variantValue = GetValue((ICoreVariant)argVariant, argData.Category);
            
            // Narrows the condition to float so it is compared at the same precision as the stored
            // reading; e.g. a double 2.8 becomes the float 2.8f.
            var searchValue = Convert.ToSingle(argData.Condition);

            switch (argData.Attribute)
            {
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
                    // NaN is matched by an explicit IsNaN test on both sides, because NaN compares
                    // unequal to everything, including itself.
                    if (C1.Common.MathHelper.AlmostEquals(variantValue, searchValue) || (float.IsNaN(searchValue) && float.IsNaN(variantValue)))
                    {
                        isCompliant = true;
                    }

                    break;

                case FilterAttributeType.eOpNotEqual:
                    if (!C1.Common.MathHelper.AlmostEquals(variantValue, searchValue))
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
                    throw new Exception("This attribute is not supported by the numeric filter");
            }

            return isCompliant;
        }

        /// <summary>
        /// Returns 0 for any category outside the six, so an unknown category counts or compares as
        /// zero rather than failing.
        /// </summary>
        private static float GetValue(ICoreVariant argVariant, FilterCategoryType argCategory)
        {
            var variantValue = (float)0.0;
            switch (argCategory)
            {
                case FilterCategoryType.shutterspeed:
                    variantValue = argVariant.ShutterSpeed;
                    break;
                case FilterCategoryType.aperture:
                    variantValue = argVariant.Aperture;
                    break;
                case FilterCategoryType.focallength:
                    variantValue = argVariant.FocalLength;
                    break;
                case FilterCategoryType.iso:
                    variantValue = argVariant.Iso;
                    break;
                case FilterCategoryType.exposurecompensation:
                    variantValue = argVariant.ExposureCompernsation;
                    break;
                case FilterCategoryType.flashcompensation:
                    variantValue = argVariant.FlashCompernsation;
                    break;
            }

            return variantValue;
        }

        public static string GetDisplayCondition(BaseFilter argBaseFilter)
        {
            return GetDisplayCondition(argBaseFilter.Condition, argBaseFilter.Category);
        }

        public static string GetDisplayCondition(Object argCondition, FilterCategoryType argCategory)
        {
            // A NaN condition is returned as "--" before any formatter sees it.
            var value = System.Convert.ToSingle(argCondition);

            if (float.IsNaN(value))
            {
                return "--";
            }

            // Each formatter gets an invariant-culture string, so the text never depends on the
            // current culture's decimal separator. ISO is returned as that plain string, e.g. 400
            // gives "400", and flash compensation reuses the exposure compensation formatter.
            switch (argCategory)
            {
                case FilterCategoryType.shutterspeed:
                    return new PropertyExposureTimeFormatter().Format(value.ToString(CultureInfo.InvariantCulture), null);
                case FilterCategoryType.aperture:
                    return new PropertyApertureTimeFormatter().Format(value.ToString(CultureInfo.InvariantCulture), null);
                case FilterCategoryType.focallength:
                    return new PropertyFocalLengthFormatter().Format(value.ToString(CultureInfo.InvariantCulture), null);
                case FilterCategoryType.iso:
                    return value.ToString(CultureInfo.InvariantCulture);
                case FilterCategoryType.exposurecompensation:
                    return new PropertyExposureCompensationFormatter().Format(value.ToString(CultureInfo.InvariantCulture), null);
                case FilterCategoryType.flashcompensation:
                    return new PropertyExposureCompensationFormatter().Format(value.ToString(CultureInfo.InvariantCulture), null);
            }

            // Categories outside the six yield null.
            return null;
        }
    }
}
