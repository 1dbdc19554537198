/*
 * Record struct, compared by value, that holds a UUID, a collection UUID and an image UUID with a
 * variant change type.
 */
using System;

namespace ALLATO.Core.DocumentObserver.Messages
{
    public record struct VariantChangedMessage(
        Guid argUUID,
        Guid argCollectionUUID,
        Guid argImageUUID,
        VariantChangeType argChangeType);
}
