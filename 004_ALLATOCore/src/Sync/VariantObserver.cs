/*
 * Forwards sync-relevant variant edits to the native sync core. It subscribes itself on
 * construction and unsubscribes on Dispose. Handle drops changes made while a sync change is being
 * applied, variants without a cloud collection and properties outside
 * Variant.PropertiesAffectingSync. It then reports a collection UUID and the variant UUID through
 * SyncCoreVariantChangeHandler.
 */
using System;
using System.Linq;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Sync
{
	public class VariantObserver : IHandleMessage<VariantPropertyChangedMessage>, IIdentifiable, IDisposable
	{
		private readonly IntPtr m_syncCoreHandle;
		private readonly IMessageSubscribeService m_messageBus;
		public Guid Id { get; } = Guid.NewGuid();

		public VariantObserver(IntPtr argSyncCoreHandle, IMessageSubscribeService argMessageBus)
		{
			m_syncCoreHandle = argSyncCoreHandle;
			m_messageBus     = argMessageBus;

			m_messageBus.SubscribeAll(this);
		}

		public void Dispose()
		{
			m_messageBus.UnsubscribeAll(this);
		}

		public void Handle(VariantPropertyChangedMessage argMessage)
		{
			if (argMessage.IsApplyingSyncChange)
				return;

			if (!argMessage.HasCloudCollection)
				return;

			if (!Variant.PropertiesAffectingSync.Contains(argMessage.PropertyName))
				return;

			// Only the first associated cloud collection is reported. If there is none,
			// FirstOrDefault gives null and nothing is sent.
			var mcCollectionUUID = argMessage.Variant.AssociatedCloudCollections.FirstOrDefault();

			if (mcCollectionUUID == null)
				return;

			var mcVariantUUID = ((ICoreVariant) argMessage.Variant).UUID.ToString();

			SyncCore.SyncCoreVariantChangeHandler(m_syncCoreHandle, mcCollectionUUID, mcVariantUUID);
		}
	}
}
