using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent after a document is added.
  /// </summary>
  public sealed class DocumentAddedMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argDocument"></param>
    public DocumentAddedMessage([CanBeNull] IBriviVelDocument argDocument)
    {
      // Null is accepted and passed on to subscribers as is.
      Document = argDocument;
    }

    /// <summary>
    ///   The document that was added.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument Document { get; }
  }
}
