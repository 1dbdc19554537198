/*
 * Forwards property changes of each open document's primary variant onto that document's message
 * bus. The global bus reports documents being added and removed. For each added document, the
 * relay subscribes to that document's bus for primary-variant changes and keeps a handler bound to
 * that bus. As the primary changes, the relay moves the PropertyChanged subscription from the old
 * variant to the new one. The bound handler then posts each change to the main thread as a keyed
 * message.
 */
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALLATO.Core.Messaging
{
    using Variant = ALLATO.Core.IVariant;

    public sealed class PrimaryVariantRelay :
		IHandleMessage<DocumentAddedMessage>, IIdentifiable,
		IHandleMessage<DocumentRemovedMessage>,
		IHandleMessage<PrimaryVariantChangedMessage>
    {
		private readonly IMessageBusProvider m_messageBusProvider;
		/// <summary>
		/// One handler per tracked document, each bound to that document's bus; lookups use the
		/// variant's Document as the key.
		/// </summary>
		private readonly Dictionary<IBriviVelDocument, BusBoundHandler> m_handlers;

		Guid IIdentifiable.Id { get; } = Guid.NewGuid();

		/// <summary>
		/// Follows the documents added to and removed from the provider's global bus.
		/// </summary>
		public PrimaryVariantRelay( IMessageBusProvider argMessageBusProvider )
		{
			m_messageBusProvider = argMessageBusProvider;
			m_handlers = new Dictionary<IBriviVelDocument, BusBoundHandler>();
			argMessageBusProvider.GlobalBus.Subscribe<DocumentAddedMessage>( this );
			argMessageBusProvider.GlobalBus.Subscribe<DocumentRemovedMessage>( this );
		}

		void IHandleMessage<DocumentAddedMessage>.Handle( DocumentAddedMessage argMessage )
		{
			IMessageBus? documentBus = m_messageBusProvider.GetForDocument( argMessage.Document );
			
			// A document without a bus is logged and left untracked, so its primary variant's
			// changes are never relayed.
			if (documentBus == null)
			{
				Log.LogLineApplication( $"Could not subscribe {nameof( PrimaryVariantRelay )} with recently added document '{argMessage.Document.Name}' due to document bus was missing." );
				return;
			}

			
			documentBus.Subscribe<PrimaryVariantChangedMessage>( this ); 
			// Dictionary.Add throws if the same document is added again while it is still tracked.
			m_handlers.Add( argMessage.Document, new BusBoundHandler( documentBus ) );

			// The document's current primary never arrives as a change message, so it is hooked
			// here with no old variant to detach.
			UpdateEventHandlers(null, argMessage.Document.PrimaryVariantOrNull());
        }

		void IHandleMessage<DocumentRemovedMessage>.Handle( DocumentRemovedMessage argMessage )
		{
			// Only drops the bound handler; later lookups for this document find nothing, so its
			// variants are neither hooked nor unhooked.
			m_handlers.Remove( argMessage.Document );
		}

		void IHandleMessage<PrimaryVariantChangedMessage>.Handle( PrimaryVariantChangedMessage argMessage )
		{
			UpdateEventHandlers( argMessage.OldPrimary, argMessage.NewPrimary );
		}

		private void UpdateEventHandlers( Variant? argOldPrimary, Variant? argNewPrimary )
		{
			BusBoundHandler? oldPrimaryBusHandler = null;
			// The old primary is detached only when its document is still tracked; the handler
			// found here is kept for the new primary below.
			if(
				( argOldPrimary?.Document is not null ) &&
				m_handlers.TryGetValue( argOldPrimary.Document, out oldPrimaryBusHandler )
			)
			{
				argOldPrimary.PropertyChanged -= oldPrimaryBusHandler.PrimaryVariantPropertyChanged;
			}

			if ( argNewPrimary?.Document is not null )
			{
				// The handler found for the old primary's document is reused; the new primary's
				// document is looked up only when no such handler exists.
				if (oldPrimaryBusHandler is not null || m_handlers.TryGetValue( argNewPrimary.Document, out oldPrimaryBusHandler ))
				{
					argNewPrimary.PropertyChanged += oldPrimaryBusHandler.PrimaryVariantPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Holds one document bus so that a plain PropertyChanged delegate can post to it.
		/// </summary>
		private class BusBoundHandler
        {
			private readonly IMessageBus m_primaryBus;

			public BusBoundHandler( IMessageBus argBus ) => m_primaryBus = argBus;

			public void PrimaryVariantPropertyChanged( object? argSender, PropertyChangedEventArgs argE )
			{
				// Null senders and null property names are dropped, so notices of the form "all
				// properties changed" with a null name are not relayed.
				if (argSender is null || argE.PropertyName is null)
					return;

				// The sender is cast to a variant, which assumes only variants raise this event on
				// this handler.
				MainThreadMessageDispatcher.PostOnMainThread( m_primaryBus, new PrimaryVariantPropertyChangedMessage((Variant)argSender, argE.PropertyName));
			}
		}
	}
}
