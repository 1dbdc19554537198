/*
 * Status of a duplicates check for an image, from unknown through identified either way.
 */
namespace ALLATO.Core;

public enum EDuplicatesCheckerImageStatus
{
    Unknown = 0,
    UnknownNotDisplayed = 1,
    IdentifiedAsNotDuplicate = 2,
    IdentifiedAsDuplicate = 3,
}
