using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    /// <summary>
    /// Message providing info when document is being added
    /// </summary>
    public sealed class DocumentAddingMessage
    {
        /// <summary>
        /// The new document comes first and the old one second, opposite to the property order.
        /// </summary>
        public DocumentAddingMessage(IBriviVelDocument argNewDocument, IBriviVelDocument argOldDocument)
        {
            NewDocument = argNewDocument;
            OldDocument = argOldDocument;
        }

        public IBriviVelDocument OldDocument { get; }

        /// <summary>
        /// Document being added
        /// </summary>
        public IBriviVelDocument NewDocument { get; }
    }
}
