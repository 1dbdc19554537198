namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ResharperAnnotations;
  using ALLATO.ModelEntities;

  #endregion

  /// <summary>
  /// Interface that defines a provided of content features.
  /// </summary>
  public interface IDocumentContentProvider
  {
    /// <summary>
    /// Gets destination document manager.
    /// </summary>
    IDestinationDocumentManager DestinationDocumentManager { get; }

    /// <summary>
    /// Gets document name.
    /// </summary>
    string DocumentName { get; }

    /// <summary>
    /// Gets version info with author of the database.
    /// </summary>
    AuthorInfo VersionInfo { get; }

    /// <summary>
    /// Gets sync metadata handler.
    /// </summary>
    IImageMetadataHandler SyncMetadataHandler { get; }
  }
}
