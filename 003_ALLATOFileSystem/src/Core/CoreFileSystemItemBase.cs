using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;

using ALLATO.FileSystem.ShellWrappers;

namespace ALLATO.FileSystem.Core
{
	internal abstract class CoreFileSystemItemBase : ICoreFileSystemItem
	{
		#region Members

		readonly ICoreFileSystem m_fileSystem;
		readonly CoreFileSystemDirectory m_parent;
		readonly object m_eventLock = new object();
		#endregion

		#region Abstract members
		public abstract bool IsValid { get; }
		public abstract bool IsOnline { get; }
		internal abstract bool InternalUseOnlyValidateOfflineState(IntPtr argHwnd, CancellationToken argToken);
		public abstract bool HaveLoadedAttributes { get; }
		public abstract bool Exists { get; }
		protected abstract bool TestForAttributes(SFGAO argAttribute);
		public abstract string ImageIdentifier { get; }
		public abstract Bitmap Image { get; }
		public abstract string FileSystemPath { get; }
		public abstract string DisplayName { get; }
		public abstract string DisplayPath { get; }
		public abstract string ParsingName { get; }
		public abstract string ParsingPath { get; }

		protected abstract void GetComparisonData(out string argFileSystemPath, out string argParsingPath, out ShellItem argShellItem);

		protected abstract void RefreshItem(bool argLoadNames, bool argLoadAttributes, CancellationToken argCancellationToken, DateTime? argRequestTime);

		internal abstract void ForceCreatedNotification();

		#endregion

		protected CoreFileSystemItemBase(ICoreFileSystem argFileSystem, CoreFileSystemDirectory argParent)
		{
			m_fileSystem = argFileSystem;
			m_parent = argParent;
		}
		#region Navigation

		public ICoreFileSystem FileSystem { get => m_fileSystem; }

		public ICoreFileSystemDirectory Parent { get => m_parent; }

		#endregion Navigation

		#region Offline state

		public bool ValidateOfflineState(IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			if (!IsValid)
			{
				return false;
			}
			if (IsOnline)
			{
				return true;
			}
			return FileSystem.ValidateItemOfflineState(this, argHwnd, argToken, argRequestTime);
		}
		#endregion

		#region Change notifications

		event CoreFileSystemEventsHandler ItemChangedPrivateForPublicNotifications;

		/// <summary>
		/// Implements <see cref="ICoreFileSystemItem.ItemChanged"/>.
		/// </summary>
		public event CoreFileSystemEventsHandler ItemChanged
		{
			add
			{
				bool justRegistered;
				lock (m_eventLock)
				{
					// The flag is computed under the lock so that only the first subscriber
					// triggers registration; two racing first subscribers cannot both see an empty
					// list.
					justRegistered = (ItemChangedPrivateForPublicNotifications == null ||
						ItemChangedPrivateForPublicNotifications.GetInvocationList().Length == 0);
					ItemChangedPrivateForPublicNotifications += value;
				}

				// Registration runs outside the lock so the parent's watch request does not
				// execute while m_eventLock is held.
				if (justRegistered)
				{
					ObservationRegister();
				}
			}

			remove
			{
				bool justUnregistered;
				lock (m_eventLock)
				{
					// Removing a handler that was never added leaves the list unchanged, so an
					// extra remove on an empty list does not report justUnregistered and does not
					// release the parent watch again.
					bool hadSubscribers = ItemChangedPrivateForPublicNotifications != null &&
						ItemChangedPrivateForPublicNotifications.GetInvocationList().Length != 0;
					ItemChangedPrivateForPublicNotifications -= value;
					justUnregistered = hadSubscribers && (ItemChangedPrivateForPublicNotifications == null ||
						ItemChangedPrivateForPublicNotifications.GetInvocationList().Length == 0);
				}
				if (justUnregistered)
				{
					ObservationUnregister();
				}
			}
		}

		/// <summary>
		/// Raises the ItemChanged event.
		/// </summary>
		/// <param name="argS">An instance of <see cref="StateChangedEventArgs"/> 
		/// that is passed to the event handlers.</param>
		protected void InternalFireItemChanged(StateChangedEventArgs argS) // Fires the event ItemChanged
		{
			// Copying the delegate to a local lets a concurrent unsubscribe between the null check
			// and the call leave this invocation unaffected.
			CoreFileSystemEventsHandler itemChanged = ItemChangedPrivateForPublicNotifications;

			itemChanged?.Invoke(this, argS);
		}

		/// <summary>
		/// Implements <see cref="ICoreFileSystemItem.FireItemChanged(StateChangedEventArgs)"/>.
		/// </summary>
		/// <param name="argS"></param>
		public void FireItemChanged(StateChangedEventArgs argS)
		{
			InternalFireItemChanged(argS);
		}


		#region change notification registration/unregistration

		/// <summary>
		/// Will be called on first subscription to the ItemChanged event, 
		/// just after the event was subscribed.
		/// </summary>
		protected virtual void ObservationRegister()
		{
			// An item asks its parent directory to watch for changes, since changes to an item are
			// observed at the directory level; a root item with no parent registers nothing here.
			m_parent?.WatchRequest();
		}
		/// <summary>
		/// Will be called on last unsubscription to the ItemChanged event, 
		/// just after the event was unsubscribed.
		/// </summary>
		protected virtual void ObservationUnregister()
		{
			m_parent?.WatchRelease();
		}


		#endregion change notification regitration/unregistration

		#endregion Change notifications

		#region Attributes

		/// <summary>
		/// Each capability also requires SFGAO_FILESYSTEM, so virtual shell items never report
		/// copy, delete, rename or move as available.
		/// </summary>
		public bool AttributeCanCopy { get => TestForAttributes(SFGAO.SFGAO_CANCOPY | SFGAO.SFGAO_FILESYSTEM); }
		public bool AttributeCanDelete { get => TestForAttributes(SFGAO.SFGAO_CANDELETE | SFGAO.SFGAO_FILESYSTEM); }
		public bool AttributeCanRename { get => TestForAttributes(SFGAO.SFGAO_CANRENAME | SFGAO.SFGAO_FILESYSTEM); }
		public bool AttributeCanMove { get => TestForAttributes(SFGAO.SFGAO_CANMOVE | SFGAO.SFGAO_FILESYSTEM); }
		public bool AttributeIsFileSystemObject { get => TestForAttributes(SFGAO.SFGAO_FILESYSTEM); }
		/// <summary>
		/// Hidden and system are tested together; whether both or either bit must be set depends on
		/// TestForAttributes.
		/// </summary>
		public bool AttributeDontExpose { get => TestForAttributes(SFGAO.SFGAO_HIDDEN | SFGAO.SFGAO_SYSTEM); }
		public bool AttributeIsRemovable { get => TestForAttributes(SFGAO.SFGAO_REMOVABLE); }
		public bool AttributeIsReadOnly { get => TestForAttributes(SFGAO.SFGAO_READONLY); }
		/// <summary>
		/// Folders and items that may contain file system folders both count as directories.
		/// </summary>
		public bool AttributeIsDirectory { get => TestForAttributes(SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_FOLDER); }

		/// <summary>
		/// (Internal use only) refreshes loaded attributes without reloading names.
		/// </summary>
		internal void InternalUseOnlyLoadAttributes(DateTime? argRequestTime)
		{
			RefreshItem(false, true, CancellationToken.None, argRequestTime);
		}

		#endregion Attributes

		#region Helpers

		/// <summary>
		/// Implements <see cref="ICoreFileSystemItem.GetPaths(out string, out string)"/>.
		/// </summary>
		/// <param name="argFileSystemPath"></param>
		/// <param name="argParsingPath"></param>
		public void GetPaths(out string argFileSystemPath, out string argParsingPath)
		{
			GetComparisonData(out argFileSystemPath, out argParsingPath, out _);
		}

		/// <summary>
		/// (Internal use only) forces loading name information
		/// </summary>
		/// <param name="argCancellationToken"></param>
		/// <param name="argRequestTime"></param>
		internal void InternalUseOnlyLoadNames(CancellationToken argCancellationToken, DateTime? argRequestTime) // Will attempt to load all name information
		{
			RefreshItem(true, false, argCancellationToken, argRequestTime);
		}

		/// <summary>
		/// (Internal use only) forces refreshing names and attributes
		/// </summary>
		/// <param name="argCancellationToken"></param>
		/// <param name="argRequestTime"></param>
		internal void InternalUseOnlyRefreshItem(CancellationToken argCancellationToken, DateTime? argRequestTime) // Will attempt to re-load all information about the item
		{
			RefreshItem(true, true, argCancellationToken, argRequestTime);
		}

		#endregion

		#region Item usage

		#region Events support

		[SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "The Item Usage API is planned, but incomplete for this version.")]
		event EventHandler<ItemUsageEventArgs> ItemUsageEvent;

		/// <summary>
		/// Raises item usage events with the given event argument.
		/// </summary>
		/// <param name="args">The arguments to raise the event with.</param>
		protected void RaiseItemUsageEvent(ItemUsageEventArgs args)
		{
			if (args == null)
			{
				return;
			}
			ItemUsageEvent?.Invoke(this, args);
		}

		/// <summary>
		/// Asks the item usage subscribers to report their usage of the item.
		/// </summary>
		/// <returns>The number of reported usages.</returns>
		internal int ExternalUsagesCount()
		{
			// Every subscriber gets the same args object and may call ReportUsage on it; the total
			// after all handlers return is the count of listeners still using the item. With no
			// subscribers the count is zero.
			var keepAliveArgs = new ItemUsageKeepAliveEventArgs();
			ItemUsageEvent?.Invoke(this, keepAliveArgs);
			return keepAliveArgs.UsagesCount;
		}

		#endregion

		#region Event subscription
		/// <summary>
		/// Identifies the manager type that delivers item usage events, for listeners that receive
		/// events from several managers.
		/// </summary>
		public static bool IsItemUsageEvent(Type managerType)
		{
			return managerType == typeof(ItemUsageWeakEventManager);
		}

		/// <summary>
		/// Implements <see cref="ICoreFileSystemItem.RegisterItemUsage(IWeakEventListener)"/>.
		/// </summary>
		/// <param name="listener"></param>
		public void RegisterItemUsage(IWeakEventListener listener)
		{
			ItemUsageWeakEventManager.AddListener(this, listener);
		}
		/// <summary>
		/// Implements <see cref="ICoreFileSystemItem.UnregisterItemUsage(IWeakEventListener)"/>.
		/// </summary>
		/// <param name="listener"></param>
		public void UnregisterItemUsage(IWeakEventListener listener)
		{
			ItemUsageWeakEventManager.RemoveListener(this, listener);
		}

		#endregion

		#region Weak event manager

		/// <summary>
		/// <see cref="WeakEventManager"/> subclass to support weak events for item usage events. 
		/// </summary>
		class ItemUsageWeakEventManager : WeakEventManager
		{
			#region Static
			/// <summary>
			/// Get the single instance of <see cref="ItemUsageWeakEventManager"/>.
			/// </summary>
			public static ItemUsageWeakEventManager CurrentManager
			{
				get
				{
					var managerType = typeof(ItemUsageWeakEventManager);
					// The manager is stored per thread by WeakEventManager, so each thread lazily
					// creates and registers its own instance on first use.
					var manager = (ItemUsageWeakEventManager)GetCurrentManager(managerType);
					if (manager == null)
					{
						manager = new ItemUsageWeakEventManager();
						SetCurrentManager(managerType, manager);
					}
					return manager;
				}
			}

			/// <summary>
			/// Add a handler for when there is a change on Items.
			/// </summary>
			/// <param name="item">The item whose instability should be handled.</param>
			/// <param name="listener">The listener to register.</param>	
			public static void AddListener(CoreFileSystemItemBase item, IWeakEventListener listener)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				if (listener == null)
				{
					throw new ArgumentNullException("listener");
				}

				CurrentManager.ProtectedAddListener(item, listener);
			}

			/// <summary>
			/// Remove a handler for when there is a change on Items.
			/// </summary>
			/// <param name="item">The item that is not stable.</param>
			/// <param name="listener">The listener to unregister.</param>	
			public static void RemoveListener(CoreFileSystemItemBase item, IWeakEventListener listener)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				if (listener == null)
				{
					throw new ArgumentNullException("listener");
				}

				CurrentManager.ProtectedRemoveListener(item, listener);
			}
			#endregion

			#region Event handlers

			// for graceful exception management the publicly-interesting events are intercepted here then forwarded to weak subscribers.
			void OnItemUsageEvent(object sender, EventArgs e)
			{
				try
				{
					// Handler exceptions are logged and tracked, then rethrown so the raiser still
					// sees the failure.
					DeliverEvent(sender, e);
				}
				catch (Exception ex)
				{
					FileSystemLog.LogLine(true, "ERROR : Exception in ItemUsageWeakEventManager ({2}) : {0} - {1}", ex, ex.Message, sender);
					Framework.UserAnalytics.UserAnalyticsMonitor.TrackException(false, ex, "Core File System : Item Usage event raising [rethrowing]");
					throw;
				}
			}

			#endregion

			#region Override

			/// <summary>
			/// WeakEventManager calls this when the first weak listener for a source is added, and
			/// StopListening when the last one is removed, so the item holds only one strong
			/// handler to the manager.
			/// </summary>
			protected override void StartListening(object source)
			{
				((CoreFileSystemItemBase)source).ItemUsageEvent += OnItemUsageEvent;
			}

			protected override void StopListening(object source)
			{
				((CoreFileSystemItemBase)source).ItemUsageEvent -= OnItemUsageEvent;
			}
			#endregion
		}
		#endregion


		#region Item usage event args
		/// <summary>
		/// An event arg to interogate for the use of the item.
		/// </summary>
		public abstract class ItemUsageEventArgs : EventArgs
		{
			/// <summary>
			/// An item usage event type
			/// </summary>
			public enum EventType
			{
				/// <summary>
				/// Type of <see cref="ItemUsageItemInvalidatedEventArgs"/>.
				/// </summary>
				ItemInvalidated,

				/// <summary>
				/// Type of <see cref="ItemUsageKeepAliveEventArgs"/>.
				/// </summary>
				KeepAlive
			}

			readonly EventType m_eventType;

			/// <summary>
			/// Create an instance of <see cref="ItemUsageEventArgs"/>
			/// </summary>
			/// <param name="eventType">The <see cref="EventType"/> type of the event.</param>
			protected ItemUsageEventArgs(EventType eventType)
			{
				m_eventType = eventType;
			}

			/// <summary>
			/// Gets the type of the event args.
			/// </summary>
			public EventType Type { get => m_eventType; }
		}
		/// <summary>
		/// Event arguments of a file or directory invalidation event; see <see cref="ICoreFileSystemItem.ItemUsageEvent"/>.
		/// </summary>
		public abstract class ItemUsageItemInvalidatedEventArgs : ItemUsageEventArgs
		{
			#region Internal
			/// <summary>
			/// The list of state changed events that are supposed to be ignored since they represent
			/// the notifications of changes that are reflected in the new item.
			/// </summary>
			/// <remarks>
			/// This design, with the list of notifications and the live instance ignoring it, is
			/// required because creating a new CoreFSI instance will not preserve events subscribing
			/// semantics, so we need a mechanism to filter out notifications that we already applied
			/// in the newly-detected instance. If there is an important change, it will be sent again by the API, 
			/// even in new instance.
			/// </remarks>
			public abstract class IgnorableArgumentsList
			{
				public abstract bool ShuldIgnore(IFileSystemInfoNotificationEventArgs args);
				public abstract bool CanDropList { get; }
				protected IgnorableArgumentsList()
				{
				}
			}
			#endregion
			readonly bool m_isDirectory;
			readonly CoreFileSystemItemBase m_replacementItem;
			/// <summary>
			/// The list of notification arguments that should be ignored, as any meaningful information they pass was applied to the new
			/// instance.
			/// </summary>
			public abstract IgnorableArgumentsList IgnorableAguments { get; }

			/// <summary>
			/// Create an instance of <see cref="ItemUsageItemInvalidatedEventArgs"/>
			/// </summary>
			/// <param name="item">The item that will replace the previous one.</param>
			/// <param name="isDirectory">True if it is a directory, false if it is a file.</param>
			protected ItemUsageItemInvalidatedEventArgs(CoreFileSystemItemBase item, bool isDirectory) : base(EventType.ItemInvalidated)
			{
				m_replacementItem = item;
				m_isDirectory = isDirectory;
			}

			/// <summary>
			/// Gets whether or not this item is a directory.
			/// </summary>
			public bool IsDirectory { get => m_isDirectory; }

			/// <summary>
			/// Gets the new item replacing the previous
			/// </summary>
			public ICoreFileSystemItem ReplacementItem { get => m_replacementItem; }
		}
		/// <summary>
		/// Event arguments of a file or directory invalidation event; see <see cref="ICoreFileSystemItem.ItemUsageEvent"/>.
		/// </summary>
		[SuppressMessage("Code Quality", "IDE0060:Remove unused parameter", Justification = "Planned for the API")]
		protected sealed class ItemUsageItemInvalidatedEventArgsImpl : ItemUsageItemInvalidatedEventArgs
		{
			/// <summary>
			/// The list of state changed events that are supposed to be ignored since they represent
			/// the notifications of changes that are reflected in the new item.
			/// </summary>
			readonly IgnorableArgumentsListImpl m_argsToIgnore;

			/// <summary>
			/// Create an instance of <see cref="ItemUsageItemInvalidatedEventArgs"/>
			/// </summary>
			/// <param name="replacementItem">The item that will replace the previous one.</param>
			/// <param name="argsToIgnore">Arguments of notifications that has been applied to the new instance. <c>NULL</c> 
			/// or empty value if all notifications need to be passed to the new instance for updating.</param>
			internal ItemUsageItemInvalidatedEventArgsImpl(CoreFileSystemDirectory replacementItem, HashSet<StateChangedEventArgs> argsToIgnore) : this((CoreFileSystemItemBase)replacementItem, true, argsToIgnore)
			{
			}

			/// <summary>
			/// Create an instance of <see cref="ItemUsageItemInvalidatedEventArgs"/>
			/// </summary>
			/// <param name="replacementItem">The item that will replace the previous one.</param>
			/// <param name="argsToIgnore">Arguments of notifications that has been applied to the new instance. <c>NULL</c> 
			/// or empty value if all notifications need to be passed to the new instance for updating.</param>
			internal ItemUsageItemInvalidatedEventArgsImpl(CoreFileSystemFile replacementItem, HashSet<StateChangedEventArgs> argsToIgnore) : this((CoreFileSystemItemBase)replacementItem, false, argsToIgnore)
			{
			}

			ItemUsageItemInvalidatedEventArgsImpl(CoreFileSystemItemBase item, bool isDirectory, HashSet<StateChangedEventArgs> argsToIgnore) : base(item, isDirectory)
			{
				// Null and empty sets are treated alike: IgnorableAguments is then null, meaning
				// every notification must be passed on.
				switch (argsToIgnore)
				{
					case null:
						m_argsToIgnore = null;
						break;
					default:
						if (argsToIgnore.Count == 0)
						{
							m_argsToIgnore = null;
						}
						else
						{
							m_argsToIgnore = new IgnorableArgumentsListImpl(argsToIgnore);
						}
						break;
				}
			}

			/// <summary>
			/// Gets the request queue that should be ignored, in our implementation.
			/// </summary>
			public override IgnorableArgumentsList IgnorableAguments { get => m_argsToIgnore; }

			/// <summary>
			/// A list of state changed events that should be ignored since they represent changes applied to the new
			/// instance.
			/// </summary>
			class IgnorableArgumentsListImpl : IgnorableArgumentsList
			{
				/// <summary>
				/// A weak reference to the hash set, so we don't keep its arguments alive for the time the original instance cleanup callback is active.
				/// </summary>
				readonly WeakReference m_hashSetReference;

				public IgnorableArgumentsListImpl(HashSet<StateChangedEventArgs> items) : base()
				{
					if (items is null)
					{
						return;
					}
					foreach (var item in items)
					{
						// Each argument's Token points back to the set, so while any of those
						// arguments is alive the set stays reachable and the weak reference below
						// stays valid.
						item.Token = items;
					}
					// Held weakly so that the list does not keep the arguments alive; once they
					// are collected the list becomes droppable.
					m_hashSetReference = new WeakReference(items);
				}

				public override bool ShuldIgnore(IFileSystemInfoNotificationEventArgs args)
				{
					if (args is not StateChangedEventArgs sc)
					{
						return false;
					}
					// After the set has been collected nothing is ignored, so notifications go
					// through rather than being dropped.
					if (CanDropList)
					{
						return false;
					}
					if (m_hashSetReference.Target is not HashSet<StateChangedEventArgs> hashSet)
					{
						return false;
					}

					return hashSet.Contains(sc);
				}

				public override bool CanDropList { get => m_hashSetReference is null || !m_hashSetReference.IsAlive; }
			}
		}


		#endregion

		#region Item usage event definition (for directories)

		/// <summary>
		/// Event args to collect usages of the item, so its invalidation can be delayed while it is used.
		/// </summary>
		public class ItemUsageKeepAliveEventArgs : ItemUsageEventArgs
		{
			int m_usageCount;
			internal ItemUsageKeepAliveEventArgs() : base(EventType.KeepAlive)
			{
			}

			/// <summary>
			/// ReportUsage may run on several threads; the increment is atomic, so no report is
			/// lost.
			/// </summary>
			internal bool IsUsed { get => (m_usageCount > 0); }
			internal int UsagesCount { get => (m_usageCount); }

			/// <summary>
			/// Reports usage of the item to delay invalidation until the item is being used.
			/// </summary>
			public void ReportUsage()
			{
				Interlocked.Increment(ref m_usageCount);
			}
		}
		#endregion

		#endregion
	}
}
