/*
 * Immutable message carrying the document that is being removed, fixed at construction.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class DocumentRemovingMessage
    {
        public DocumentRemovingMessage(IBriviVelDocument argDocument)
        {
            Document = argDocument;
        }

        public IBriviVelDocument Document { get; }
    }
}
