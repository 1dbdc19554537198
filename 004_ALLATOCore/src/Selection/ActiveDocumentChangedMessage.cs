using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{
  /// <summary>
  ///   Message that is sent after the active document changed.
  /// </summary>
  public sealed class ActiveDocumentChangedMessage
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="argActiveDocument">The new active document.</param>
    public ActiveDocumentChangedMessage([CanBeNull] IBriviVelDocument argActiveDocument)
    {
      // Null means no document is active after the change.
      ActiveDocument = argActiveDocument;
    }

    /// <summary>
    ///   The new active document.
    /// </summary>
    [CanBeNull]
    public IBriviVelDocument ActiveDocument { get; }
  }
}
