using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters
{
    /// <summary>
    ///     The parsed search set.
    /// </summary>
    public class ParsedSearchSet
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ParsedSearchSet" /> class.
        /// </summary>
        /// <param name="argOther">The arg other.</param>
        public ParsedSearchSet(ParsedSearchSet argOther)
        {
            // The Condition object is shared with the source, not copied.
            Category = argOther.Category;
            Attribute = argOther.Attribute;
            Condition = argOther.Condition;
            SearchType = argOther.SearchType;
        }

        /// <summary>
        ///     Initializes a new empty instance of the <see cref="ParsedSearchSet" /> class.
        /// </summary>
        public ParsedSearchSet()
        {
        }

        public FilterCategoryType Category { get; set; }

        public FilterAttributeType Attribute { get; set; }

        public object? Condition { get; set; }
        public FiltersMatchType SearchType { get; set; }
    }
}
