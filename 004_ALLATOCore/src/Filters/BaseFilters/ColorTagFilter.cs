/*
 * Filters variants by their colour tag, held as an int parsed from whatever object or text it is
 * given. TestCompliance compares that int with the variant's ColorTagId, by equality or inequality
 * only. ApplyToVariant goes the other way and writes a search condition onto a variant's tag.
 * Equality checks, ordering and serialization all work on the stored int.
 */
namespace ALLATO.Core.Filters.BaseFilters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Implementation of BaseFilter for the colour tag of a variant. Tags are the ints 0 through 7,
    /// and only equality and inequality make sense for them.
    /// </summary>
    internal class ColorTagFilter : BaseFilter
    {
        /// <summary>
        /// Both bounds are inclusive in ValidateConditionStatic: 0 and 7 pass, while -1 and 8 fail.
        /// </summary>
        private const int c_minColorTag = 0;
        private const int c_maxColorTag = 7;

        /// <summary>
        /// the condition
        /// </summary>
        private int m_condition;

        #region implementation of BaseFilter

        protected override object GetCondition()
        {
            return this.m_condition;
        }

        protected override void SetCondition(object argValue)
        {
            // TryParse writes 0 when parsing fails, so the text "4" stores 4 and "abc" stores 0.
            int.TryParse(argValue.ToString(), out this.m_condition);
        }

        protected override bool ValidateCondition(object argCondition)
        {
            return ValidateConditionStatic(argCondition);
        }

        /// <summary>
        /// An int, or text that reads as one, from 0 to 7.
        /// </summary>
        internal static bool ValidateConditionStatic(object argCondition)
        {
            // The value goes through ToString, so both the int 5 and the text "5" pass, while 9,
            // "x" and null fail.
            return argCondition != null
                   && int.TryParse(argCondition.ToString(), out int condition)
                   && condition >= c_minColorTag
                   && condition <= c_maxColorTag;
        }

        public override string DisplayCondition
        {
            get { return FilterDefinitionMethods.GetDisplayString(this.Category, this.Condition); }
        }

        public override IEnumerable<FilterAttributeType> SupportedAttributes
        {
            get { return ColorTagFilterAttribute.SupportedAttributes; }
        }

        /// <summary>
        /// Convert.ToInt32 accepts an int or numeric text, so a condition of "3" gives the variant
        /// tag 3.
        /// </summary>
        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            ((ICoreVariant)argVariant).ColorTagId = Convert.ToInt32(argData.Condition);
        }

        public override bool ConditionEquals(object argValue)
        {
            // The argument is parsed before comparing, so "2" equals a stored 2, and null or
            // unparsable input is never equal.
            return argValue != null && int.TryParse(argValue.ToString(), out int value) && value == this.m_condition;
        }

        protected override int CompareToInternal(BaseFilter argOther)
        {
            if (!(argOther is ColorTagFilter other))
            {
                throw new ArgumentException("argOther is not a ColorTagFilter!", nameof(argOther));
            }

            // Filters are ordered by tag number, lowest first.
            return this.m_condition.CompareTo(other.m_condition);
        }

        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            // A missing variant or condition matches nothing, for inequality as well as equality.
            if (argVariant == null || argData?.Condition == null)
            {
                return false;
            }

            int variantValue = ((ICoreVariant)argVariant).ColorTagId;
            int searchValue = Convert.ToInt32(argData.Condition);

            // The plain and Presentational forms of an attribute test alike; any other attribute,
            // such as Contains, throws.
            switch (argData.Attribute)
            {
                case FilterAttributeType.EqualTo:
                case FilterAttributeType.EqualToPresentational:
                    return variantValue == searchValue;
                case FilterAttributeType.NotEqualTo:
                case FilterAttributeType.NotEqualToPresentational:
                    return variantValue != searchValue;
                default:
                    throw new Exception("This attribute is not supported by the colorTag filter");
            }
        }

        #endregion

        #region implementation of ISerializable

        internal override string GetSerializedCondition()
        {
            return this.m_condition.ToString();
        }

        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        internal static int DeserializeConditionStatic(string argSerializedCondition)
        {
            return ImagePersistency.SafeParseInt(argSerializedCondition);
        }

        #endregion

        #region implementation

        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // This is a single-item sequence holding the variant's tag.
            return new[] { ((ICoreVariant)argVariant).ColorTagId };
        }

        #endregion
    }
}
