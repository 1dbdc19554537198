/*
 * Delegate type for handlers that are called with a Command.
 */
namespace ALLATO.Common
{
    public delegate void CommandEventHandler(Command argCommand);
}
