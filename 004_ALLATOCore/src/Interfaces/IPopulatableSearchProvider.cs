namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.ComponentModel;

  #endregion

  /// <summary>
  /// IPopulatableSearchProvider.
  /// </summary>
  public interface IPopulatableSearchProvider : ISearchProvider, INotifyPropertyChanged
  {
    /// <summary>
    /// Event notifying any change in the LoadedFromDatabase property.
    /// </summary>
    event System.EventHandler LoadedFromDatabaseChanged;

    /// <summary>
    /// Gets or sets a value indicating whether this is loaded from database.
    /// </summary>
    bool LoadedFromDatabase { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether filtering changed flag.
    /// </summary>
    bool FilteringChangedFlag { get; set; }
  }
}
