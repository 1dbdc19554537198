/*
 * Whether a variant was added to or removed from a collection.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum VariantInCollectionChangeType
{
    Added,
    Removed
}
