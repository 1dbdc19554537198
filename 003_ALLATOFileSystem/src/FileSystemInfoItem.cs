/*
 * Wraps a core file system item in a public object whose core item can be swapped when the core
 * reports it was invalidated with a replacement, while callers keep the same wrapper. The core
 * item is read under a read-write lock, and a swap runs under a monitor on that same lock object:
 * usage registration and event forwarding move to the new item, and ItemChanged is raised only
 * after the monitor is released. The wrapper listens to the core item's ItemChanged only while it
 * has subscribers of its own. Lock state comes from the file system's lock manager and is cached,
 * and kept current through LocksChanged, only while LockStateChanged has listeners. Equality is by
 * file system, then by core item or path.
 */
using System;
using System.Drawing;
using ALLATO.Framework.Extensions;
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.Enums;
using System.Threading;
using System.Windows;
using ALLATO.Framework.Threading;


namespace ALLATO.FileSystem;

internal abstract class FileSystemInfoItem<T> : IFileSystemInfo, IWeakEventListener where T : class, ICoreFileSystemItem
{
	private T m_CoreItem = null;

	/// <summary>
	/// Guards m_CoreItem; the same object also serves as the monitor behind StateWriteLockOuter,
	/// which SetCoreItem and the invalidation path hold around the whole swap.
	/// </summary>
	private readonly IReadWriteLockable m_StateLock = LockFactory.DefaultInstance.CreateReadWriteLock();
	/// <summary>
	/// Can be used only after internal direct access of
	/// the protected member.
	/// </summary>
	protected IDisposable CreateDisposableStateReadLock()
	{
		return m_StateLock.LockDisposable(LockType.Read);
	}
	private IDisposable CreateDisposableStateWriteLock()
	{
		return m_StateLock.LockDisposable(LockType.Write);
	}

	/// <summary>
	/// Throws when no file system is given; a null core item is only logged and leaves the wrapper
	/// invalid. A non-null core item gets this wrapper registered as one of its users.
	/// </summary>
	protected FileSystemInfoItem(T coreItem, FileSystem fileSystem)
	{
		if (fileSystem == null)
		{
			throw new NullReferenceException();
		}
		if (coreItem == null)
		{
			FileSystemLog.LogLineAndDebugFail("WARNING: Invalid initialization of an item. (CI {0}, FS {1})", CoreItem == null, FileSystem == null);
		}

		m_fileSystem = fileSystem;
		m_CoreItem = coreItem;
		if (m_CoreItem != null)
		{
			m_CoreItem.RegisterItemUsage(this);
		}
	}

	internal T CoreItem
	{
		get
		{
			using (CreateDisposableStateReadLock())
			{
				return m_CoreItem;
			}
		}
	}

	/// <summary>
	/// Reads the field without the read lock, so callers must already hold a state lock, as Equals
	/// does.
	/// </summary>
	protected T CoreItemNoLock => m_CoreItem;

	protected object StateWriteLockOuter => m_StateLock;

	/// <summary>
	/// Returns at once when neither the item nor the ignorable-arguments list changed, and stores a
	/// changed list alone without raising any event. When the item changes, OnCoreItemChanging
	/// detaches from the old item, the field is written under the write lock, OnCoreItemChanged
	/// attaches to the new one, and the subclass builds comparison args that are raised after the
	/// monitor is released.
	/// </summary>
	private void SetCoreItem(T newValue, CoreFileSystemItemBase.ItemUsageItemInvalidatedEventArgs.IgnorableArgumentsList ignorableArgumentsList)
	{
		var itemValueChanged = false;
		IFileSystemInfoNotificationEventArgs comparisonEventArgs = null;
		IFileSystemInfoNotificationHandler del;

		lock (StateWriteLockOuter)
		{
			// A reference comparison, because T is only constrained to class, so a distinct but
			// equal object still counts as a change.
			itemValueChanged = newValue != m_CoreItem;
			var itemArgsChanged = ignorableArgumentsList != m_IgnorableArgumentsList;

			if (!itemValueChanged && !itemArgsChanged)
			{
				return;
			}

			var oldItem = m_CoreItem;

			if (itemValueChanged)
			{
				OnCoreItemChanging(m_CoreItem);
			}

			using (CreateDisposableStateWriteLock())
			{
				m_CoreItem = newValue;
				m_IgnorableArgumentsList = ignorableArgumentsList;
			}

			if (itemValueChanged)
			{
				OnCoreItemChanged(m_CoreItem);
				comparisonEventArgs = GetComparisonArgs(oldItem, m_CoreItem);
			}
		}

		// Copied to a local before the null check so an unsubscribe between check and call cannot
		// leave a null delegate; the handler runs outside the monitor.
		del = this.mItemChanged;
		if (comparisonEventArgs != null && del != null)
		{
			del(this, comparisonEventArgs);
		}
	}

	/// <summary>
	/// Subclasses build the notification sent to ItemChanged subscribers when the core item is
	/// replaced; returning null means no event is raised.
	/// </summary>
	protected abstract IFileSystemInfoNotificationEventArgs GetComparisonArgs(T oldItem, T newItem);

	private readonly object mEventLock = new object();
	/// <summary>
	/// True when no handler is attached; it decides whether the wrapper must be subscribed to the
	/// core item's own ItemChanged.
	/// </summary>
	private bool AreEventsDeRegistered => (mItemChanged == null) || (mItemChanged.GetInvocationList().Length == 0);

	private readonly object mLockManagementLock = new object();
	private ItemLockType mLockType = ItemLockType.None;
	// Used for determining whether we have an option to support event based
	// caching for the lock type
	private volatile bool mUseCachedLockTypeValue = false;

	private readonly FileSystem m_fileSystem;
	internal FileSystem FileSystem => m_fileSystem;
	private CoreFileSystemItemBase.ItemUsageItemInvalidatedEventArgs.IgnorableArgumentsList m_IgnorableArgumentsList;
	/// <summary>
	/// Only valid items that are real file system objects can be locked; all others report
	/// ItemLockType.None.
	/// </summary>
	private bool SupportsLocking => !IsInvalid && IsFileSystemItem;

	IFileSystem IFileSystemInfo.FileSystem => FileSystem;

	public abstract bool IsRoot { get; }

	/// <summary>
	/// The first subscriber makes the wrapper subscribe to the current core item and removing the
	/// last one unsubscribes it, with that core subscription done outside mEventLock. Null handlers
	/// are ignored on add, and CoreItem must be non-null when the subscription changes.
	/// </summary>
	public event IFileSystemInfoNotificationHandler ItemChanged
	{
		add
		{
			if (value == null)
			{
				return;
			}
			var reregister = false;
			lock (mEventLock)
			{
				if (AreEventsDeRegistered)
				{
					reregister = true;
				}
				mItemChanged += value;
			}
			if (reregister)
			{
				CoreItem.ItemChanged += OnCoreItemItemChanged;
			}
		}
		remove
		{
			var reregister = false;
			lock (mEventLock)
			{
				mItemChanged -= value;
				if (AreEventsDeRegistered)
				{
					reregister = true;
				}
			}
			if (reregister)
			{
				CoreItem.ItemChanged -= OnCoreItemItemChanged;
			}
		}
	}

	private event IFileSystemInfoNotificationHandler mItemChanged;

	/// <summary>
	/// Builds a new Directory wrapper on each call, casting the core parent to
	/// CoreFileSystemDirectory.
	/// </summary>
	public IDirectoryInfo Parent => (CoreItem?.Parent != null) ? new Directory((CoreFileSystemDirectory)CoreItem.Parent, FileSystem) : null;

	public string ImageIdentifier => (IsInvalid) ? null : CoreItem.ImageIdentifier;

	public Bitmap Image => (IsInvalid) ? null : CoreItem.Image;

	public bool IsOnline => (CoreItem != null) && CoreItem.IsOnline;

	public bool Exist
	{
		get
		{
			var coreItem = CoreItem;
			return (coreItem != null) && coreItem.Exists;
		}
	}

	public abstract bool Create();

	public bool IsInvalid => (CoreItem == null) || !CoreItem.IsValid;

	public void ValidateOfflineState(IntPtr window, CancellationToken token)
	{
		CoreItem?.ValidateOfflineState(window, token, DateTime.Now);
	}

	/// <summary>
	/// An offline item is revalidated first, and if that brings it online it is refreshed in the
	/// same call; CoreItem is read again for each check.
	/// </summary>
	public void Refresh(IntPtr argWindow, CancellationToken argCancellationToken)
	{
		if ((CoreItem != null) &&
			!CoreItem.IsOnline)
		{
			CoreItem.ValidateOfflineState(argWindow, argCancellationToken);
		}
		if ((CoreItem != null) &&
			   CoreItem.IsOnline)
		{
			CoreItem.FileSystem.RefreshItem(CoreItem, argCancellationToken);
		}
	}
	/// <summary>
	/// Reads CoreItem once so a concurrent swap cannot change which item is used. Returns null
	/// without a core item, otherwise starts an asynchronous refresh for an online item or an
	/// offline-state validation for an offline one.
	/// </summary>
	public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
	{
		var localCopy = CoreItem;
		if (localCopy == null)
		{
			return null;
		}
		else if (localCopy.IsOnline)
		{
			return localCopy.FileSystem.BeginRefreshItem(localCopy, cancellationToken, DateTime.Now);
		}
		else
		{
			return localCopy.FileSystem.BeginValidateItemOfflineState(localCopy, window, cancellationToken, DateTime.Now);
		}
	}
	/// <summary>
	/// A missing core item counts as read-only.
	/// </summary>
	public bool IsReadOnly => CoreItem == null || CoreItem.AttributeIsReadOnly;

	public bool IsFileSystemItem => CoreItem != null && CoreItem.AttributeIsFileSystemObject;

	public string FileSystemPath => (CoreItem == null) ? string.Empty : CoreItem.FileSystemPath;

	public string ParsingPath => (CoreItem == null) ? string.Empty : CoreItem.ParsingPath;

	public string DisplayPath => (CoreItem == null) ? string.Empty : CoreItem.DisplayPath;

	public string DisplayName => (CoreItem == null) ? string.Empty : CoreItem.DisplayName;

	public string ParsingName => (CoreItem == null) ? string.Empty : CoreItem.ParsingName;

	public string PathRoot
	{
		get
		{
			if (string.IsNullOrEmpty(FileSystemPath))
			{
				return string.Empty;
			}
			return System.IO.Path.GetPathRoot(FileSystemPath);
		}
	}
	public string RelativePath
	{
		get
		{
			// Returns string like "\Win7\Windows" for c:\win7\windows
			var root = PathRoot;
			if (string.IsNullOrEmpty(root))
			{
				return string.Empty;
			}
			// Removes as many leading characters as the root has, so a three-character root such
			// as C:\ removes the first three.
			return FileSystemPath.Remove(0, root.Length);
		}
	}

	/// <summary>
	/// The first subscriber hooks the lock manager's LocksChanged and fills the cached lock type,
	/// and only then turns caching on, so until both are done Locks asks the lock manager directly.
	/// Removing the last subscriber unhooks, resets the cache to None and turns caching off. Null
	/// handlers are ignored.
	/// </summary>
	public event IFileSystemInfoLockStateChangedHandler LockStateChanged
	{
		add
		{
			if (value != null)
			{
				lock (mLockManagementLock)
				{
					LockStateChangedInternal += value;
					if (((LockStateChangedInternal?.GetInvocationList().Length) ?? 0) == 1)
					{
						FileSystem.LockManager.LocksChanged += LockManager_LocksChanged;
						mLockType = FileSystem.LockManager.GetItemLockTypeForItem(FileSystemPath, ItemLockScope.Direct);
						// Activate now, after event initializations had finished.
						mUseCachedLockTypeValue = true;
					}
				}
			}
		}
		remove
		{
			if (value != null)
			{
				lock (mLockManagementLock)
				{
					LockStateChangedInternal -= value;
					if (((LockStateChangedInternal?.GetInvocationList().Length) ?? 0) == 0)
					{
						FileSystem.LockManager.LocksChanged -= LockManager_LocksChanged;
						mLockType = ItemLockType.None;
						mUseCachedLockTypeValue = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Compares with None through the lock manager's equivalence rule rather than plain equality.
	/// </summary>
	public bool IsLocked => !LockingManager.AreLockFlagsEquivalent(ItemLockType.None, Locks);

	/// <summary>
	/// Uses the cached value while anyone listens to LockStateChanged; otherwise it queries the
	/// lock manager for this path, outside mLockManagementLock.
	/// </summary>
	public ItemLockType Locks
	{
		get
		{
			if (!SupportsLocking)
			{
				return ItemLockType.None;
			}
			lock (mLockManagementLock)
			{
				if (mUseCachedLockTypeValue)
				{
					return mLockType;
				}
			}
			return FileSystem.LockManager.GetItemLockTypeForItem(FileSystemPath, ItemLockScope.Direct);
		}
	}

	/// <summary>
	/// Returns null for items that cannot be locked or when the requested type is equivalent to
	/// None; otherwise the User flag is always added to the request and the lock manager's handle
	/// is returned.
	/// </summary>
	public IDisposable Lock(ItemLockType type)
	{
		// If cannot be handled simply return null
		if (IsInvalid || !IsFileSystemItem)
		{
			return null;
		}
		if (LockingManager.AreLockFlagsEquivalent(type, ItemLockType.None))
		{
			return null;
		}
		return FileSystem.LockManager.LockItems(type | ItemLockType.User, FileSystemPath);
	}

	/// <summary>
	/// Usage is registered on any non-null new item, but its ItemChanged is subscribed only when
	/// this wrapper has subscribers, matching the lazy forwarding in the ItemChanged accessors.
	/// </summary>
	protected virtual void OnCoreItemChanged(T newItem)
	{
		if (newItem != null)
		{
			newItem.RegisterItemUsage(this);
			if (AreEventsDeRegistered)
			{
				return;
			}
			newItem.ItemChanged += OnCoreItemItemChanged;
		}
	}
	/// <summary>
	/// Counterpart of OnCoreItemChanged for the outgoing item; it runs before the field is
	/// replaced, so the item detached is still the current one.
	/// </summary>
	protected virtual void OnCoreItemChanging(T oldItem)
	{
		if (oldItem != null)
		{
			oldItem.UnregisterItemUsage(this);
			if (AreEventsDeRegistered)
			{
				return;
			}
			oldItem.ItemChanged -= OnCoreItemItemChanged;
		}
	}

	/// <summary>
	/// Drops notifications whose sender is not the current core item. After forwarding, and while
	/// lock caching is on, the cached lock type is refreshed as if the lock manager had reported a
	/// change.
	/// </summary>
	private void OnCoreItemItemChanged(CoreFileSystemItemBase sender, IFileSystemInfoNotificationEventArgs args)
	{
		if (!CoreItem.Equals(sender))
		{
			FileSystemLog.LogLineAndDebugFail("WARNING: Notification sender unknown");
			return;
		}

		var del = mItemChanged;
		if (del != null)
		{
			del(this, args);
		}
		if (SupportsLocking && mUseCachedLockTypeValue)
		{
			LockManager_LocksChanged(FileSystem.LockManager, EventArgs.Empty);
		}
	}

	private event IFileSystemInfoLockStateChangedHandler LockStateChangedInternal;
	private class LockStateChangedArgs : IFileSystemInfoLockStateChangedArgs
	{
		public LockStateChangedArgs(ItemLockType newLock, ItemLockType oldLock)
		{
			OldLock = oldLock;
			CurrentLock = newLock;
		}
		public ItemLockType OldLock { get; }
		public ItemLockType CurrentLock { get; }
	}

	/// <summary>
	/// Queries the manager outside the lock and swaps the cached value under it; LockStateChanged
	/// is raised outside the lock, and only when the values are not equivalent.
	/// </summary>
	private void LockManager_LocksChanged(object sender, EventArgs args)
	{
		ItemLockType newLock = FileSystem.LockManager.GetItemLockTypeForItem(FileSystemPath, ItemLockScope.Direct);
		ItemLockType oldLock;

		lock (mLockManagementLock)
		{
			oldLock = mLockType;
			mLockType = newLock;
		}
		if (!LockingManager.AreLockFlagsEquivalent(oldLock, mLockType))
		{
			NotifyLockStateChanged(oldLock, newLock);
		}
	}
	private void NotifyLockStateChanged(ItemLockType oldLock, ItemLockType newLock)
	{
		var del = LockStateChangedInternal;
		if (del != null)
		{
			var args = new LockStateChangedArgs(newLock, oldLock);
			del(this, args);
		}
	}

	#region System.Object implementations
	/// <summary>
	/// Wrappers are equal when they share a FileSystem and either share the core item or have
	/// non-empty paths that ArePathsEqual matches; one without a core item equals only itself. The
	/// other item's core item is read before this item's read lock is taken, so the two locks are
	/// never held at once.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == this)
		{
			return true;
		}
		var otherItem = obj as FileSystemInfoItem<T>;
		if (otherItem == null)
		{
			return false;
		}
		// Same file system object is needed otherwise object could
		// point to the same file in a totally different file system
		// which would breach equality (same object but in totally different
		// virtual environment)
		if (FileSystem != otherItem.FileSystem)
		{
			return false;
		}
		var otherCoreItem = otherItem.CoreItem;
		using (CreateDisposableStateReadLock())
		{
			if (CoreItemNoLock == null)
			{
				return false;
			}
			// same internal object
			if (CoreItemNoLock == otherCoreItem)
			{
				return true;
			}
			var path1 = CoreItemNoLock.FileSystemPath;
			var path2 = otherCoreItem?.FileSystemPath;
			// Semi-comparison by path equality
			return (!string.IsNullOrEmpty(path1))
				&& (!string.IsNullOrEmpty(path2))
				&& FileSystemUtilities.ArePathsEqual(path1, path2);
		}
	}

	/// <summary>
	/// Built from the file system only, not the path, so the hash stays the same
	/// when the core item is swapped.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			var hashCode = (FileSystem != null ? FileSystem.GetHashCode() : 0);
			return hashCode;
		}
	}
	#endregion

	#region IWeakEventListener
	/// <summary>
	/// Returning false tells the weak event manager the event was not handled. An invalidation from
	/// the current core item with a replacement of type T swaps it in, while a replacement of
	/// another type or none leaves the wrapper as it is. A keep-alive from the current core item
	/// reports this wrapper as still in use.
	/// </summary>
	bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
	{
		if (!CoreFileSystemItemBase.IsItemUsageEvent(managerType))
		{
			return false;
		}

		var eventArgs = e as CoreFileSystemItemBase.ItemUsageEventArgs;
		if (eventArgs == null)
		{
			return false;
		}

		switch (eventArgs.Type)
		{
			case CoreFileSystemItemBase.ItemUsageEventArgs.EventType.ItemInvalidated:
				lock (StateWriteLockOuter)
				{
					if (sender.Equals(m_CoreItem))
					{
						var args = (CoreFileSystemItemBase.ItemUsageItemInvalidatedEventArgs)eventArgs;
						if (args.ReplacementItem is T)
						{
							SetCoreItem((T)args.ReplacementItem, args.IgnorableAguments);
						}
					}
				}
				break;
			case CoreFileSystemItemBase.ItemUsageEventArgs.EventType.KeepAlive:
				using (CreateDisposableStateReadLock())
				{
					if (sender == m_CoreItem)
					{
						var args = (CoreFileSystemItemBase.ItemUsageKeepAliveEventArgs)eventArgs;
						args.ReportUsage();
					}
				}
				break;
			default:
				return false;
		}
		// Handled
		return true;
	}
	#endregion

	public void ReleaseResources()
	{
	}
}
