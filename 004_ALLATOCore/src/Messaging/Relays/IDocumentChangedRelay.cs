/*
 * Declares a disposable relay that exposes a document and its active collection, with events
 * raised when either of them changes.
 */
using System;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.Relays
{
	public interface IDocumentChangedRelay : IDisposable
	{
		IBriviVelDocument Document { get; }

		ICollection ActiveCollection { get; }

		event EventHandler<PrimaryCollectionChangedEventArgs> ActiveCollectionChanged;

		event EventHandler<DocumentChangedEventArgs> DocumentChanged;
	}
}
