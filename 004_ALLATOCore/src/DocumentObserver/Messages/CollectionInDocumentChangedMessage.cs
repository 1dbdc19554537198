/*
 * Message reporting a collection added to or removed from the document.
 */
using System;

namespace ALLATO.Core.DocumentObserver.Messages
{
  public record struct CollectionInDocumentChangedMessage(Guid argCollectionUuid, CollectionInDocumentChangeType argChangeType);
}
