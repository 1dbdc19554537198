/*
 * Image change kinds for observer messages: a rename, or anything else.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum ImageChangeType
{
    Name,
    Other
}
