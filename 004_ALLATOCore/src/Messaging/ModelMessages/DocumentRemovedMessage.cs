/*
 * Immutable message carrying a document that was removed, fixed at construction.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class DocumentRemovedMessage
    {
        public DocumentRemovedMessage(IBriviVelDocument argDocument)
        {
            Document = argDocument;
        }

        public IBriviVelDocument Document { get; }
    }
}
