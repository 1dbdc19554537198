using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// Puts the collections read from the document's database into the document: the root project
	/// takes its own row, the standard collections and the others are made by the document by their
	/// entity, children after their parents, and each loaded collection is announced to the
	/// persistency (selection, variant ids, statistics). The rows are gathered as they are read; when
	/// the reading is complete they are put in on this class's own thread, so the document's load
	/// (which holds the database lock) is not waiting on the queries that the new collections queue.
	/// </summary>
	internal sealed class PersistencyLayerCollectionsAddingThread : ICollectionsAdding
	{
		private readonly CancellationToken m_cancellationToken;
		private readonly List<DatabaseCollectionData> m_pending = new List<DatabaseCollectionData>();
		private IDocumentPersistencyCollectionLoadingInternalSink m_sink;
		private IPersistencyDocumentData m_documentData;
		private Thread m_thread;

		public PersistencyLayerCollectionsAddingThread(CancellationToken argCancellationToken)
		{
			m_cancellationToken = argCancellationToken;
		}

		public void Setup(IDocumentPersistencyCollectionLoadingInternalSink sink, IPersistencyDocumentData documentData)
		{
			m_sink = sink;
			m_documentData = documentData;
			m_pending.Clear();
		}

		public void AddCollectionToModel(DatabaseCollectionData collectionData)
		{
			m_pending.Add(collectionData);
		}

		public void CompleteAddingCollections()
		{
			if (m_sink == null)
			{
				return;
			}

			var pending = m_pending.ToList();
			m_pending.Clear();
			m_thread = new Thread(() => AddCollections(pending)) { IsBackground = true, Name = "[Adding collections to the document]" };
			m_thread.Start();
		}

		private void AddCollections(List<DatabaseCollectionData> argPending)
		{

			var document = m_sink.Document;
			var loaded = new Dictionary<long, ICollection>();

			// The root project is the document's own; its row carries the keys of the standard
			// collections.
			var rootData = argPending.FirstOrDefault(d => d.DatabaseID == m_documentData?.DocumentRootCollectionPK)
			               ?? argPending.FirstOrDefault(d => d.ParentCollectionPK == null && m_sink.GetEntityName(d.CollectionENT) == PersistencyLayerCommandsBase.ctProject);
			if (rootData != null && document.RootCollection is IPersistencyCollection root)
			{
				root.SetCollectionPersistencyData(rootData);
				root.DatabaseID = rootData.DatabaseID;
				loaded[rootData.DatabaseID] = document.RootCollection;
			}

			var remaining = argPending.Where(d => d != rootData).ToList();
			while (remaining.Count > 0 && !m_cancellationToken.IsCancellationRequested)
			{
				// Parents first: a row whose parent is not in yet waits for the next round.
				var ready = remaining.Where(d => d.ParentCollectionPK == null || loaded.ContainsKey(d.ParentCollectionPK.Value)
				                                 || remaining.All(r => r.DatabaseID != d.ParentCollectionPK.Value)).ToList();
				if (ready.Count == 0)
				{
					break;
				}

				foreach (var data in ready)
				{
					remaining.Remove(data);
					try
					{
						if (data.ParentCollectionPK.HasValue && loaded.TryGetValue(data.ParentCollectionPK.Value, out var parent) && parent != document.RootCollection)
						{
							data.ParentCollection = parent as IPersistencyCollection;
						}

						var collection = Insert(document, data, rootData, data.ParentCollectionPK.HasValue && loaded.TryGetValue(data.ParentCollectionPK.Value, out var p) ? p : null);
						if (collection == null)
						{
							continue;
						}

						// The row's key stays with the collection, which the loading and the
						// next save of it go by.
						if (collection is IPersistencyCollection persistencyCollection && persistencyCollection.DatabaseID <= 0)
						{
							persistencyCollection.DatabaseID = data.DatabaseID;
						}

						loaded[data.DatabaseID] = collection;
						var selected = m_documentData?.SelectedCollectionPK == data.DatabaseID;
						m_sink.NotifyCollectionLoadedFromDatabase(collection, selected, data.SelectionAttributes, m_cancellationToken);
					}
					catch (Exception ex)
					{
						m_sink.LogError("Collection " + data.CollectionName + " could not be loaded: " + ex.Message);
					}
				}
			}

			m_sink.CollectionsLoadedFromDatabase();
		}

		/// <summary>
		/// Makes the document's collection of the row's entity; imported and captured albums are the
		/// albums under the recent imports and captures, which are the virtual folders the root names.
		/// </summary>
		private ICollection Insert(IPersistentDocument argDocument, DatabaseCollectionData argData, DatabaseCollectionData argRootData, ICollection argParent)
		{
			switch (m_sink.GetEntityName(argData.CollectionENT))
			{
				case PersistencyLayerCommandsBase.ctCatalogAllImagesCollection:
					return argDocument.InsertLoadedCollection<ICatalogAllImagesCollection>(argData);
				case PersistencyLayerCommandsBase.ctTrash:
					return argDocument.InsertLoadedCollection<ITrashCollection>(argData);
				case PersistencyLayerCommandsBase.ctCatalogInternalImagesCollection:
					return argDocument.InsertLoadedCollection<ICatalogInternalsFolderCollection>(argData);
				case PersistencyLayerCommandsBase.ctCatalogFolderCollection:
					return argDocument.InsertLoadedCollection<ICatalogReferenceFolderCollection>(argData);
				case PersistencyLayerCommandsBase.ctVirtualFolder:
					if (argRootData != null && argRootData.RecentImportsCollectionPK == argData.DatabaseID)
					{
						return argDocument.InsertLoadedCollection<ICatalogRecentImportsCollection>(argData);
					}
					if (argRootData != null && argRootData.RecentCapturesCollectionPK == argData.DatabaseID)
					{
						return argDocument.InsertLoadedCollection<ICatalogRecentCapturesCollection>(argData);
					}
					return argDocument.InsertLoadedCollection<IVirtualFolderCollection>(argData);
				case PersistencyLayerCommandsBase.ctAlbum:
					if (argParent is ICatalogRecentImportsCollection)
					{
						return argDocument.InsertLoadedCollection<IImportedCollection>(argData);
					}
					if (argParent is ICatalogRecentCapturesCollection)
					{
						return argDocument.InsertLoadedCollection<ICapturedCollection>(argData);
					}
					return argDocument.InsertLoadedCollection<IAlbumCollection>(argData);
				case PersistencyLayerCommandsBase.ctSmart:
					return argDocument.InsertLoadedCollection<ISmartCollection>(argData);
				case PersistencyLayerCommandsBase.ctProject:
					return argDocument.InsertLoadedCollection<IProjectCollection>(argData);
				case PersistencyLayerCommandsBase.ctFolder:
					return argDocument.InsertLoadedCollection<IFolderCollection>(argData);
				case DatabaseEntities.Cloud:
					return argDocument.InsertLoadedCollection<ICloudCollection>(argData);
				case "SessionFolderCollection":
					return argDocument.InsertLoadedCollection<ISessionFolderCollection>(argData);
				default:
					return null;
			}
		}

		public void Dispose()
		{
			m_pending.Clear();
		}
	}
}
