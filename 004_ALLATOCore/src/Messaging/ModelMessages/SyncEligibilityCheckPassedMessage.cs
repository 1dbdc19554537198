/*
 * Sealed memberless record whose type alone carries the signal to subscribers.
 */
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed record SyncEligibilityCheckPassedMessage;
}
