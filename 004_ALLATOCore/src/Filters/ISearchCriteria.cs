using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.ModelEntities.Filters;
using System.Threading;
using System.Xml;

namespace ALLATO.Core.Filters;

/// <summary>
/// Holds groups of filters combined by MatchType, plus quick-search text. When EnabledAndValid is
/// false, callers should treat the criteria as no filtering at all.
/// </summary>
public interface ISearchCriteria : INotifyPropertyChanged
{
    /// <summary>
    ///     Returns false if we are not doing any type of filtering OR if search criteria has error
    /// </summary>
    bool EnabledAndValid { get; }

    /// <summary>
    ///     The MatchType determines if an image should match any group or all groups. If any group matches then the
    ///     MatchType is acheived.
    ///     MatchType.Any - One OR more groups matching
    ///     MatchType.All - All groups matching
    /// </summary>
    FiltersMatchType MatchType { get; set; }

    /// <summary>
    ///     The quick-search text
    /// </summary>
    string QuickSearchText { get; set; }

    /// <summary>
    ///     The name of the filter (ignored if it's not a custom filter)
    /// </summary>
    string SearchName { get; set; }

    /// <summary>
    ///     Add a new filter without explicitly stating it's a SimpleGroupFilter
    /// </summary>
    /// <param name="filter">The filter to add</param>
    void AddFilter(BaseFilter filter);

    /// <summary>
    ///     Adds a group-filter (not recursive)
    /// </summary>
    bool AddGroup(BaseGroupFilter filter);

    /// <summary>
    ///     Add a filter if it doesn't already exists.
    ///     To determine if it exists only the included and excluded subfilters are compared.
    /// </summary>
    bool AddFilterIfDoesNotExist(BaseFilter filter);

    /// <summary>
    /// This overload builds from a preset type with an integer parameter, and the next one copies
    /// the state of another criteria object.
    /// </summary>
    void ApplyPreset(FiltersPresetsType presetType, int value);

    /// <summary>
    /// Accepts any ISearchCriteria, for example one produced by
    /// ISearchManager.LoadCustomSearchPresets.
    /// </summary>
    void ApplyPreset(ISearchCriteria preset);

    /// <summary>
    /// If no filtering remains afterwards, EnabledAndValid reports false, per its own contract.
    /// </summary>
    void Clear();

    /// <summary>
    ///     Deserialization of SearchCriteria state
    /// </summary>
    void Deserialize(XmlReader argReader);

    /// <summary>
    ///     Returns only explicit groups that has been enabled
    /// </summary>
    IEnumerable<BaseGroupFilter> GetEnabledGroups();

    /// <summary>
    ///     Returns all explicit groups
    /// </summary>
    IReadOnlyList<BaseGroupFilter> GetGroups();

    /// <summary>
    ///     Fetches all filters as SimpleGroupFilters regardless if they were added explicitly that way or not
    /// </summary>
    /// <param name="skipQuickSearchFilter">Skip the QuickSearch filter</param>
    IReadOnlyList<BaseGroupFilter> GetFilters(bool skipQuickSearchFilter = false);

    /// <summary>
    ///     Remove all filters except duplicat check, used for DuplicatesCheckFilterCriteria
    /// </summary>
    void SetRemoveAllFiltersExceptDuplicateFilter(bool argValue);

    /// <summary>
    ///     Remove the specified filter if it exists
    /// </summary>
    /// <param name="filter">The filter to remove</param>
    /// <returns>True if the filter was found and removed</returns>
    bool RemoveFilter(BaseFilter filter);

    /// <summary>
    ///     Remove the specified group
    /// </summary>
    bool RemoveGroup(BaseGroupFilter filter);

    /// <summary>
    /// Matches go into argResult, which the caller creates and owns, instead of a return value. The
    /// token allows long runs over many variants to stop early.
    /// </summary>
    void Filter(IEnumerable<IVariant> argVariants, List<IVariant> argResult, CancellationToken argCancellationToken);
}
