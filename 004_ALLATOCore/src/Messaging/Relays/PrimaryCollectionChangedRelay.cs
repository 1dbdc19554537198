/*
 * Bridges a document's message bus to a plain .NET event: on construction it subscribes for
 * primary-selected-collection changes, and each message handled is re-raised as
 * PrimaryCollectionChanged with the old and new primary plus the owning document. Dispose
 * unsubscribes and clears every handler. With a null document nothing is subscribed, so the event
 * never fires from the bus.
 */
using System;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging.Relays
{
    public class PrimaryCollectionChangedRelay : IHandleMessage<PrimarySelectedCollectionChangedMessage>, IIdentifiable, IDisposable
    {
        public event EventHandler<PrimaryCollectionChangedEventArgs> PrimaryCollectionChanged;

        public IBriviVelDocument Document { get; }
        protected readonly ILog m_log;
        /// <summary>
        /// Guards against subscribing twice to the same bus.
        /// </summary>
        protected bool m_isSubscribedToDocumentBus = false;

        public Guid Id { get; } = Guid.NewGuid();

        public PrimaryCollectionChangedRelay(IBriviVelDocument argDocument, ILog argLog = null)
        {
            Document = argDocument;
            m_log = argLog;

            SubscribeToDocumentBus();
        }

        private void UnsubscribeFromDocumentBus()
        {
            if (Document != null)
            {
                Document.MessageBus.Unsubscribe<PrimarySelectedCollectionChangedMessage>(this);
                m_isSubscribedToDocumentBus = false;
            }
        }

        private void SubscribeToDocumentBus()
        {
            if (m_isSubscribedToDocumentBus || Document == null)
                return;

            Document.MessageBus.Subscribe<PrimarySelectedCollectionChangedMessage>(this);
            m_isSubscribedToDocumentBus = true;
        }

        public void Handle(PrimarySelectedCollectionChangedMessage argMessage)
        {
            // Null-conditional: with no handlers the message is dropped.
            PrimaryCollectionChanged?.Invoke(this, new PrimaryCollectionChangedEventArgs(argMessage.OldPrimary, argMessage.NewPrimary, Document));
        }

        public void Dispose()
        {
            UnsubscribeFromDocumentBus();
            // Drops handler references so subscribers are not kept reachable through this relay.
            PrimaryCollectionChanged = null;
        }
    }
}
