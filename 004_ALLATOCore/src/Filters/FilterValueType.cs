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
    }
}
