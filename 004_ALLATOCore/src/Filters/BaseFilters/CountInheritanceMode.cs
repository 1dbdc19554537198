namespace ALLATO.Core.Filters.BaseFilters;

/// <summary>
/// Controls how counts treat child items: not at all, in addition, or exclusively.
/// </summary>
public enum CountInheritanceMode { None, IncludesChildren, OnlyChildren }
