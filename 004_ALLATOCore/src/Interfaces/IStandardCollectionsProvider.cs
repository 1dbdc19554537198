namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.ModelEntities;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// The StandardCollectionsProvider provides access to: outputs, selects and current collection.
  /// </summary>
  public interface IStandardCollectionsProvider : INotifyPropertyChanged
  {
    /// <summary>
    /// Set the select collection.
    /// </summary>
    /// <param name="collection">Collection to set.</param>
    void SetSelectsCollection(ICollection collection);

    /// <summary>
    /// Gets a value indicating whether the select collection can be set.
    /// </summary>
    /// <param name="collection">Collection to check.</param>
    /// <returns>Whether can be set.</returns>
    bool CanSetSelectsCollection(ICollection collection);

    /// <summary>
    /// Gets the  select collection.
    /// </summary>
    ICollection SelectsCollection { get; }

    /// <summary>
    /// Set the output collection.
    /// </summary>
    /// <param name="collection">Collection to set.</param>
    void SetOutputsCollection(ICollection collection);

    /// <summary>
    /// Gets a value indicating whether the output collection can be set.
    /// </summary>
    /// <param name="collection">Collection.</param>
    /// <returns>Whether can be set.</returns>
    bool CanSetOutputsCollection(ICollection collection);

    /// <summary>
    /// Gets the output collection.
    /// </summary>
    ICollection OutputsCollection { get; }

    /// <summary>
    /// Set the capture collection.
    /// </summary>
    /// <param name="collection">Collection to set.</param>
    void SetCaptureCollection(ICollection collection);

    /// <summary>
    /// Gets a value indicating whether gets the capture collection be set.
    /// </summary>
    /// <param name="collection">Collection.</param>
    /// <returns>Whether can be set.</returns>
    bool CanSetCaptureCollection(ICollection collection);

    /// <summary>
    /// Gets the capture collection.
    /// </summary>
    ICollection CaptureCollection { get; }
  }
}
