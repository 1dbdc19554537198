namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Resolves conflicts that arise during migration.
  /// </summary>
  public interface IMigrationConlictResolver
  {
    /// <summary>
    /// Resolves confict where specified new name already exists in new database.
    /// </summary>
    /// <param name="newFileName">New name.</param>
    /// <returns>Resolution method.</returns>
    MigrationConflictResolveMethod ResolveDatabaseExistsConflict(ref string newFileName);

    /// <summary>
    /// Resolves confict where an image of an album is missing.
    /// </summary>
    /// <param name="imagePath">The image path.</param>
    /// <param name="containingAlbumName">The containing album name.</param>
    /// <returns>Resolution method.</returns>
    MigrationConflictResolveMethod ResolveAlbumImageMissingConflict(ref string imagePath, string containingAlbumName);
  }

  /// <summary>
  /// Method to use when resolving a migration conflict.
  /// </summary>
  public enum MigrationConflictResolveMethod
  {
    /// <summary>
    /// Item will be ignored.
    /// </summary>
    Ignore,

    /// <summary>
    /// Resolution has been aborted and migration method should stop.
    /// </summary>
    BreakMigration,

    /// <summary>
    /// Given name must be used.
    /// </summary>
    UseProvidedValue,

    /// <summary>
    /// It may or may not be unqiue...
    /// </summary>
    GenerateNewValue,

    /// <summary>
    /// Conflict should be retried.
    /// </summary>
    Retry
  }
}
