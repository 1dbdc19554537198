/*
 * Builds the group and album collections for a session import lazily and under a lock, creating
 * each one at most once. A root tree owns the group: GroupName sets its name, and CreateGroup
 * inserts one virtual-folder collection under the root. NewAlbumInstance makes child trees that
 * share the root, the group and the lock. Each child creates one album in that group, using the
 * search, filter and sort data from AlbumCollectionData. Every created collection has its
 * ancestors expanded.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Utilities;
using ALLATO.Core.ModelEntities.Internals.Document.ImportExport;
using System;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	internal class SessionImportCollectionTree
	{
		private readonly ICollectionsCollection m_root;

		private readonly SessionImportCollectionTree m_parent;

		private string m_groupName;

		private string m_albumName;

		private SessionImportContents.Collection m_albumCollectionData;

		private IVirtualFolderCollection m_group;

		private IAlbumCollection m_album;

		/// <summary>
		/// Child trees overwrite this with the parent's lock, so a whole tree uses one lock.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// On a child this reads and writes the parent's field, so all albums share one group name.
		/// </summary>
		public string GroupName
		{
			get
			{
				lock (m_lock)
				{
					if (m_parent != null)
					{
						return m_parent.m_groupName;
					}
					return m_groupName;
				}
			}
			set
			{
				lock (m_lock)
				{
					if (m_parent != null)
					{
						m_parent.m_groupName = value;
					}
					else
					{
						m_groupName = value;
					}
				}
			}
		}

		public string AlbumName
		{
			get
			{
				lock (m_lock)
				{
					return m_albumName;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_albumName = value;
				}
			}
		}

		public SessionImportContents.Collection AlbumCollectionData
		{
			get
			{
				lock (m_lock)
				{
					return m_albumCollectionData;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_albumCollectionData = value;
				}
			}
		}

		public SessionImportCollectionTree(ICollectionsCollection argRoot, IVirtualFolderCollection argGroup)
		{
			m_root = argRoot;
		}

		/// <summary>
		/// Sharing the parent's lock lets the child touch the parent's fields safely while holding
		/// only its own lock.
		/// </summary>
		private SessionImportCollectionTree(SessionImportCollectionTree argParent)
		{
			m_parent = argParent;
			m_root = m_parent.m_root;
			m_lock = m_parent.m_lock;
		}

		/// <summary>
		/// On a child this forwards to the parent, so at most one group exists per tree. The group
		/// name must be set before the first call.
		/// </summary>
		public IVirtualFolderCollection CreateGroup()
		{
			lock (m_lock)
			{
				if (m_parent != null)
				{
					return m_parent.CreateGroup();
				}
				if (m_group != null)
				{
					return m_group;
				}
				if (m_groupName == null)
				{
					throw new InvalidOperationException("Group name must be specified first");
				}
				ICollectionCreationParameters iparams = CollectionCreationArgumentsFactory.GetParamsForIVirtualFolderCollection(m_groupName);
				m_group = m_root.InsertNewCollection<IVirtualFolderCollection>(iparams, null);
				ExpandCollectionTree(m_group);
				return m_group;
			}
		}

		/// <summary>
		/// Returns the existing album if one was created. Otherwise AlbumName must be set, and the
		/// album is inserted into the group, which is created if needed. Criteria are deserialized
		/// when present, and the sort order is applied afterwards.
		/// </summary>
		public IAlbumCollection CreateAlbum()
		{
			lock (m_lock)
			{
				if (m_album != null)
				{
					return m_album;
				}
				if (m_albumName == null)
				{
					throw new InvalidOperationException("Album name must be specified first.");
				}
				IVirtualFolderCollection argParent = ((m_parent != null) ? m_parent.CreateGroup() : CreateGroup());
				SearchCriteria argSearchCriteria = null;
				SearchCriteria argStrongFilterCriteria = null;
				if (m_albumCollectionData != null)
				{
					if (m_albumCollectionData.SearchCriteria != null)
					{
						argSearchCriteria = SearchManager.Deserialize(m_albumCollectionData.SearchCriteria, false);
					}
					if (m_albumCollectionData.FilterCriteria != null)
					{
						// The filter criteria are deserialized with true and passed as the strong
						// filter.
						argStrongFilterCriteria = SearchManager.Deserialize(m_albumCollectionData.FilterCriteria, true);
					}
				}
				ICollectionCreationParameters iparams = CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(m_albumName, argSearchCriteria, argStrongFilterCriteria);
				m_album = argParent.InsertNewCollection<IAlbumCollection>(iparams, null);
				ExpandCollectionTree(m_album);
				if (m_albumCollectionData == null)
				{
					return m_album;
				}
				SetCollectionData(m_albumCollectionData, m_album);
				return m_album;
			}
		}

		/// <summary>
		/// Only the sort order is copied. A null SortOrder leaves the collection's sorting
		/// unchanged.
		/// </summary>
		public static void SetCollectionData(SessionImportContents.Collection argData, ICollection argCollection)
		{
			if (argData.SortOrder != null)
			{
				SortOrderParser.SortStringToCollectionValue(argData.SortOrder, out var sortOrder, out var sortAscending);
				argCollection.Sort(sortOrder);
				argCollection.SortAscending = sortAscending;
			}
		}

		public SessionImportCollectionTree NewAlbumInstance()
		{
			return new SessionImportCollectionTree(this);
		}

		/// <summary>
		/// Un-collapses every ancestor up to the top; the collection itself is left as it is.
		/// </summary>
		public static void ExpandCollectionTree(ICollection argCollection)
		{
			if (argCollection == null)
			{
				return;
			}
			ICollection collection = argCollection.ParentCollection;
			while (collection != null)
			{
				collection.Collapsed = false;
				collection = collection.ParentCollection;
			}
		}
	}
}
