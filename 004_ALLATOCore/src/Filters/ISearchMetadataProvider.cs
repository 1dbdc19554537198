/*
 * Looks up the metadata object that describes a given filter category.
 */
using ALLATO.ModelEntities.Filters;
using ALLATO.Core.Filters.BaseFilters;
namespace ALLATO.Core.Filters;

public interface ISearchMetadataProvider
{
    BaseFilterCategoryMetadata GetCategoryMetadata(FilterCategoryType argCategory);
}
