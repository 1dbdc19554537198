using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// Class that implements filter category for ColorTag
/// </summary>
public class ColorTagFilterCategory: BaseFilterCategory
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ColorTagFilterCategory()
    {
        // The list must be filled first, because the Category setter rejects any category that is
        // not in it.
        supportedCategories = new List<FilterCategoryType>(new []
        {
            FilterCategoryType.COLORTAG,
        });

        // COLORTAG is the only allowed category, so Category can never change after construction.
        Category = FilterCategoryType.COLORTAG;
    }
}
