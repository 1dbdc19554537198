/*
 * Relays collection changes from the message bus to the native sync core. It subscribes itself on
 * construction and unsubscribes on Dispose. Handle ignores changes made while a sync change is
 * being applied and collections that are not ICloudCollection. For every other change it passes
 * the collection UUID string to SyncCoreCollectionDidChange.
 */
using System;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Sync
{
	public class CollectionObserver : IHandleMessage<VariantsCollectionChangedMessage>, IIdentifiable, IDisposable
	{
		private readonly IntPtr m_syncCoreHandle;
		private readonly IMessageSubscribeService m_messageBus;
		public Guid Id { get; } = Guid.NewGuid();

		public CollectionObserver(IntPtr argSyncCoreHandle, IMessageSubscribeService argMessageBus)
		{
			m_syncCoreHandle = argSyncCoreHandle;
			m_messageBus     = argMessageBus;
			
			argMessageBus.SubscribeAll(this);
		}

		public void Dispose()
		{
			m_messageBus.UnsubscribeAll(this);
		}

		public void Handle(VariantsCollectionChangedMessage argMessage)
		{
			if (argMessage.IsApplyingSyncChange)
				return;

			if (!(argMessage.Collection is ICloudCollection cloudCollection))
				return;

			SyncCore.SyncCoreCollectionDidChange(m_syncCoreHandle, argMessage.Collection.UUID.ToString());
		}
	}
}
