namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.ModelEntities;

  #endregion

  /// <summary>
  /// Creates collections.
  /// </summary>
  public interface ICollectionFactory
  {
    /// <summary>
    /// Gets a value indicating whether someone can create a collection.
    /// </summary>
    /// <typeparam name="T">Return type.</typeparam>
    /// <param name="arg">Collection creation parameters.</param>
    /// <returns>Indicating whether someone can create a collection.</returns>
    bool CanCreateCollection<T>(ICollectionCreationParameters arg) where T : class, ICollection;

    /// <summary>
    /// Creates collection.
    /// </summary>
    /// <typeparam name="T">Return type.</typeparam>
    /// <param name="arg">Arguments data.</param>
    /// <returns>Created collection.</returns>
    T CreateCollection<T>(ICollectionCreationParameters arg) where T : class, ICollection;
  }
}
