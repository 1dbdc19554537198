using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// Class that implements filter category for Date type
/// </summary>
public class DateFilterCategory : BaseFilterCategory
{
    /// <summary>
    /// Constructor
    /// </summary>
    public DateFilterCategory()
    {
        // The list must be filled first, because the Category setter rejects any category that is
        // not in it.
        supportedCategories = new List<FilterCategoryType>(
            new[]
            {
                FilterCategoryType.DATE_CREATED
            }
            );

        // DATE_CREATED is the only allowed category, so any other assignment throws.
        Category = FilterCategoryType.DATE_CREATED;
    }
}
