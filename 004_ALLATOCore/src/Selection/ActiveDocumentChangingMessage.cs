using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent before the active document changes.
  /// </summary>
  public sealed class ActiveDocumentChangingMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argNewDocument">The new active document.</param>
    /// <param name="argOldDocument">The previous active document.</param>
    public ActiveDocumentChangingMessage([CanBeNull] IBriviVelDocument argNewDocument,
                                         [CanBeNull] IBriviVelDocument argOldDocument)
    {
      // Either side may be null, such as when there was no active document before or none follows.
      NewDocument = argNewDocument;
      OldDocument = argOldDocument;
    }

    /// <summary>
    ///   The previous active document. Note that this is a snapshot and does not track changes.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument OldDocument { get; }

    /// <summary>
    ///   The new active document.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument NewDocument { get; }
  }
}
