/*
 * Filters variants by a yes/no property, such as processed, cropped or a file kind. The condition
 * is kept as a bool and read back from text through one lenient parser, which serves validation,
 * equality, testing and deserialization alike. Testing reads the condition and attribute from the
 * parsed set the base class builds, not from the field. Counting gives each variant one true or
 * false value in its category.
 */
namespace ALLATO.Core.Filters.BaseFilters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Implementation of BaseFilter for yes/no properties of a variant or its image (processed,
    /// adjusted, annotated, cropped, geotagged and the file kinds). The condition is the value
    /// searched for: IsTrue finds the variants whose property has that value, IsFalse the others,
    /// so a condition of false with IsTrue finds e.g. the images that are not JPEGs.
    /// </summary>
    internal class BooleanFilter : BaseFilter
    {
        /// <summary>
        /// the condition
        /// </summary>
        private bool m_condition = true;

        #region implementation of BaseFilter

        protected override object GetCondition()
        {
            return this.m_condition;
        }

        protected override void SetCondition(object argValue)
        {
            // The base setter only calls this after ValidateCondition accepted the value, so the
            // parse succeeds and the fallback keeps the old value only if that order is broken.
            this.m_condition = ToBoolean(argValue) ?? this.m_condition;
        }

        protected override bool ValidateCondition(object argCondition)
        {
            return ValidateConditionStatic(argCondition);
        }

        /// <summary>
        /// A bool, or text that reads as one ("true", "False").
        /// </summary>
        internal static bool ValidateConditionStatic(object argCondition)
        {
            return ToBoolean(argCondition) != null;
        }

        public override string DisplayCondition
        {
            get { return FilterDefinitionMethods.GetDisplayString(this.Category, this.Condition); }
        }

        public override IEnumerable<FilterAttributeType> SupportedAttributes
        {
            get { return BooleanFilterAttribute.SupportedAttributes; }
        }

        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
        }

        public override bool ConditionEquals(object argValue)
        {
            // A value that does not parse gives null, and null never equals a bool, so the base
            // setter goes on to validation, which then refuses it.
            return ToBoolean(argValue) == this.m_condition;
        }

        protected override int CompareToInternal(BaseFilter argOther)
        {
            // The base CompareTo reaches this only when both filters share a category.
            if (!(argOther is BooleanFilter other))
            {
                throw new ArgumentException("argOther is not a BooleanFilter!", nameof(argOther));
            }

            // bool.CompareTo puts false before true, so with equal categories a false condition
            // sorts first.
            return this.m_condition.CompareTo(other.m_condition);
        }

        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            // The condition comes from the parsed copy handed in by Test, so a null set or a
            // condition that is not a bool lets no variant through.
            bool? searched = ToBoolean(argData?.Condition);
            if (argVariant == null || searched == null)
            {
                return false;
            }

            bool variantValue = GetVariantValue(argVariant, argData.Category);
            switch (argData.Attribute)
            {
                case FilterAttributeType.IsTrue:
                    // With a condition of false, IsTrue keeps the variants whose property reads
                    // false.
                    return variantValue == searched.Value;
                case FilterAttributeType.IsFalse:
                    // IsFalse inverts the match: a condition of false keeps the variants whose
                    // property reads true, the same set as IsTrue with true.
                    return variantValue != searched.Value;
                default:
                    throw new Exception("This attribute is not supported by the boolean filter");
            }
        }

        #endregion

        #region implementation of ISerializable

        internal override string GetSerializedCondition()
        {
            // bool.ToString writes "True" or "False", which ToBoolean reads back because
            // bool.TryParse ignores case.
            return this.m_condition.ToString();
        }

        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        internal static bool DeserializeConditionStatic(string argSerializedCondition)
        {
            // Text that does not parse gives false rather than null, so the base Deserialize still
            // sets a condition of false.
            return ToBoolean(argSerializedCondition) ?? false;
        }

        #endregion

        #region implementation

        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // One value per variant: the category counts hold at most two keys, true and false,
            // each counting the variants that read that way.
            return new[] { GetVariantValue(argVariant, argCategory) };
        }

        private static bool? ToBoolean(object argValue)
        {
            switch (argValue)
            {
                case bool value:
                    return value;
                // Surrounding spaces are trimmed, so " TRUE " reads as true; numbers such as 1 or
                // 0 are not bools and give null.
                case string text when bool.TryParse(text.Trim(), out bool parsed):
                    return parsed;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The file kinds read false for a variant without a core image; geotagged always reads
        /// false.
        /// </summary>
        private static bool GetVariantValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // A variant that is not an ICoreVariant makes this cast throw, for testing and for
            // counting alike.
            var variant = (ICoreVariant)argVariant;
            var image = argVariant.Image as ICoreImage;
            switch (argCategory)
            {
                case FilterCategoryType.processed:
                    return variant.HasProcessHistory;
                case FilterCategoryType.adjusted:
                    return variant.IsModified;
                case FilterCategoryType.annotated:
                    return variant.HasAnnotations;
                case FilterCategoryType.cropped:
                    // A crop needs both an entry in the variant settings and a crop rectangle
                    // that is not empty.
                    return variant.Settings.Contains(nameof(ICoreVariant.CropRawUnconstrained)) && !variant.CropRawUnconstrained.IsEmpty;
                case FilterCategoryType.geotagged:
                    return false;
                case FilterCategoryType.jpeg:
                    // JPEG, raw, TIFF and PNG need both the variant's core image and an image that
                    // is an ICoreImage, while movie reads only from the core image.
                    return variant.CoreImage != null && image != null && image.IsJPEG;
                case FilterCategoryType.movie:
                    return variant.CoreImage != null && variant.CoreImage.IsMovie;
                case FilterCategoryType.raw:
                    return variant.CoreImage != null && image != null && image.IsRawFile;
                case FilterCategoryType.tiff:
                    return variant.CoreImage != null && image != null && image.IsProcessedTIFF;
                case FilterCategoryType.png:
                    return variant.CoreImage != null && image != null && image.IsProcessedPNG;
                default:
                    throw new Exception("This filter category is not supported");
            }
        }

        #endregion
    }
}
