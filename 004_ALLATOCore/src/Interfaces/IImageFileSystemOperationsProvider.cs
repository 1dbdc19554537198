namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.ModelEntities;
  using ALLATO.FileSystem;
  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// Provides operations over file system that images support,
  /// that is, operations not already considered in image object.
  /// </summary>
  public interface IImageFileSystemOperationsProvider
  {
    /// <summary>
    /// Deletes given images.
    /// </summary>
    /// <param name="argDocument">Document.</param>
    /// <param name="argImage">Image to delete.</param>
    /// <param name="argOperationCallback">Callback to be invoked per image after operation is complete.</param>
    /// <param name="argSilentModeOptions">Options used when in silent mode.</param>
    /// <param name="argChangeSelection">If set to <c>true</c> [arg change selection].</param>
    void DeleteImages(
      IBriviVelDocument argDocument,
      IEnumerable<IImage> argImage,
      PostImageOperationCallback argOperationCallback,
      SilentModeOptions argSilentModeOptions,
      bool argChangeSelection);

    /// <summary>
    /// Moves given images.
    /// </summary>
    /// <param name="argDocument">Document.</param>
    /// <param name="argImages">Images to move.</param>
    /// <param name="argSilentModeOptions">Options used when in silent mode.</param>
    /// <param name="postImageOperationCallback">The post image operation callback.</param>
    /// <param name="destinationDirectoryAbsolutePath">Target directory path.</param>
    /// <param name="argLabelAsTrashing">Flag indicating whenever the operation is labeled as moving to trash (prefix the path with trash prefix).</param>
    /// <param name="argChangeSelection">If set to <c>true</c> [arg change selection].</param>
    /// <param name="argOnMoveCompleted">Called when move is completed with a list of unsupported file names and losless operation's results.</param>
    void MoveImages(
        IBriviVelDocument argDocument,
        IEnumerable<IImage> argImages,
        SilentModeOptions argSilentModeOptions,
        PostImageOperationCallback postImageOperationCallback,
        string destinationDirectoryAbsolutePath,
        bool argLabelAsTrashing,
        bool argChangeSelection,
        System.Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnMoveCompleted = null);
  }
}
