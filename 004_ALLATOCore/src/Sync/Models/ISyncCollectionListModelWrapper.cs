using System;

namespace ALLATO.Core.Sync.Models
{
	/// <summary>
	/// A collection list model can create and remove collections. It will also generate
	/// notifications when a collection has been created (and downloaded from the cloud) and when 
	/// a collection has been fully removed (removed from the server and in the local database).
	/// </summary>
	public interface ISyncCollectionListModelWrapper
	{
		/// <summary>
		/// A raw native handle to the collection list model.
		/// </summary>
		IntPtr SyncCoreCollectionListModel { get; }

		event EventHandler<SyncCollectionList.EventArgs> SyncCollectionListEventStateDidChange;

		/// <summary>
		/// Kick of a collection creation process. Please listen on the <code>SyncCollectionListEventStateDidChange</code>, since this
		/// method will only start the process of synchronization information about a new collection with the
		/// Cloud service. 
		/// </summary>
		/// <param name="argName">The name will be presented to the user (will override the name set by CreateMetadataCollection in this object), but not saved</param>
		void CreateCollection(string argName);

		/// <summary>
		/// Kick of a collection removal process. Please listen on the <code>SyncCollectionListEventStateDidChange</code>, since this
		/// method will only start remove a given collection async in the Cloud server. Then Core CloudSync models
		/// will remove all the data in the local database. This does not request any confirmation from the user.
		/// </summary>
		/// <param name="argUUID">A UUID to a collection that has been synced with the Cloud service</param>
		void RemoveCollection(string argUUID);

		/// <summary>
		/// GetState returns the collection list state.
		/// </summary>
		SyncCollectionList.State GetState();
	}
}
