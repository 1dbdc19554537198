/*
 * Message with a collection's UUID and which of its properties changed.
 */
using System;

namespace ALLATO.Core.DocumentObserver.Messages
{
  public record struct CollectionChangedMessage(Guid argUuid, CollectionChangeType argChangeType);
}
