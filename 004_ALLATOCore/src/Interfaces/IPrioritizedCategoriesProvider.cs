/*
 * Supplies filter category types, with a change event so subscribers can follow updates.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using System.Collections.Specialized;
  using ALLATO.Core.Filters;
  using GARTARO.ResharperAnnotations;

  #endregion

  public interface IPrioritizedCategoriesProvider
  {
    event NotifyCollectionChangedEventHandler PrioritizedCategoriesChanged;

    /// <summary>
    /// Annotated never null, so consumers can enumerate it without a null check.
    /// </summary>
    [NotNull]
    IEnumerable<FilterCategoryType> PrioritizedCategories { get; }
  }
}
