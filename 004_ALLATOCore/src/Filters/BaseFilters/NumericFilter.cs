/*
 * Filters variants by a numeric image property such as shutter speed, aperture, ISO or image size.
 * A stored double condition is compared with a value read from the variant. NumericFilterHelper
 * turns a number into display text for each category, and that text decides equality.
 * ConditionEquals and TestCompliance treat two numbers as equal when their display strings match,
 * and the ordering attributes otherwise fall back to numeric comparison. The condition is kept as
 * a double with a cached display string and is serialized as invariant-culture text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ALLATO.Common.OpenCore.PropertyStringFormatters;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.Filters;
namespace ALLATO.Core.Filters.BaseFilters
{
    public static class NumericFilterHelper
    {
        /// <summary>
        /// The condition is converted to float with invariant rules before formatting, so a double
        /// loses precision first. NaN returns "--", and categories with no case here return null.
        /// ISO, image width and height and the two multi-shot values use plain invariant text; for
        /// example, 400 gives "400". Exposure compensation and flash compensation share one
        /// formatter.
        /// </summary>
        public static string GetDisplayCondition(object argCondition, FilterCategoryType argCategory)
        {
            float val = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
            if (float.IsNaN(val))
            {
                return "--";
            }

            switch (argCategory)
            {
                case FilterCategoryType.ShutterSpeed:
                    return new PropertyExposureTimeObjectFormatter().Format(val);
                case FilterCategoryType.Aperture:
                    return new PropertyApertureObjectFormatter().Format(val);
                case FilterCategoryType.FocalLength:
                    return new PropertyFocalLengthObjectFormatter().Format(val);
                case FilterCategoryType.Iso:
                case FilterCategoryType.ImageWidth:
                case FilterCategoryType.ImageHeight:
                case FilterCategoryType.MultiShot:
                case FilterCategoryType.MultiShotTotal:
                    return val.ToString(CultureInfo.InvariantCulture);
                case FilterCategoryType.ExposureCompensation:
                    return new PropertyExposureCompensationObjectFormatter().Format(val);
                case FilterCategoryType.FlashCompensation:
                    return new PropertyExposureCompensationObjectFormatter().Format(val);
            }
            return null;
        }
    }

    internal class NumericFilter : BaseFilter
    {
        /// <summary>
        /// Holds the condition value. m_stringCondition caches its display text for ConditionEquals
        /// and is null until computed or after SetDefaultCondition.
        /// </summary>
        private double m_condition;
        private string m_stringCondition;

        protected override object GetCondition()
        {
            return m_condition;
        }

        protected override void SetCondition(object argValue)
        {
            // Converts with invariant rules, so "2.8" becomes 2.8 in any culture, and then
            // refreshes the cached display text from the current Category. Any failure in either
            // step is rethrown as an ArgumentException without the inner exception.
            try
            {
                m_condition = Convert.ToDouble(argValue, CultureInfo.InvariantCulture.NumberFormat);
                m_stringCondition = GetDisplayCondition(m_condition, Category);
            }
            catch (Exception)
            {
                throw new ArgumentException("argvalue has to be numeric");
            }
        }

        protected override bool ValidateCondition(object argCondition)
        {
            return ValidateConditionStatic(argCondition);
        }

        internal static bool ValidateConditionStatic(object argCondition)
        {
            // Null is rejected. Otherwise the value's ToString text must parse with invariant
            // rules under NumberStyles.Number, which allows a sign, thousands separators and a
            // decimal point but no exponent, so "1E-05" fails.
            if (argCondition == null)
            {
                return false;
            }
            double val;
            return double.TryParse(argCondition.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out val);
        }

        public override string DisplayCondition => GetDisplayCondition(this);

        public override IEnumerable<FilterAttributeType> SupportedAttributes => NumericFilterAttribute.SupportedAttributes;

        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            // Makes no change to the variant. The listed categories pass, and every other one,
            // ImageWidth and ImageHeight among them, throws ArgumentOutOfRangeException.
            switch (argData.Category)
            {
                case FilterCategoryType.ShutterSpeed:
                case FilterCategoryType.Aperture:
                case FilterCategoryType.FocalLength:
                case FilterCategoryType.Iso:
                case FilterCategoryType.ExposureCompensation:
                case FilterCategoryType.FlashCompensation:
                case FilterCategoryType.MultiShot:
                case FilterCategoryType.MultiShotTotal:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void SetDefaultCondition()
        {
            // Also clears the cached display text, so ConditionEquals rebuilds it on its next
            // call.
            m_condition = 0;
            m_stringCondition = null;
        }

        public override bool ConditionEquals(object argValue)
        {
            if (m_stringCondition == null)
            {
                m_stringCondition = GetDisplayCondition(m_condition, Category);
            }
            return ValidateCondition(argValue) && m_stringCondition != null &&
                   string.Equals(m_stringCondition,
                           GetDisplayCondition(Convert.ToDouble(argValue, CultureInfo.InvariantCulture.NumberFormat), Category));
        }

        protected override int CompareToInternal(BaseFilter argOther)
        {
            NumericFilter numericFilter = argOther as NumericFilter;
            if (numericFilter == null) throw new ArgumentException("argOther is not a NumericFilter!", "argOther");
            // Throws when argOther is not a NumericFilter. Otherwise it orders by the raw double
            // values, not by their display text.
            return Comparer<double>.Default.Compare(m_condition, (double)numericFilter.Condition);
        }

        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            bool result = false;
            // A null condition matches no variant.
            if (argData.Condition == null)
            {
                return false;
            }

            float imageData = Convert.ToSingle(GetValueInternal(argVariant, argData.Category), CultureInfo.InvariantCulture.NumberFormat);
            float conditionData = Convert.ToSingle(argData.Condition, CultureInfo.InvariantCulture.NumberFormat);
            string conditionString = GetDisplayCondition(argData.Condition, argData.Category);
            string imageString = GetDisplayCondition(imageData, argData.Category);
            // acceptFlag is true when the image value and the condition format to the same display
            // text. Example for Iso with condition 200: an image at 200 gives "200" on both sides,
            // so IsAtLeast and IsEqualTo pass and IsGreaterThan fails. An image at 400 gives
            // "400", so IsGreaterThan and IsNotEqualTo pass.
            bool acceptFlag = string.Equals(conditionString, imageString, StringComparison.InvariantCulture);
            // special case for equals / does not equal
            switch (argData.Attribute)
            {
                // IsAtLeast and IsNoMoreThan accept a display match in addition to the numeric
                // test. IsGreaterThan and IsLessThan reject values that display the same, even if
                // they differ numerically. HasNone behaves as IsEqualTo and HasAny as
                // IsNotEqualTo, and any other attribute throws.
                case FilterAttributeType.IsAtLeast:
                    if (acceptFlag || imageData >= conditionData)
                    {
                        result = true;
                    }
                    break;
                case FilterAttributeType.IsGreaterThan:
                    if (!acceptFlag && imageData > conditionData)
                    {
                        result = true;
                    }
                    break;

                case FilterAttributeType.IsEqualTo:
                case FilterAttributeType.HasNone:
                    if (acceptFlag)
                    {
                        result = true;
                    }
                    break;

                case FilterAttributeType.IsNotEqualTo:
                case FilterAttributeType.HasAny:
                    if (!acceptFlag)
                    {
                        result = true;
                    }
                    break;

                case FilterAttributeType.IsLessThan:
                    if (!acceptFlag && imageData < conditionData)
                    {
                        result = true;
                    }
                    break;

                case FilterAttributeType.IsNoMoreThan:
                    if (acceptFlag || imageData <= conditionData)
                    {
                        result = true;
                    }
                    break;

                default:
                    throw new Exception("This attribute is not supported by the numeric filter");
            }

            return result;
        }

        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // Wraps the single value read for the category in a one-element array.
            float value = GetValueInternal(argVariant, argCategory);
            return new float[] { value };
        }

        private float GetValueInternal(IVariant argVariant, FilterCategoryType argCategory)
        {
            // Categories without a case here read as 0. The multi-shot values come from the
            // variant's Image, and width and height come from ImageDimensions.
            float imageData = 0;
            switch (argCategory)
            {
                case FilterCategoryType.ShutterSpeed:
                    imageData = argVariant.ShutterSpeed;
                    break;
                case FilterCategoryType.Aperture:
                    imageData = argVariant.Aperture;
                    break;
                case FilterCategoryType.FocalLength:
                    imageData = argVariant.FocalLength;
                    break;
                case FilterCategoryType.Iso:
                    imageData = argVariant.Iso;
                    break;
                case FilterCategoryType.ExposureCompensation:
                    imageData = argVariant.ExposureCompensation;
                    break;
                case FilterCategoryType.FlashCompensation:
                    imageData = argVariant.FlashCompensation;
                    break;
                case FilterCategoryType.ImageWidth:
                    imageData = argVariant.ImageDimensions.Width;
                    break;
                case FilterCategoryType.ImageHeight:
                    imageData = argVariant.ImageDimensions.Height;
                    break;
                case FilterCategoryType.MultiShot:
                    imageData = argVariant.Image.MultiShotCount;
                    break;
                case FilterCategoryType.MultiShotTotal:
                    imageData = argVariant.Image.MultiShotTotal;
                    break;
            }
            return imageData;
        }

        public static string GetDisplayCondition(BaseFilter argBaseFilter)
        {
            return GetDisplayCondition(argBaseFilter.Condition, argBaseFilter.Category);
        }

        public static string GetDisplayCondition(object argCondition, FilterCategoryType argCategory)
        {
            return NumericFilterHelper.GetDisplayCondition(argCondition, argCategory);
        }

        internal override string GetSerializedCondition()
        {
            // Written with the invariant culture, so the text reads back the same under any
            // culture; reading goes through ImagePersistency.SafeParseDouble.
            return m_condition.ToString(CultureInfo.InvariantCulture);
        }

        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        internal static double DeserializeConditionStatic(string argSerializedCondition)
        {
            return ImagePersistency.SafeParseDouble(argSerializedCondition);
        }
    }
}
