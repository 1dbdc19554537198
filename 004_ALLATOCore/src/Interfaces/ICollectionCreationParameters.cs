/*
 * Read-only inputs that ICollectionFactory receives both when checking and when creating a
 * collection.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.Filters;

  #endregion

  public interface ICollectionCreationParameters
  {
    string Name { get; }

    string FolderPath { get; }

    ISearchCriteria SmartCriteria { get; }

    ALLATO.FileSystem.IDirectoryInfo Folder { get; }

    ISearchCriteria InitialSearchCriteria { get; }

    ISearchCriteria InitialFilterCriteria { get; }

    /// <summary>
    /// Nullable, so the identifier may be absent.
    /// </summary>
    System.Nullable<System.Guid> UUID { get; }
  }
}
