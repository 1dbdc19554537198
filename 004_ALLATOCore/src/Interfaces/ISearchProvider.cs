namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.Filters;
  using GARTARO.ResharperAnnotations;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// The search, filter and smart criteria are kept apart, so each can be reset or replaced on its
  /// own. Search and ResetSearch must go through the collection or archive, not be called directly.
  /// Every ToggleFilter reloads the result set, so to change several filters, edit FiltersCriteria
  /// and call Filter once.
  /// </summary>
  public interface ISearchProvider : INotifyPropertyChanged
  {
    /// <summary>
    /// Criteria from the free search. Search replaces these.
    /// </summary>
    ISearchCriteria SearchCriteria { get; }

    /// <summary>
    /// Criteria from filter toggles. After editing them directly, call Filter.
    /// </summary>
    ISearchCriteria FiltersCriteria { get; }

    /// <summary>
    /// Criteria that come from a smart collection definition.
    /// </summary>
    ISearchCriteria SmartCriteria { get; }

    /// <summary>
    /// Gets a value indicating whether the current results list is filtered.
    /// </summary>
    bool IsFiltered { get; }

    /// <summary>
    /// To be called after updating the filters criteria when not passing through the criteria toggling command.
    /// </summary>
    void Filter();

    /// <summary>
    /// Searches the argument against the persisted serach field values and applies resuting IW into the images table.
    /// </summary>
    /// <param name="search">The search.</param>
    /// <remarks>Do not invoke directly, but through the collection or archive.</remarks>
    void Search(ISearchCriteria search);

    /// <summary>
    /// Resets the persisted search provider values to the default ones.
    /// </summary>
    /// <remarks>Do not invoke directly, but through the collection or archive.</remarks>
    void ResetSearch();

    /// <summary>
    /// Toggles a filter entry on a category, adding or removing it depending on whether it was already present or not.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="value">The value.</param>
    /// <exception cref="System.ArgumentException">category has not a supported type.</exception>
    /// <remarks>Filter always results in reloading of the current result set, thus do not call it multiple times to set multiple filter parameters; filter the criteria, the call Filter().</remarks>
    void ToggleFilter(FilterCategoryType category, object value);

    /// <summary>
    /// Gets the search stats.
    /// </summary>
    [NotNull]
    SearchProviderStats SearchStats { get; }

    /// <summary>
    /// Gets statistics for a category and stores the results to <see cref="SearchStats"/>. Will invoke <see cref="SearchStats"/> changed event on stats change (AFTER the change itself).
    /// </summary>
    /// <param name="argCategoryType">The category type.</param>
    void GetStatsForCategoryAsync(FilterCategoryType argCategoryType);
  }
}
