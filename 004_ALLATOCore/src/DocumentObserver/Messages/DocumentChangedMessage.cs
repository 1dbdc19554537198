/*
 * Message reporting which document-level property changed, with no identifier.
 */
namespace ALLATO.Core.DocumentObserver.Messages
{
  public record struct DocumentChangedMessage(DocumentChangeType argChangeType);
}
