/*
 * Memberless record signalling by its type alone; instances compare equal.
 */
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public record SyncCoreDocumentManagerCreatedMessage;
}
