namespace ALLATO.Core.Filters.BaseFilters;

/// <summary>
/// Controls how counts treat child items: not at all, in addition, or exclusively. The category
/// metadata asks whether a mode takes children's counts at all (<see cref="Always"/> or above).
/// </summary>
public enum CountInheritanceMode { None, IncludesChildren, OnlyChildren, Always = IncludesChildren }
