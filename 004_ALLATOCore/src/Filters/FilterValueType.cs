using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.Filters {
    /// <summary>
    /// Selects the kind of value editor or comparison a filter uses; each category maps to one of
    /// these.
    /// </summary>
    public enum FilterValueType {
        StringFilter,
        NumericFilter,
        ColorTagFilter,
        DateFilter,
        BooleanFilter,
        RatingFilter,
        PlacesFilter,
        EnumFilter,
        StringListFilter,
        KeywordFilter,
        AssistedReviewFilter,
        /// <summary>
        /// Value kinds of the metadata fields that only the SQL generator names.
        /// </summary>
        Rational,
        Exif,
        IPTC,

        // The names the category table, the operator lists, the SQL generator and the statistics
        // give the kinds above (a category no table lists is a plain string).
        NONE = StringFilter, String = StringFilter, Text = StringFilter,
        NUMERIC = NumericFilter, Double = NumericFilter, Float = NumericFilter,
        WHOLE_NUMBER = RatingFilter, Int = RatingFilter, Integer = RatingFilter,
        COLOR_TAG = ColorTagFilter, UInt32_Color = ColorTagFilter,
        DATE = DateFilter, DateTime = DateFilter,
        BOOLEAN = BooleanFilter, Boolean = BooleanFilter,
        HIERARCHICAL_PLACE = PlacesFilter, Places = PlacesFilter,
        ENUM = EnumFilter, Enum = EnumFilter,
        STRING = StringListFilter, String_List = StringListFilter,
        HIERARCHICAL = KeywordFilter, Keyword_List = KeywordFilter,
        ASSISTED_REVIEW = AssistedReviewFilter, AssistedReview = AssistedReviewFilter
    }
}
