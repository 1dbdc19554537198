using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

/// <summary>
/// A search or filter setting: groups of filters combined by MatchType, plus the quick-search
/// text, which acts as one more group holding a single "contains" filter over any category.
/// </summary>
public class SearchCriteria : ISearchCriteria
{
    public const string MatchTypeProperty = nameof(MatchType);
    public const string QuickSearchTextProperty = nameof(QuickSearchText);
    public const string SearchNameProperty = nameof(SearchName);
    public const string GroupsProperty = "Groups";

    private readonly List<BaseGroupFilter> m_groups = new List<BaseGroupFilter>();
    private readonly object m_groupsLock = new object();
    private FiltersMatchType m_matchType = FiltersMatchType.MatchAll;
    private string m_quickSearchText = string.Empty;
    private string m_searchName = string.Empty;
    private bool m_removeAllFiltersExceptDuplicateFilter;

    /// <summary>
    /// argWillBeUsedAsFilterCriteria marks the criteria of a filter bar, as opposed to a saved
    /// search or a smart album.
    /// </summary>
    public SearchCriteria(bool argWillBeUsedAsFilterCriteria)
    {
        WillBeUsedAsFilterCriteria = argWillBeUsedAsFilterCriteria;
    }

    public bool WillBeUsedAsFilterCriteria { get; }

    public event PropertyChangedEventHandler PropertyChanged;

    public FiltersMatchType MatchType
    {
        get => m_matchType;
        set
        {
            if (m_matchType == value)
                return;

            m_matchType = value;
            OnPropertyChanged(MatchTypeProperty);
        }
    }

    public string QuickSearchText
    {
        get => m_quickSearchText;
        set
        {
            value ??= string.Empty;
            if (m_quickSearchText == value)
                return;

            m_quickSearchText = value;
            OnPropertyChanged(QuickSearchTextProperty);
        }
    }

    public string SearchName
    {
        get => m_searchName;
        set
        {
            if (m_searchName == value)
                return;

            m_searchName = value;
            OnPropertyChanged(SearchNameProperty);
        }
    }

    /// <summary>
    /// True when the quick search has text or any group holds an enabled filter with a condition.
    /// </summary>
    public bool EnabledAndValid => GetFilters(false).Any(g => g.GetFilters().Any(f => f.Enabled && !f.IsEmpty));

    private void OnPropertyChanged(string argPropertyName)
    {
        PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(argPropertyName));
    }

    private void Group_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
    {
        OnPropertyChanged(GroupsProperty);
    }

    public void AddFilter(BaseFilter argFilter)
    {
        AddGroup(new BaseGroupFilter(argFilter));
    }

    public bool AddGroup(BaseGroupFilter argGroup)
    {
        if (argGroup == null)
            return false;

        lock (m_groupsLock)
        {
            if (m_groups.Contains(argGroup))
                return false;

            m_groups.Add(argGroup);
        }

        argGroup.PropertyChanged += Group_PropertyChanged;
        OnPropertyChanged(GroupsProperty);
        return true;
    }

    public bool AddFilterIfDoesNotExist(BaseFilter argFilter)
    {
        if (GetGroups().Any(g => g.GetFilters().Any(f => f.Equals(argFilter))))
            return false;

        AddFilter(argFilter);
        return true;
    }

    public bool RemoveFilter(BaseFilter argFilter)
    {
        foreach (BaseGroupFilter group in GetGroups())
        {
            if (!group.RemoveFilter(argFilter))
                continue;

            // A group left empty by the removal goes with it.
            if (group.IsEmpty)
                RemoveGroup(group);
            else
                OnPropertyChanged(GroupsProperty);
            return true;
        }

        return false;
    }

    public bool RemoveGroup(BaseGroupFilter argGroup)
    {
        bool removed;
        lock (m_groupsLock)
        {
            removed = m_groups.Remove(argGroup);
        }

        if (!removed)
            return false;

        argGroup.PropertyChanged -= Group_PropertyChanged;
        OnPropertyChanged(GroupsProperty);
        return true;
    }

    /// <summary>
    /// Removes every group and the quick-search text. While only the duplicate filter is to be
    /// kept, groups holding a duplicate filter stay.
    /// </summary>
    public void Clear()
    {
        foreach (BaseGroupFilter group in GetGroups())
        {
            if (m_removeAllFiltersExceptDuplicateFilter && IsDuplicateGroup(group))
                continue;

            RemoveGroup(group);
        }

        QuickSearchText = string.Empty;
    }

    private static bool IsDuplicateGroup(BaseGroupFilter argGroup) =>
        argGroup.GetFilters().Any(f => f.Category == FilterCategoryType.Duplication);

    public void SetRemoveAllFiltersExceptDuplicateFilter(bool argValue)
    {
        m_removeAllFiltersExceptDuplicateFilter = argValue;
    }

    /// <summary>
    /// The preset's filter replaces whatever the criteria held.
    /// </summary>
    public void ApplyPreset(FiltersPresetsType argPresetType, int argValue)
    {
        Clear();
        switch (argPresetType)
        {
            case FiltersPresetsType.All_6_starsRating:
                BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
                rating.Condition = argValue;
                AddFilter(rating);
                break;
        }
    }

    /// <summary>
    /// Takes over the other criteria's match type, quick search and copies of its groups; the
    /// name stays.
    /// </summary>
    public void ApplyPreset(ISearchCriteria argPreset)
    {
        Clear();
        MatchType = argPreset.MatchType;
        QuickSearchText = argPreset.QuickSearchText;
        foreach (BaseGroupFilter group in argPreset.GetGroups())
        {
            AddGroup(new BaseGroupFilter(group));
        }
    }

    /// <summary>
    /// Reads what SearchManager.Serialize writes: an outer MatchOperator whose Kind is the match
    /// type, holding one MatchOperator per group.
    /// </summary>
    public void Deserialize(XmlReader argReader)
    {
        argReader.MoveToContent();
        string kind = argReader.GetAttribute("Kind");
        MatchType = string.Equals(kind, "AND", System.StringComparison.OrdinalIgnoreCase) ? FiltersMatchType.MatchAll : FiltersMatchType.MatchAny;

        if (argReader.IsEmptyElement)
            return;

        argReader.Read();
        while (!argReader.EOF)
        {
            if (argReader.NodeType == XmlNodeType.Element && argReader.Name == "MatchOperator")
            {
                // The group reads its conditions and stops on its own end element.
                AddGroup(BaseGroupFilter.Deserialize(argReader));
                argReader.Read();
            }
            else if (argReader.NodeType == XmlNodeType.EndElement && argReader.Name == "MatchOperator")
            {
                break;
            }
            else
            {
                argReader.Read();
            }
        }
    }

    public IReadOnlyList<BaseGroupFilter> GetGroups()
    {
        lock (m_groupsLock)
        {
            return m_groups.ToList();
        }
    }

    public IEnumerable<BaseGroupFilter> GetEnabledGroups() => GetGroups().Where(g => g.Enabled);

    /// <summary>
    /// The groups, and unless skipped, the quick search as a group of its own.
    /// </summary>
    public IReadOnlyList<BaseGroupFilter> GetFilters(bool argSkipQuickSearchFilter)
    {
        var groups = new List<BaseGroupFilter>(GetGroups());
        if (!argSkipQuickSearchFilter && !string.IsNullOrEmpty(QuickSearchText))
        {
            BaseFilter quickSearch = FilterFactory.CreateEnabledFilter(FilterCategoryType.Any);
            quickSearch.Attribute = FilterAttributeType.Contains;
            quickSearch.Condition = QuickSearchText;
            groups.Add(new BaseGroupFilter(quickSearch));
        }

        return groups;
    }

    /// <summary>
    /// argVariants and argResult may be the same list: the input is read in full before the
    /// result is written. Without any enabled filter every variant passes.
    /// </summary>
    public void Filter(IEnumerable<IVariant> argVariants, List<IVariant> argResult, CancellationToken argCancellationToken)
    {
        List<IVariant> input = argVariants.ToList();
        List<BaseGroupFilter> groups = GetFilters(false).Where(g => g.Enabled).ToList();

        IEnumerable<IVariant> matches;
        if (groups.Count == 0)
        {
            matches = input;
        }
        else if (MatchType == FiltersMatchType.MatchAll)
        {
            matches = input;
            foreach (BaseGroupFilter group in groups)
            {
                matches = group.Test(matches, argCancellationToken).ToList();
            }
        }
        else
        {
            var matched = new HashSet<IVariant>();
            foreach (BaseGroupFilter group in groups)
            {
                matched.UnionWith(group.Test(input, argCancellationToken));
            }
            // The input order is kept.
            matches = input.Where(matched.Contains);
        }

        List<IVariant> result = matches.ToList();
        argResult.Clear();
        argResult.AddRange(result);
    }
}
