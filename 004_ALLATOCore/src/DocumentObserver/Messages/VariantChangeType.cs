/*
 * Variant change kinds, with metadata changes split into rating, color tag and other.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum VariantChangeType
{
    UIProperty,
    MetadataRating,
    MetadataColorTag,
    MetadataOther,
    ImageProperties
}
