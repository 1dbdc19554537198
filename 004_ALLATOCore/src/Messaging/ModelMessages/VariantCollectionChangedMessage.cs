/*
 * Immutable message carrying only the kind of collection change (Add, Remove, Replace, Move or
 * Reset), not the affected items.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class VariantCollectionChangedMessage
    {
        public VariantCollectionChangedMessage(System.Collections.Specialized.NotifyCollectionChangedAction argChangeAction)
        {
            ChangeAction = argChangeAction;
        }

        public System.Collections.Specialized.NotifyCollectionChangedAction ChangeAction { get; }
    }
}
