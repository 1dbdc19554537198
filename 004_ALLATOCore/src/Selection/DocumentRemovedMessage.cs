using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent after a document is removed.
  /// </summary>
  public sealed class DocumentRemovedMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argDocument"></param>
    public DocumentRemovedMessage([CanBeNull] IBriviVelDocument argDocument)
    {
      // Null is accepted and passed on to subscribers as is.
      Document = argDocument;
    }

    /// <summary>
    ///   The document that was removed.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument Document { get; }
  }
}
