/*
 * Immutable message carrying the active document, set once by the constructor and read-only
 * afterwards.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class ActiveDocumentChangedMessage
    {
        public ActiveDocumentChangedMessage(IBriviVelDocument argActiveDocument)
        {
           ActiveDocument = argActiveDocument;
        }

        public IBriviVelDocument ActiveDocument { get; }
    }
}
