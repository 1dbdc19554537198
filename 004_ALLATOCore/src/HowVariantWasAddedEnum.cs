/*
 * Records which of three routes brought a variant into existence or into a collection.
 */
namespace ALLATO.Core;

public enum HowVariantWasAddedEnum
{
    LoadedFromPersistence = 0,
    CreatedOrCloned = 1,
    AddedExistingIntoCollection = 2,
}
