/*
 * Record struct, compared by value, that pairs a UUID and collection UUID with an image change
 * type.
 */
using System;

namespace ALLATO.Core.DocumentObserver.Messages
{
    public record struct ImageChangedMessage(
        Guid argUUID, 
        Guid argCollectionUUID, 
        ImageChangeType argChangeType);
}
