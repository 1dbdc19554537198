/*
 * Maps filter operators to localized labels and to the set of operators each kind of filter
 * allows. Translate turns an operator into an I18N string, and for equality and null tests it also
 * uses the category to pick the wording. Operators with no label of their own fall back to the
 * enum name. GetCategorySupportedAttributes reduces a category to its value type through
 * BaseFilters.FilterDefinitionMethods and returns one of the static lists declared below. Each
 * list is built once and shared by every caller, and a new value type needs both a list class and
 * a case in that switch, or the call throws.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.Resources;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters
{
    public static class BaseFilterAttribute
    {
        /// <summary>
        /// Get the description of what you would see in the favorite search page
        /// </summary>
        public static string Translate(FilterAttributeType argAttr, FilterCategoryType argCat)
        {
            // Only the equality, inequality and null operators look at argCat; every other
            // operator has one label whatever the category.
            switch (argAttr)
            {
                case FilterAttributeType.Contains: return I18N.OP_CONTAINS;
                case FilterAttributeType.ContainsAll: return I18N.OP_CONTAINS_ALL;
                case FilterAttributeType.DoesnotContain: return I18N.OP_DOESNOT_CONTAIN;
                case FilterAttributeType.StartsWith: return I18N.OP_STARTS_WITH;
                case FilterAttributeType.EndsWith: return I18N.OP_ENDS_WITH;
                // Equal and IsNull fall through to the same category switch, so both render with
                // the same text; for example, IsNull on a Flag category yields OP_IS_ON, exactly
                // as Equal on a Flag does.
                case FilterAttributeType.Equal:
                case FilterAttributeType.IsNull:
                    switch (argCat)
                    {
                        case FilterCategoryType.Flag:
                            return I18N.OP_IS_ON;
                        case FilterCategoryType.Rating_Group:
                            return I18N.OP_IS;
                        default:
                            return I18N.OP_EQUALS;
                    }
                // This mirrors the case above for the negative operators: NotEqual or IsNotNull on
                // a Rating_Group gives OP_IS_NOT, and on any category other than Flag or
                // Rating_Group it gives OP_NOT_EQUAL.
                case FilterAttributeType.NotEqual:
                case FilterAttributeType.IsNotNull:
                    switch (argCat)
                    {
                        case FilterCategoryType.Flag:
                            return I18N.OP_IS_NOT_ON;
                        case FilterCategoryType.Rating_Group:
                            return I18N.OP_IS_NOT;
                        default:
                            return I18N.OP_NOT_EQUAL;
                    }
                case FilterAttributeType.GreaterThan: return I18N.OP_GREATER;
                case FilterAttributeType.LessThan: return I18N.OP_SMALLER;
                case FilterAttributeType.GreaterThanOrEqual: return I18N.OP_GREATER_OR_EQUAL;
                case FilterAttributeType.LessThanOrEqual: return I18N.OP_SMALLER_OR_EQUAL;
                case FilterAttributeType.IsTrue: return I18N.OP_IS_TRUE;
                case FilterAttributeType.IsFalse: return I18N.OP_IS_FALSE;
                case FilterAttributeType.InRange: return I18N.OP_IN_RANGE;
                case FilterAttributeType.IsBefore: return I18N.OP_IS_BEFORE;
                case FilterAttributeType.IsAfter: return I18N.OP_IS_AFTER;
            }
            // This is reached for any FilterAttributeType value with no case above, so an
            // unlabelled operator shows its raw enum name instead of throwing.
            return argAttr.ToString();
        }

        /// <summary>
        /// This is an extension method, so callers can write
        /// category.GetCategorySupportedAttributes(). Because the category is first reduced to its
        /// FilterValueType, every category sharing a value type gets the same operator list
        /// instance.
        /// </summary>
        public static IReadOnlyList<FilterAttributeType> GetCategorySupportedAttributes(this FilterCategoryType argCategory)
        {
            FilterValueType vt = BaseFilters.FilterDefinitionMethods.GetFilterValueType(argCategory);
            switch (vt)
            {
                case FilterValueType.Places:
                    return PlacesFilterAttribute.SupportedAttributes;
                case FilterValueType.String:
                    return StringFilterAttribute.SupportedAttributes;
                // Double and Int share NumericFilterAttribute's list, so both offer the same
                // ordering comparisons.
                case FilterValueType.Double:
                case FilterValueType.Int:
                    return NumericFilterAttribute.SupportedAttributes;
                case FilterValueType.UInt32_Color:
                    return ColorTagFilterAttribute.SupportedAttributes;
                case FilterValueType.DateTime:
                    return DateFilterAttribute.SupportedAttributes;
                case FilterValueType.Boolean:
                    return BooleanFilterAttribute.SupportedAttributes;
                case FilterValueType.Enum:
                    return EnumFilterAttribute.SupportedAttributes;
                case FilterValueType.String_List:
                    return StringListFilterAttribute.SupportedAttributes;
                case FilterValueType.Keyword_List:
                    return KeywordFilterAttribute.SupportedAttributes;
                case FilterValueType.AssistedReview:
                    return AssistedReviewFilterAttribute.SupportedAttributes;
                // Any value type without its own case lands here and throws
                // ArgumentOutOfRangeException with no parameter name or message, so each value
                // type that GetFilterValueType can return needs a mapping above.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    #region Filter Attributes

    /// <summary>
    /// Unlike the Enum, Numeric, ColorTag, Boolean, Date and AssistedReview lists, this class is
    /// internal, so outside this assembly its list is reachable only through
    /// GetCategorySupportedAttributes.
    /// </summary>
    internal static class PlacesFilterAttribute
    {
        /// <summary>
        /// Places values support only equality and null tests; the Enum, ColorTag and
        /// AssistedReview lists hold the same four operators in the same order.
        /// </summary>
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull
        };

        /// <summary>
        /// This is exposed as IReadOnlyList over the single static List, so every call hands out
        /// the same instance rather than a copy; the same holds for each list class below.
        /// </summary>
        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    internal static class StringFilterAttribute
    {
        /// <summary>
        /// Text values add the four substring operators to the equality and null tests; the
        /// StringList and Keyword lists below hold the same eight entries in the same order.
        /// </summary>
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull,
            FilterAttributeType.Contains,
            FilterAttributeType.DoesnotContain,
            FilterAttributeType.StartsWith,
            FilterAttributeType.EndsWith
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    internal static class StringListFilterAttribute
    {
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull,
            FilterAttributeType.Contains,
            FilterAttributeType.DoesnotContain,
            FilterAttributeType.StartsWith,
            FilterAttributeType.EndsWith,
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    internal static class KeywordFilterAttribute
    {
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull,
            FilterAttributeType.Contains,
            FilterAttributeType.DoesnotContain,
            FilterAttributeType.StartsWith,
            FilterAttributeType.EndsWith
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class EnumFilterAttribute
    {
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class NumericFilterAttribute
    {
        /// <summary>
        /// Numeric values add the four ordering comparisons, and callers receive them in this
        /// order, with GreaterThanOrEqual ahead of GreaterThan.
        /// </summary>
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull,
            FilterAttributeType.GreaterThanOrEqual,
            FilterAttributeType.GreaterThan,
            FilterAttributeType.LessThan,
            FilterAttributeType.LessThanOrEqual
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class ColorTagFilterAttribute
    {
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class BooleanFilterAttribute
    {
        /// <summary>
        /// Boolean values get only IsTrue and IsFalse, with no Equal or null test, so Translate's
        /// category-dependent branches never come into play for a boolean category through this
        /// list.
        /// </summary>
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.IsTrue,
            FilterAttributeType.IsFalse
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class DateFilterAttribute
    {
        /// <summary>
        /// Dates add IsAfter and IsBefore to the equality and null tests; there is no GreaterThan
        /// or LessThan form for them.
        /// </summary>
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull,
            FilterAttributeType.IsAfter,
            FilterAttributeType.IsBefore
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    public static class AssistedReviewFilterAttribute
    {
        private static readonly List<FilterAttributeType> s_supportedAttributes = new List<FilterAttributeType>
        {
            FilterAttributeType.Equal,
            FilterAttributeType.IsNull,
            FilterAttributeType.NotEqual,
            FilterAttributeType.IsNotNull
        };

        public static IReadOnlyList<FilterAttributeType> SupportedAttributes => s_supportedAttributes;
    }

    #endregion
}
