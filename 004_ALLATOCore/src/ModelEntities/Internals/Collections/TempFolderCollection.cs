/*
 * A sealed folder collection bound to a directory and a document that passes null for both
 * remaining base-constructor arguments. It overrides a single hook.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
  internal sealed class TempFolderCollection : FolderCollection, ITempFolderCollection
  {
    #region [Constructor]
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argFolderInfo"></param>
    /// <param name="argDocument"></param>
    private TempFolderCollection(IDirectoryInfo argFolderInfo, BriviVelDocument argDocument)
      : base(argFolderInfo, argDocument, null, null)
    {
    }
    #endregion

    /// <summary>
    /// Returns false for every image, so trashed-state alignment is always declined for this
    /// collection.
    /// </summary>
    protected override bool CanAlignImagesTrashedState( BriviVelImage argImg)
    {
      return false;
    }

  }
}
