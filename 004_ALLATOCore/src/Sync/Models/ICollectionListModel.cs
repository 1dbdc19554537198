/*
 * Contract for an observable list of collections: callers read State and ItemsCount, fetch entries
 * by index, request more with LoadMoreItems and react to CollectionListModelChanged.
 */
using System;

namespace ALLATO.Core.Sync.Models
{
    public interface ICollectionListModel
	{
		/// <summary>
		/// Occurs when list changed.
		/// </summary>
		event EventHandler<CollectionListModelEventArgs>? CollectionListModelChanged;

		void LoadMoreItems();

		CollectionListModelState State { get; }
		ulong ItemsCount { get; }

		string ItemAtIndex(long argIndex);
		string UuidAtIndex(long argIndex);

		void CreateCollection(string argName);
	}
}
