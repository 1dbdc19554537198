namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.UndoSupport;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// Defines object that provides methods to update progresses in the progress window.
  /// They are provided as an actions that are passed to core etc. when doing file system
  /// operations.
  /// </summary>
  public interface IProgressUpdate
  {
    /// <summary>
    /// Updates the moving images to trash progress.
    /// </summary>
    /// <param name="argArgs">Progress.</param>
    /// <param name="argRestoring">If was performing restore or move to trash.</param>
    void UpdateTrashImagesProgress([NotNull] IAsyncOperationProgressHandlerArgs argArgs, bool argRestoring);

    /// <summary>
    /// Updates the remove referenced images current progress.
    /// </summary>
    /// <param name="argProgress">The progress.</param>
    void UpdateRemoveReferencedImagesProgress([NotNull] IAsyncOperationProgressHandlerArgs argProgress);
  }
}
