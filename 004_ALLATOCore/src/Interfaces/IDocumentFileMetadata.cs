namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.ModelEntities;
  using System;

  #endregion

  /// <summary>
  /// Interface for document file Metadata (without opening the document).
  /// </summary>
  public interface IDocumentFileMetadata
  {
    /// <summary>
    /// Gets document file absolute Path value.
    /// </summary>
    String DocumentPath { get; }

    /// <summary>
    /// Gets document name value.
    /// </summary>
    String DocumentName { get; }

    /// <summary>
    /// Gets a value indicating whether whether Metadata metadata are valid (have otherwise been read/retrieved).
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Gets document file type.
    /// </summary>
    BriviVelDocumentType DocumentType { get; }

    /// <summary>
    /// Gets document file version number.
    /// </summary>
    long DocumentVersionNumber { get; }

    /// <summary>
    /// Gets document author value.
    /// </summary>
    String DocumentAuthor { get; }

    /// <summary>
    /// Gets a value indicating whether document database file needs migration.
    /// </summary>
    bool NeedsMigration { get; }

    /// <summary>
    /// Gets a value indicating whether document database needs update to match current schema version.
    /// </summary>
    bool NeedsUpdate { get; }

    /// <summary>
    /// Gets a value indicating whether document database file is newer than supported.
    /// </summary>
    bool DocumentVersionNotSupported { get; }
  }
}
