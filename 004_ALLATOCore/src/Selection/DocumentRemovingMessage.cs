using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent before a document is removed.
  /// </summary>
  public sealed class DocumentRemovingMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argDocument"></param>
    public DocumentRemovingMessage([CanBeNull] IBriviVelDocument argDocument)
    {
      // Sent before removal, so the document can still be inspected by handlers.
      Document = argDocument;
    }

    /// <summary>
    ///   The document that is being removed.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument Document { get; }
  }
}
