/*
 * Whether a collection was added to or removed from a document.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum CollectionInDocumentChangeType
{
    Added,
    Removed
}
