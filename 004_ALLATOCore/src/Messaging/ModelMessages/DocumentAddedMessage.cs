/*
 * Immutable message carrying a document that was added, fixed at construction.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class DocumentAddedMessage
    {
        public DocumentAddedMessage(IBriviVelDocument argDocument)
        {
            Document = argDocument;
        }

        public IBriviVelDocument Document { get; }
    }
}
