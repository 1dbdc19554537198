using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// Class that implements filter category for strings and MultiValue tags
/// </summary>
public class StringFilterCategory : BaseFilterCategory
{
    /// <summary>
    /// Constructor
    /// </summary>
    public StringFilterCategory()
    {
        // Copies every enum value so that any category can be assigned to this filter.
        supportedCategories = new List<FilterCategoryType>(AllCategories);
        // TITLE is the default and is accepted because the list holds every category.
        Category = FilterCategoryType.TITLE;
    }
}
