/*
 * Record struct, compared by value, that holds a UUID and a variant UUID, an image UUID that may
 * be null, and a change type.
 */
using System;

namespace ALLATO.Core.DocumentObserver.Messages
{
    public record struct VariantInCollectionChangedMessage(
        Guid argUUID,
        Guid argVariantUUID,
        Guid? argImageUUID,
        VariantInCollectionChangeType argChangeType);
}
