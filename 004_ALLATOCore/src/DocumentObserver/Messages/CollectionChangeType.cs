/*
 * Kinds of collection change that document observer messages report.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum CollectionChangeType
{
    Name,
    SmartCriteria
}
