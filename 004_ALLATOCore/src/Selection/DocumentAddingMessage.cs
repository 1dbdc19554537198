using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent before a new document is set.
  /// </summary>
  public sealed class DocumentAddingMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argNewDocument">The new document.</param>
    /// <param name="argOldDocument">The previous document.</param>
    public DocumentAddingMessage([CanBeNull] IBriviVelDocument argNewDocument,
                                 [CanBeNull] IBriviVelDocument argOldDocument)
    {
      // Either document may be null, for example when there was no previous document.
      NewDocument = argNewDocument;
      OldDocument = argOldDocument;
    }

    /// <summary>
    ///   The previous document. Note that this is a snapshot and does not track changes.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument OldDocument { get; }

    /// <summary>
    ///   The new document.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument NewDocument { get; }
  }
}
