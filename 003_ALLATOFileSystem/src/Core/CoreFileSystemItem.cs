/*
 * Wraps a shell item of type T as a file-system node that caches its names, paths, attribute flags
 * and icon identifier, and reloads them on request. A read-write state lock guards the shell item,
 * attributes and invalidation state; its object is also used as a plain monitor
 * (LockStateWriteOuter) to serialize writers. m_dataLock guards the cached strings, timestamps and
 * icon fields, and m_dataWriteAtomicLock keeps a whole refresh atomic. UpdateShellItem swaps the
 * shell item and queues an icon reload, and the caller's next RefreshItemCore reloads names,
 * attributes and icon. RefreshItemCore compares a before and after snapshot and, when something
 * changed, passes StateChangedEventArgs to HandleChanged and, through RefreshItem and
 * NotifyChanged, to the parent directory. Invalidate marks the item as replaced, at most once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ALLATO.Framework;
using ALLATO.Framework.Threading;
using ALLATO.FileSystem.ShellWrappers;

namespace ALLATO.FileSystem.Core
{
	/// <summary>
	/// Derived types must supply GetInvalidationArgs and may override RequestedProperties,
	/// OnShellItemChanged, HandleChanged and LoadAdditionalAttributes to hook into swaps and
	/// refreshes.
	/// </summary>
	internal abstract class CoreFileSystemItem<T> : CoreFileSystemItemBase where T : ShellItem
	{
		/// <summary>
		/// Guards m_shellItem, m_attributes, m_iconIdentifier reads, m_isInvalidated and
		/// m_replacementItem; the same object is also locked as a monitor through
		/// LockStateWriteOuter.
		/// </summary>
		private readonly IReadWriteLockable m_stateLock = LockFactory.DefaultInstance.CreateReadWriteLock();
		private T m_shellItem;
		/// <summary>
		/// Stays null until attributes are first loaded, and becomes null again when a load finds
		/// no valid shell item; HaveLoadedAttributes tests exactly this.
		/// </summary>
		private SFGAO? m_attributes;
		/// <summary>
		/// Set on each attribute load; RefreshItemCore skips a load whose request time is not later
		/// than this.
		/// </summary>
		private DateTime m_attributesLastRetrievalTime;
		private string m_displayName;
		/// <summary>
		/// The path fields are assigned from strings and returned as strings, so they convert
		/// implicitly in both directions.
		/// </summary>
		private DirectoryCompressingString m_displayPath;
		private DirectoryCompressingString m_fileSystemPath;
		/// <summary>
		/// Set on each names load; used like the attribute timestamp to skip stale requests.
		/// </summary>
		private DateTime m_namesLastRetrievalTime;
		private string m_parsingName;
		private DirectoryCompressingString m_parsingPath;
		private ShellItemIconIdentifier m_iconIdentifier;
		/// <summary>
		/// Starts at -1 while the request counter starts at 0, so the first RefreshItemCore always
		/// loads the icon even when no names or attributes are requested.
		/// </summary>
		private int m_iconLastUpdatedOnRequest = -1;
		/// <summary>
		/// Incremented by UpdateShellItem; the icon is reloaded whenever this is ahead of
		/// m_iconLastUpdatedOnRequest.
		/// </summary>
		private int m_iconUpdateRequest;
		private readonly object m_dataLock = new object();
		/// <summary>
		/// Held for the whole of RefreshItemCore so two refreshes cannot interleave their snapshot,
		/// load and compare steps.
		/// </summary>
		private readonly object m_dataWriteAtomicLock = new object();
		/// <summary>
		/// Compares the ShellItem of both items; the other comparer compares file-system paths
		/// case-insensitively.
		/// </summary>
		private static readonly IEqualityComparer<CoreFileSystemItem<T>> s_shellPathEqualityComparer = new ShellItemComparer(true);
		private static readonly IEqualityComparer<CoreFileSystemItem<T>> s_fileSystemPathEqualityComparer = new ShellItemComparer(false);
		private bool m_isInvalidated;
		private CoreFileSystemItem<T> m_replacementItem;

		public sealed override bool IsValid
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.IsValidNoLock;
				}
			}
		}

		protected bool IsValidNoLock
		{
			get
			{
				return this.m_shellItem != null && this.m_shellItem.IsValid;
			}
		}

		public sealed override bool IsOnline
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.IsOnlineNoLock;
				}
			}
		}

		protected bool IsOnlineNoLock
		{
			get
			{
				// Simple shell items count as offline even when valid.
				return this.IsValidNoLock && !this.m_shellItem.IsSimple;
			}
		}

		public sealed override bool HaveLoadedAttributes
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.HaveLoadedAttributesNoLock;
				}
			}
		}

		private bool HaveLoadedAttributesNoLock
		{
			get
			{
				return this.m_attributes.HasValue;
			}
		}

		public sealed override bool Exists
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.ExistsNoLock;
				}
			}
		}

		private bool ExistsNoLock
		{
			get
			{
				// Attributes of 0 are what an online item gets when the attribute query fails, so
				// such an item does not exist; offline items never exist here.
				return this.IsOnlineNoLock && this.m_attributes.HasValue && this.m_attributes.Value != 0;
			}
		}

		public override string DisplayName
		{
			get
			{
				// The name and path getters take only m_dataLock, not the state lock, so they stay
				// readable while a writer holds the state lock.
				lock (this.m_dataLock)
				{
					return this.m_displayName;
				}
			}
		}

		public override string DisplayPath
		{
			get
			{
				lock (this.m_dataLock)
				{
					return this.m_displayPath;
				}
			}
		}

		public override string FileSystemPath
		{
			get
			{
				lock (this.m_dataLock)
				{
					return this.m_fileSystemPath;
				}
			}
		}

		public override string ParsingName
		{
			get
			{
				lock (this.m_dataLock)
				{
					return this.m_parsingName;
				}
			}
		}

		public override string ParsingPath
		{
			get
			{
				lock (this.m_dataLock)
				{
					return this.m_parsingPath;
				}
			}
		}

		protected sealed override bool TestForAttributes(SFGAO argAttribute)
		{
			using (this.CreateDisposableStateLockRead())
			{
				// Every requested bit must be set: asking for HIDDEN|SYSTEM when only HIDDEN is
				// loaded gives false, and unloaded attributes always give false.
				return this.m_attributes.HasValue && (this.m_attributes.Value & argAttribute) == argAttribute;
			}
		}

		protected override void GetComparisonData(out string argFileSystemPath, out string argParsingPath, out ShellItem argShellItem)
		{
			// The three values are read under one read lock so they describe the same shell item.
			using (this.CreateDisposableStateLockRead())
			{
				argFileSystemPath = this.m_fileSystemPath;
				argParsingPath = this.m_parsingPath;
				argShellItem = this.m_shellItem;
			}
		}

		protected CoreFileSystemItem(T argShellItem, CoreFileSystemDirectory argParent)
			: this(argShellItem, argParent, argParent.FileSystem)
		{
		}

		protected CoreFileSystemItem(T argShellItem, ICoreFileSystem argFileSystem)
			: this(argShellItem, null, argFileSystem)
		{
		}

		/// <summary>
		/// With a null shell item every cached name and path stays null; attributes and timestamps
		/// stay unset, so the first refresh loads them.
		/// </summary>
		private CoreFileSystemItem(T argShellItem, CoreFileSystemDirectory argParent, ICoreFileSystem argFileSystem)
			: base(argFileSystem, argParent)
		{
			this.m_shellItem = argShellItem;
			if (this.m_shellItem != null)
			{
				// Paths are built before taking m_dataLock because BuildPath reads the parent's
				// paths through the parent's own locks.
				string parsingPath = this.BuildPath(true, this.m_shellItem.ParsingName);
				string displayPath = this.BuildPath(false, this.m_shellItem.DisplayName);
				lock (this.m_dataLock)
				{
					this.m_fileSystemPath = this.m_shellItem.FileSystemPath;
					this.m_parsingName = this.m_shellItem.ParsingName;
					this.m_displayName = this.m_shellItem.DisplayName;
					this.m_parsingPath = parsingPath;
					this.m_displayPath = displayPath;
				}
			}
		}

		/// <summary>
		/// Used with lock() to serialize writers across their check-then-write steps, separately
		/// from the read-write semantics of the same object.
		/// </summary>
		protected object LockStateWriteOuter
		{
			get
			{
				return this.m_stateLock;
			}
		}

		public sealed override string ImageIdentifier
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					// Gives an empty string until a refresh has loaded an icon identifier.
					return (this.m_iconIdentifier != null) ? this.m_iconIdentifier.GetStringId() : string.Empty;
				}
			}
		}

		public sealed override Bitmap Image
		{
			get
			{
				ShellItemIconIdentifier iconIdentifier;
				using (this.CreateDisposableStateLockRead())
				{
					iconIdentifier = this.m_iconIdentifier;
				}
				// The icon is looked up after the read lock is released, so the lookup never runs
				// under the state lock.
				return ((CoreFileSystem)FileSystem).GetIconFromIdentifier(iconIdentifier, false, true);
			}
		}

		protected T ShellItem
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.ShellItemNoLock;
				}
			}
		}

		protected T ShellItemNoLock
		{
			get
			{
				return this.m_shellItem;
			}
		}

		protected virtual SFGAO RequestedProperties
		{
			get
			{
				// The mask passed to GetAttributes in RefreshItemCore; overrides can widen or
				// narrow what is queried.
				return SFGAO.SFGAO_CANCOPY | SFGAO.SFGAO_CANMOVE | SFGAO.SFGAO_CANDELETE | SFGAO.SFGAO_CANRENAME | SFGAO.SFGAO_READONLY | SFGAO.SFGAO_HIDDEN | SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_FILESYSTEM | SFGAO.SFGAO_VALIDATE | SFGAO.SFGAO_REMOVABLE | SFGAO.SFGAO_COMPRESSED | SFGAO.SFGAO_NONENUMERATED | SFGAO.SFGAO_SYSTEM;
			}
		}

		protected IDisposable CreateDisposableStateLockRead()
		{
			return LockUtilities.LockDisposable(this.m_stateLock, LockType.Read);
		}

		private IDisposable CreateDisposableStateLockWrite()
		{
			return LockUtilities.LockDisposable(this.m_stateLock, LockType.Write);
		}

		protected void UpdateShellItem(T argNewItem, bool argRenameExpected, bool argPathChangeExpected)
		{
			// A null replacement is logged and ignored; the current shell item is kept.
			if (argNewItem == null)
			{
				FileSystemLog.LogLineAndDebugFail("WARNING : New ShellItem is null, this is not allowed!", new object[0]);
				return;
			}
			lock (this.LockStateWriteOuter)
			{
				// Same simple-or-not state and an ordinally equal parsing path count as the same
				// item, so no swap, callback or icon request happens.
				if (this.m_shellItem != null && argNewItem.IsSimple == this.m_shellItem.IsSimple && string.Equals(argNewItem.ParsingPath, this.m_shellItem.ParsingPath, StringComparison.Ordinal))
				{
					return;
				}
				T oldShellItem = this.m_shellItem;
				using (this.CreateDisposableStateLockWrite())
				{
					this.m_shellItem = argNewItem;
				}
				// Runs while the outer monitor is still held, so no other writer can swap the item
				// during the callback; the old value may be null.
				this.OnShellItemChanged(this.m_shellItem, oldShellItem);
			}
			// Names and attributes are not reloaded here; only an icon reload is queued for the
			// next RefreshItemCore. Lock order matches RefreshItemCore: atomic lock, then data
			// lock.
			lock (this.m_dataWriteAtomicLock)
			{
				lock (this.m_dataLock)
				{
					this.m_iconUpdateRequest++;
				}
			}
		}

		protected virtual void OnShellItemChanged(T argNewValue, T argOldValue)
		{
		}

		/// <summary>
		/// Parsing paths are always prefixed with the parent's parsing path and a separator;
		/// display paths skip the prefix under a root parent, so a child "Docs" of the root
		/// displays as just "Docs". With no parent only the name is used.
		/// </summary>
		private string BuildPath(bool argParsing, string argNameToUse)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (this.Parent != null && (argParsing || !this.Parent.IsRoot))
			{
				stringBuilder.Append(argParsing ? this.Parent.ParsingPath : this.Parent.DisplayPath);
				stringBuilder.Append(Utilities.DirectorySeparatorChar);
			}
			lock (this.m_dataLock)
			{
				stringBuilder.Append(argNameToUse);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Online items pass at once; offline items need a parent to decide, and invalidated items
		/// fail.
		/// </summary>
		internal sealed override bool InternalUseOnlyValidateOfflineState(IntPtr argHwnd, CancellationToken argToken)
		{
			if (this.IsOnline)
			{
				return true;
			}
			if (this.Parent == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Offline node with no parent found : {0}", new object[] { this.DisplayPath });
				return false;
			}
			using (this.CreateDisposableStateLockRead())
			{
				if (this.IsInvalidated)
				{
					return false;
				}
			}
			if (this.Parent.InternalUseOnlyValidateChildOfflineState(this, argHwnd, argToken))
			{
				// The current time is given as request time, so the attribute load is not skipped
				// as already up to date.
				this.FileSystem.BeginLoadItemAttributes(this, CancellationToken.None, new DateTime?(DateTime.Now));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only existing items notify; the args claim a change from attributes 0 to the current
		/// ones with identical old and new names, so listeners treat the item as newly created.
		/// </summary>
		internal override void ForceCreatedNotification()
		{
			StateChangedEventArgs stateChangedEventArgs;
			using (this.CreateDisposableStateLockRead())
			{
				if (!this.ExistsNoLock)
				{
					return;
				}
				lock (this.m_dataLock)
				{
					stateChangedEventArgs = new StateChangedEventArgs(new SFGAO?(0), this.m_attributes, this.m_parsingName, this.m_parsingName, this.m_parsingPath, this.m_parsingPath, this.m_fileSystemPath, this.m_fileSystemPath, this.m_displayPath, this.m_displayPath, this.m_displayName, this.m_displayName, this.IsOnlineNoLock, false);
				}
			}
			this.NotifyChanged(stateChangedEventArgs);
		}

		/// <summary>
		/// Either side may be null (both null gives null); each side is snapshotted under its own
		/// locks, and the online flag comes only from the new state, false when it is null.
		/// </summary>
		protected static IFileSystemInfoNotificationEventArgs GetComparisonArgs(CoreFileSystemItem<T> argBaseState, CoreFileSystemItem<T> argNewState, bool argForceUpdated)
		{
			if (argBaseState == null && argNewState == null)
			{
				return null;
			}
			string oldFileSystemPath = null;
			string newFileSystemPath = null;
			string oldParsingName = null;
			string newParsingName = null;
			string oldParsingPath = null;
			string newParsingPath = null;
			string oldDisplayPath = null;
			string newDisplayPath = null;
			string oldDisplayName = null;
			string newDisplayName = null;
			SFGAO? newAttributes = default(SFGAO?);
			SFGAO? oldAttributes = default(SFGAO?);
			bool isOnline = false;
			if (argBaseState != null)
			{
				using (argBaseState.CreateDisposableStateLockRead())
				{
					lock (argBaseState.m_dataLock)
					{
						oldFileSystemPath = argBaseState.m_fileSystemPath;
						oldParsingName = argBaseState.m_parsingName;
						oldParsingPath = argBaseState.m_parsingPath;
						oldDisplayPath = argBaseState.m_displayPath;
						oldDisplayName = argBaseState.m_displayName;
						oldAttributes = argBaseState.m_attributes;
					}
				}
			}
			if (argNewState != null)
			{
				using (argNewState.CreateDisposableStateLockRead())
				{
					lock (argNewState.m_dataLock)
					{
						newFileSystemPath = argNewState.m_fileSystemPath;
						newParsingName = argNewState.m_parsingName;
						newParsingPath = argNewState.m_parsingPath;
						newDisplayPath = argNewState.m_displayPath;
						newDisplayName = argNewState.m_displayName;
						newAttributes = argNewState.m_attributes;
					}
					isOnline = argNewState.IsOnlineNoLock;
				}
			}
			return new StateChangedEventArgs(oldAttributes, newAttributes, oldParsingName, newParsingName, oldParsingPath, newParsingPath, oldFileSystemPath, newFileSystemPath, oldDisplayPath, newDisplayPath, oldDisplayName, newDisplayName, isOnline, argForceUpdated);
		}

		/// <summary>
		/// Both null counts as the same, one null as different; when either item has no file-system
		/// path the shell items are compared, otherwise the paths case-insensitively.
		/// </summary>
		public static bool IsSameFileSystemItem(CoreFileSystemItem<T> argItem1, CoreFileSystemItem<T> argItem2)
		{
			if (argItem1 == null && argItem2 == null)
			{
				return true;
			}
			if (argItem1 == null || argItem2 == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(argItem1.FileSystemPath) || string.IsNullOrEmpty(argItem2.FileSystemPath))
			{
				return CoreFileSystemItem<T>.s_shellPathEqualityComparer.Equals(argItem1, argItem2);
			}
			return CoreFileSystemItem<T>.s_fileSystemPathEqualityComparer.Equals(argItem1, argItem2);
		}

		public override bool Equals(object argObj)
		{
			if (this == argObj)
			{
				return true;
			}
			CoreFileSystemItem<T> otherItem = argObj as CoreFileSystemItem<T>;
			if (otherItem == null)
			{
				return false;
			}
			// Compares the current shell items, which UpdateShellItem can replace.
			return this.ShellItem == otherItem.ShellItem;
		}

		public override int GetHashCode()
		{
			// Built from two per-instance lock objects, so it stays fixed for the instance's
			// lifetime.
			return this.m_dataLock.GetHashCode() ^ this.m_dataWriteAtomicLock.GetHashCode();
		}

		private class ShellItemComparer : IEqualityComparer<CoreFileSystemItem<T>>
		{
			/// <summary>
			/// True compares shell items; false compares FileSystemPath with OrdinalIgnoreCase.
			/// </summary>
			public ShellItemComparer(bool argCompareExactShellPaths)
			{
				this.CompareExactShellPaths = argCompareExactShellPaths;
			}

			private bool CompareExactShellPaths { get; set; }

			public bool Equals(CoreFileSystemItem<T> argX, CoreFileSystemItem<T> argY)
			{
				if (argX == null && argY == null)
				{
					return true;
				}
				if (argX == null || argY == null)
				{
					return false;
				}
				if (this.CompareExactShellPaths)
				{
					return argX.ShellItem == argY.ShellItem;
				}
				return string.Compare(argX.FileSystemPath, argY.FileSystemPath, StringComparison.OrdinalIgnoreCase) == 0;
			}

			public int GetHashCode(CoreFileSystemItem<T> argObj)
			{
				if (argObj == null)
				{
					return 0;
				}
				return argObj.GetHashCode();
			}
		}

		/// <summary>
		/// Set only by Invalidate and never cleared here.
		/// </summary>
		public bool IsInvalidated
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.IsInvalidatedNoLock;
				}
			}
		}

		protected bool IsInvalidatedNoLock
		{
			get
			{
				return this.m_isInvalidated;
			}
		}

		protected CoreFileSystemItem<T> ReplacementItem
		{
			get
			{
				using (this.CreateDisposableStateLockRead())
				{
					return this.m_replacementItem;
				}
			}
		}

		protected CoreFileSystemItem<T> ReplacementItemNoLock
		{
			get
			{
				return this.m_replacementItem;
			}
		}

		protected abstract CoreFileSystemItemBase.ItemUsageItemInvalidatedEventArgs GetInvalidationArgs(CoreFileSystemItem<T> argReplacement, HashSet<StateChangedEventArgs> argSToIgnore);

		/// <summary>
		/// A null replacement throws; a repeated call with the same replacement is a silent no-op,
		/// and one with a different replacement is logged while the first replacement is kept.
		/// </summary>
		protected void Invalidate(CoreFileSystemItem<T> argReplacement, HashSet<StateChangedEventArgs> argNotificationToIgnore)
		{
			if (argReplacement == null)
			{
				throw new ArgumentNullException("argReplacement");
			}
			lock (this.LockStateWriteOuter)
			{
				if (this.IsInvalidated)
				{
					if (argReplacement != this.ReplacementItemNoLock)
					{
						FileSystemLog.LogLineAndDebugFail("ERROR : Item has already been invalidated!", new object[0]);
					}
					return;
				}
				using (this.CreateDisposableStateLockWrite())
				{
					this.m_replacementItem = argReplacement;
					this.m_isInvalidated = true;
				}
			}
			// The usage event and log run after the outer monitor is released, so handlers do not
			// run under it.
			this.RaiseItemUsageEvent(this.GetInvalidationArgs(argReplacement, argNotificationToIgnore));
			FileSystemLog.LogLine(false, "INVALIDATED : {0} Usages count {1} (is zero {2})", new object[] { this.DisplayPath, this.ExternalUsagesCount(), this.ExternalUsagesCount() == 0 });
		}

		/// <summary>
		/// The read lock is held through the refresh and the parent notification; invalidated items
		/// are skipped.
		/// </summary>
		protected sealed override void RefreshItem(bool argLoadNames, bool argLoadAttributes, CancellationToken argCancellationToken, DateTime? argRequestTime)
		{
			using (this.CreateDisposableStateLockRead())
			{
				if (!this.IsInvalidated)
				{
					StateChangedEventArgs stateChangedEventArgs = this.RefreshItemCore(argLoadNames, argLoadAttributes, argCancellationToken, argRequestTime, false);
					if (stateChangedEventArgs != null)
					{
						this.NotifyChanged(stateChangedEventArgs);
					}
				}
			}
		}

		/// <summary>
		/// Items without a parent drop the notification; otherwise the parent directory dispatches
		/// it.
		/// </summary>
		protected virtual void NotifyChanged(StateChangedEventArgs argS)
		{
			if (this.Parent == null)
			{
				return;
			}
			((CoreFileSystemDirectory)this.Parent).InternalUseOnlyDispatchChildMessage(this, argS);
		}

		/// <summary>
		/// Returns null when cancelled, invalidated, nothing needs loading, notifications are
		/// suppressed or nothing changed; otherwise the cached state is updated and the change args
		/// are returned.
		/// </summary>
		protected StateChangedEventArgs RefreshItemCore(bool argLoadNames, bool argLoadAttributes, CancellationToken argCancellationToken, DateTime? argRequestTime, bool argSuppressNotifications)
		{
			if (argCancellationToken.IsCancellationRequested)
			{
				return null;
			}
			using (this.CreateDisposableStateLockRead())
			{
				if (this.IsInvalidated)
				{
					return null;
				}
				lock (this.m_dataWriteAtomicLock)
				{
					// Skips loads already newer than the request: names loaded at 10:00:05 satisfy
					// a request stamped 10:00:03.
					if (argRequestTime != null)
					{
						if (argLoadNames)
						{
							DateTime namesLastRetrievalTime = this.m_namesLastRetrievalTime;
							DateTime value = argRequestTime.Value;
							if (namesLastRetrievalTime >= value)
							{
								argLoadNames = false;
							}
						}
						if (argLoadAttributes)
						{
							DateTime attributesLastRetrievalTime = this.m_attributesLastRetrievalTime;
							DateTime value = argRequestTime.Value;
							if (attributesLastRetrievalTime >= value)
							{
								argLoadAttributes = false;
							}
						}
					}
					// A pending icon request keeps the refresh going even when names and
					// attributes are both skipped.
					if (!argLoadNames && !argLoadAttributes && this.m_iconUpdateRequest <= this.m_iconLastUpdatedOnRequest)
					{
						return null;
					}
					if (argCancellationToken.IsCancellationRequested)
					{
						return null;
					}
					// Snapshot of the old names, compared after loading to detect changes.
					string parsingPath = this.m_parsingPath;
					string parsingName = this.m_parsingName;
					string fileSystemPath = this.m_fileSystemPath;
					string displayName = this.m_displayName;
					string displayPath = this.m_displayPath;
					if (argLoadNames)
					{
						DateTime now = DateTime.Now;
						if (this.ShellItemNoLock != null && this.ShellItemNoLock.IsValid)
						{
							string newParsingPath = this.BuildPath(true, this.ShellItemNoLock.ParsingName);
							string newDisplayPath = this.BuildPath(false, this.ShellItemNoLock.DisplayName);
							lock (this.m_dataLock)
							{
								this.m_namesLastRetrievalTime = now;
								this.m_parsingPath = newParsingPath;
								this.m_parsingName = this.ShellItemNoLock.ParsingName;
								this.m_displayPath = newDisplayPath;
								this.m_displayName = this.ShellItemNoLock.DisplayName;
								this.m_fileSystemPath = this.ShellItemNoLock.FileSystemPath;
							}
						}
						else
						{
							// Without a valid shell item the names become empty strings, not null.
							lock (this.m_dataLock)
							{
								this.m_namesLastRetrievalTime = now;
								this.m_parsingPath = string.Empty;
								this.m_parsingName = string.Empty;
								this.m_displayPath = string.Empty;
								this.m_displayName = string.Empty;
								this.m_fileSystemPath = string.Empty;
							}
						}
					}
					SFGAO? attributes = this.m_attributes;
					bool additionalAttributesChanged = false;
					if (argLoadAttributes)
					{
						DateTime now = DateTime.Now;
						SFGAO? newAttributes = null;
						if (this.ShellItemNoLock != null && this.ShellItemNoLock.IsValid)
						{
							bool attributesRetrieved = false;
							SFGAO retrievedAttributes;
							// Online with a successful query keeps the real flags; an online query
							// failure gives 0, making Exists false; a simple (offline) item gets
							// only SFGAO_FILESYSTEM.
							if (this.IsOnlineNoLock && this.ShellItemNoLock.GetAttributes(this.RequestedProperties, out retrievedAttributes))
							{
								newAttributes = new SFGAO?(retrievedAttributes);
								attributesRetrieved = true;
							}
							else if (this.IsOnlineNoLock)
							{
								newAttributes = new SFGAO?(0);
							}
							else
							{
								newAttributes = new SFGAO?(SFGAO.SFGAO_FILESYSTEM);
							}
							// Tells the override whether real flags were retrieved; a true return
							// counts as an attribute change.
							additionalAttributesChanged = this.LoadAdditionalAttributes(attributesRetrieved);
						}
						// When the shell item is null or invalid, newAttributes stays null and
						// clears the loaded attributes.
						lock (this.m_dataLock)
						{
							this.m_attributesLastRetrievalTime = now;
							this.m_attributes = newAttributes;
						}
					}
					// The file-system path is compared only when names were loaded; parsing names
					// and paths ignore case, display names and paths do not.
					bool namesChanged = (argLoadNames && !FileSystemUtilities.ArePathsEqual(this.m_fileSystemPath, fileSystemPath)) || string.Compare(parsingName, this.m_parsingName, StringComparison.OrdinalIgnoreCase) != 0 || string.Compare(parsingPath, this.m_parsingPath, StringComparison.OrdinalIgnoreCase) != 0 || string.Compare(displayName, this.m_displayName, StringComparison.Ordinal) != 0 || string.Compare(displayPath, this.m_displayPath, StringComparison.Ordinal) != 0;
					// The SFGAO_FILESYSTEM bit is ignored and null counts as 0, so going from
					// unloaded to FILESYSTEM-only is not a change.
					bool attributesChanged = (attributes.GetValueOrDefault() & ~SFGAO.SFGAO_FILESYSTEM) != (this.m_attributes.GetValueOrDefault() & ~SFGAO.SFGAO_FILESYSTEM);
					attributesChanged |= additionalAttributesChanged;
					bool iconChanged = false;
					if (this.ShellItemNoLock != null && this.m_iconUpdateRequest > this.m_iconLastUpdatedOnRequest)
					{
						ShellItemIconIdentifier shellItemIconIdentifier = this.ShellItemNoLock.GetIconIdentifier();
						iconChanged = !object.Equals(shellItemIconIdentifier, this.m_iconIdentifier);
						lock (this.m_dataLock)
						{
							this.m_iconIdentifier = shellItemIconIdentifier;
							this.m_iconLastUpdatedOnRequest = this.m_iconUpdateRequest;
						}
						// Fetches the new icon right away so it is cached before listeners ask for
						// Image.
						if (this.m_iconIdentifier != null && iconChanged)
						{
							((CoreFileSystem)this.FileSystem).GetIconFromIdentifier(this.m_iconIdentifier, false, false);
						}
					}
					// With suppression, the cached state is still updated; only the args are
					// withheld.
					if (argSuppressNotifications || (!namesChanged && !attributesChanged && !iconChanged))
					{
						return null;
					}
					// The forced-update flag carries changes the names and attributes do not show:
					// extra attributes or a new icon.
					StateChangedEventArgs stateChangedEventArgs = new StateChangedEventArgs(attributes, this.m_attributes, parsingName, this.m_parsingName, parsingPath, this.m_parsingPath, fileSystemPath, this.m_fileSystemPath, displayPath, this.m_displayPath, displayName, this.m_displayName, this.IsOnlineNoLock, additionalAttributesChanged | iconChanged);
					this.HandleChanged(stateChangedEventArgs);
					// True only when attributes were not reloaded in this call but come from an
					// earlier online item while the current one is simple, e.g. after
					// UpdateShellItem; a fresh load for a simple item leaves only FILESYSTEM.
					if (this.m_attributes != null && (this.m_attributes.Value & ~SFGAO.SFGAO_FILESYSTEM) != 0 && this.m_shellItem != null && this.m_shellItem.IsSimple)
					{
						this.FileSystem.BeginValidateItemOfflineState(this, IntPtr.Zero, CancellationToken.None, new DateTime?(DateTime.Now));
					}
					return stateChangedEventArgs;
				}
			}
		}

		/// <summary>
		/// Called under the read lock and m_dataWriteAtomicLock, before the parent is notified.
		/// </summary>
		protected virtual void HandleChanged(StateChangedEventArgs argS)
		{
		}

		/// <summary>
		/// Return true to mark the refresh as changed even when names and standard attributes are
		/// unchanged.
		/// </summary>
		protected virtual bool LoadAdditionalAttributes(bool argItemExists)
		{
			return false;
		}
	}
}
