using ALLATO.Core.ModelEntities;
namespace ALLATO.Core.Interfaces
{
  #region Using Directives


  #endregion

  /// <summary>
  /// Defines class responsible for metadata interaction for calls performed from other threads then UI thread
  /// to avoid simultaneous use of database connection.
  /// </summary>
  public interface IImageMetadataHandler
  {
    /// <summary>
    /// Reloads image metadataback from file on other thread discarding any database changes.
    /// </summary>
    /// <param name="argDocument">The document.</param>
    /// <param name="argCollection">Collection from which image is loaded.</param>
    /// <param name="argImage">Image with metadata to reload.</param>
    void ReloadMetadataWithActivity(IBriviVelDocument argDocument, ICollection argCollection, IImage argImage);

    /// <summary>
    /// Reloads image metadataback from file on other thread discarding any database changes without activity report.
    /// </summary>
    /// <param name="argImage">Image with metadata to reload.</param>
    void ReloadMetadataSilent(IImage argImage);

    /// <summary>
    /// Sets number total items to reload.
    /// </summary>
    /// <param name="argSource">Document.</param>
    /// <param name="argTotal">Number of items to load.</param>
    void SetTotalNumberOfItemsToReloadMetadata(IBriviVelDocument argSource, long argTotal);

    /// <summary>
    /// Notifies that reloading metadata is done.
    /// </summary>
    /// <param name="argSource">Document.</param>
    void NotifyReloadMetadataDone(IBriviVelDocument argSource);

    /// <summary>
    /// Synchronizes metadata with database if image's metadata is out of sync.
    /// </summary>
    /// <param name="image">Image.</param>
    void SyncMetadataIfNeeded(IImage image);
  }
}
