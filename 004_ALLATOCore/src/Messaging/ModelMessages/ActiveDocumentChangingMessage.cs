using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    /// <summary>
    /// Message providing info when active document is changed
    /// </summary>
    public sealed class ActiveDocumentChangingMessage
    {
        /// <summary>
        /// The constructor takes the new document first and the old one second, the reverse of the
        /// property order.
        /// </summary>
        public ActiveDocumentChangingMessage(IBriviVelDocument argNewDocument, IBriviVelDocument argOldDocument)
        {
            NewDocument = argNewDocument;
            OldDocument = argOldDocument;
        }

        /// <summary>
        /// This is the document that was active before the switch.
        /// </summary>
        public IBriviVelDocument OldDocument { get; }

        /// <summary>
        /// Active document that is being changed to
        /// </summary>
        public IBriviVelDocument NewDocument { get; }
    }
}
