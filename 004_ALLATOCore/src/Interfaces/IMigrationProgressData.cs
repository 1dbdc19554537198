namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Describes migration progress data.
  /// </summary>
  public interface IMigrationProgressData
  {
    /// <summary>
    /// Gets total steps count.
    /// </summary>
    int StepsCount { get; }

    /// <summary>
    /// Gets current step index.
    /// </summary>
    int CurrentStep { get; }

    /// <summary>
    /// Gets total migration progress.
    /// </summary>
    int? TotalProgress { get; }

    /// <summary>
    /// Gets which type of item is currently being migrated.
    /// </summary>
    MigrationItemType CurrentlyMigratingItem { get; }

    /// <summary>
    /// Gets what stage of migration is currently performed.
    /// </summary>
    MigrationStage CurrentMigrationStage { get; }

    /// <summary>
    /// Gets the name of the currently migrating item.
    /// </summary>
    string CurrentlyMigratingItemName { get; }
  }

  /// <summary>
  /// Specifies migration stage.
  /// </summary>
  public enum MigrationStage
  {
    /// <summary>
    /// Unknown stage.
    /// </summary>
    Unknown,

    /// <summary>
    /// Initial stage.
    /// </summary>
    ValidatingDatabase,

    /// <summary>
    /// Backing up stage.
    /// </summary>
    BackingUpdatabase,

    /// <summary>
    /// Migrating stage.
    /// </summary>
    Upgrading,

    /// <summary>
    /// Reading old database.
    /// </summary>
    ReadingOldDatabaseContents,

    /// <summary>
    /// Writing new database.
    /// </summary>
    WritingNewDatabaseContents,

    /// <summary>
    /// Finishing stage.
    /// </summary>
    Finishing
  }

  /// <summary>
  /// Specifies migrated item type.
  /// </summary>
  public enum MigrationItemType
  {
    /// <summary>
    /// Unknown item type.
    /// </summary>
    Unknown,

    /// <summary>
    /// Favorite.
    /// </summary>
    Favorite,

    /// <summary>
    /// Album.
    /// </summary>
    Album,

    /// <summary>
    /// Smart Album.
    /// </summary>
    SmartAlbum,

    /// <summary>
    /// Image.
    /// </summary>
    Image,

    /// <summary>
    /// Settings.
    /// </summary>
    Settings
  }
}
