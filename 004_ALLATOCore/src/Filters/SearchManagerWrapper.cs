/*
 * Exposes the static SearchManager through the ISearchManager interface, with every member
 * forwarding its arguments and result unchanged. The wrapper keeps no state of its own, so all
 * instances share SearchManager's static filter settings.
 */
using ALLATO.ModelEntities.Filters;
using System;
using ALLATO.Core.ModelEntities;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Filters;

/// <summary>
/// provides a strongly-typed wrapper for <see cref="SearchManager"/>
/// </summary>
public class SearchManagerWrapper : ISearchManager
{
    public DateTime ApplicationFiltersUpdateTimeUtc
    {
        // Reads and writes the static value, so a set through one wrapper is seen by every other
        // wrapper and by direct SearchManager callers.
        get => SearchManager.ApplicationFiltersUpdateTimeUtc;
        set => SearchManager.ApplicationFiltersUpdateTimeUtc = value;
    }

    public void SetApplicationFiltersUpdateTimeUtc()
    {
        SearchManager.SetApplicationFiltersUpdateTimeUtc();
    }

    public bool IsAnyGlobalFilterEnabled()
    {
        return SearchManager.IsAnyGlobalFilterEnabled();
    }

    public void EnableApplicationFilter(SearchManager.ApplicationFilterType argFilterType, bool argEnable)
    {
        SearchManager.EnableApplicationFilter(argFilterType, argEnable);
    }

    public bool ToggleApplicationFilter(SearchManager.ApplicationFilterType argFilterType)
    {
        // Returns whatever SearchManager reports after toggling the given filter.
        return SearchManager.ToggleApplicationFilter(argFilterType);
    }

    public SearchCriteria CreateFromPreset(FiltersPresetsType argPreset, int argValue)
    {
        return SearchManager.CreateFromPreset(argPreset, argValue);
    }

    public List<SearchCriteria> LoadCustomSearchPresets(string argPath)
    {
        return SearchManager.LoadCustomSearchPresets(argPath);
    }

    public string Serialize(ISearchCriteria argSearhCriteria)
    {
        return SearchManager.Serialize(argSearhCriteria);
    }

    public SearchCriteria Deserialize(string argStr, bool argWillBeUsedAsFilterCriteria)
    {
        // The flag is passed through untouched; how it changes the result is decided by
        // SearchManager.
        return SearchManager.Deserialize(argStr, argWillBeUsedAsFilterCriteria);
    }

    public void ToggleFilter([NotNull] ICollection argSource, FilterCategoryType argCategory, object argValue)
    {
        // argSource is marked NotNull and handed on as is.
        SearchManager.ToggleFilter(argSource, argCategory, argValue);
    }
}
