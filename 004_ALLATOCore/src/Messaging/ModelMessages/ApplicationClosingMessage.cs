/*
 * Empty marker message; its type alone is the signal to subscribers.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public class ApplicationClosingMessage
    {
    }
}
