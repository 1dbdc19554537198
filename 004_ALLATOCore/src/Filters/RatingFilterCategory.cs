using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// Class that implements filter category for Rating
/// </summary>
public class RatingFilterCategory : BaseFilterCategory
{
    /// <summary>
    /// Constructor
    /// </summary>
    public RatingFilterCategory()
    {
        // The list must be filled first, because the Category setter rejects any category that is
        // not in it.
        supportedCategories = new List<FilterCategoryType>(
            new[]
            {
                FilterCategoryType.RATING
            }
            );

        // RATING is the only allowed category, so any other assignment throws.
        Category = FilterCategoryType.RATING;
    }
}
