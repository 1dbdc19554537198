/*
 * Sets up a filter that may hold only the yes/no categories listed, such as PROCESSED, RAW or
 * GEOTAGGED, and starts it at PROCESSED.
 */
using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// Class that implements filter category for Boolean type
/// </summary>
public class BooleanFilterCategory : BaseFilterCategory
{
    /// <summary>
    /// Constructor
    /// </summary>
    public BooleanFilterCategory()
    {
        // The list must be assigned before Category, because the base setter throws for any value
        // outside it.
        supportedCategories = new List<FilterCategoryType>(
            new[]
            {
                FilterCategoryType.PROCESSED,
                FilterCategoryType.ADJUSTED,
                FilterCategoryType.ANNOTATED,
                FilterCategoryType.CROPPED,
                FilterCategoryType.GEOTAGGED,
                FilterCategoryType.JPEG,
                FilterCategoryType.RAW,
                FilterCategoryType.MOVIE,
                FilterCategoryType.TIFF,
                FilterCategoryType.PNG
            }
            );

        // PROCESSED is in the list just set, so this assignment passes the setter's check.
        Category = FilterCategoryType.PROCESSED;
    }
}
