/*
 * Bundles a document's sync parts: the collection list, state and app state wrappers, a collection
 * converter and the core instance, plus actions that remove raws from the cloud and show the event
 * log.
 */
using System;
using ALLATO.Core.Sync.Models;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncCoreDocumentManager
	{
		ISyncCollectionListModelWrapper CollectionListModelWrapper { get; }

		ISyncStateModelWrapper StateModelWrapper { get; }

		ISyncAppStateWrapper AppStateWrapper { get; }

		ISyncCollectionConverter SyncCollectionConverter { get; }

		ISyncCoreDocumentInstance SyncCoreDocumentInstance { get; }

		Action RemoveRawsFromCloud { get; }

		Action ShowEventLog { get; }
	}
}
