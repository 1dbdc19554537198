/*
 * Manages search criteria: application-level filter toggles with a UTC last-update stamp, and
 * criteria created from presets. It loads custom presets from a path, converts criteria to and
 * from strings, and toggles a filter value within a category.
 */
using System.Collections.Generic;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;
using System;

namespace ALLATO.Core.Filters;

public interface ISearchManager
{
    // The filters were updated last time under Application level (maybe anything...)
    DateTime ApplicationFiltersUpdateTimeUtc { get; set; }
    void SetApplicationFiltersUpdateTimeUtc();
    bool IsAnyGlobalFilterEnabled();
    bool ToggleApplicationFilter(SearchManager.ApplicationFilterType argFilterType);
    void EnableApplicationFilter(SearchManager.ApplicationFilterType argFilterType, bool argEnable);
        
    SearchCriteria CreateFromPreset(FiltersPresetsType argPreset, int argValue);
    List<SearchCriteria> LoadCustomSearchPresets(string argPath);

    string Serialize(ISearchCriteria argSearhCriteria);
    /// <summary>
    /// May return null instead of criteria.
    /// </summary>
    [CanBeNull] SearchCriteria Deserialize(string argStr, bool argWillBeUsedAsFilterCriteria);
        
    /// <summary>
    /// argSource must not be null.
    /// </summary>
    void ToggleFilter([NotNull] ICollection argSource, FilterCategoryType argCategory, object argValue);
}
