/*
 * Caches the child directories and, when supported, the files of one shell directory. Each cache
 * is a dictionary from a normalized parsing-name key to the items that share that key, told apart
 * by file-system path. The caches fill through name lookups, full enumerations or refreshes of
 * already cached items, and RefreshContents picks the mode from an EnumerateOperationTag.
 * Subscribing to ContentChanged takes a reference-counted watch that registers shell change
 * notifications here and up through the parents; NotificationReceived then sends each event to a
 * handler that patches the caches. Writers hold CacheLockOuterWrite and take the inner write lock
 * only around each dictionary change, while readers take the read lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ALLATO.FileSystem.ShellWrappers;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Threading;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.FileSystem.Core
{
	/// <summary>
	/// A directory node that owns its children's cache entries. A parent creates its children
	/// through CreateDirectoryCore and passes itself in. The constructors that take a file system
	/// instead of a parent build a top-level node.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{DisplayName} ({IsOnline}/{Exists}) - {FileSystemPath}")]
	internal class CoreFileSystemDirectory : CoreFileSystemItem<ShellDirectory>, ICoreFileSystemDirectory
	{

		#region Declarations/Consts

		// ReSharper disable once InconsistentNaming
		protected const SHCNE NOTIFICATION_REGISTER_ATTRIBUTES =
			SHCNE.SHCNE_DISKEVENTS;


		/// <summary>
		/// Cached delegates that let the generic AddItemToCache build a child without allocating a
		/// delegate per call. Each one calls the owner's virtual Create*Core and then runs a first
		/// refresh on the new item before it is placed in the cache.
		/// </summary>
		private static readonly Func<CoreFileSystemDirectory, ShellDirectory, CoreFileSystemDirectory> s_createDirAction = CreateDirectory;
		private static readonly Func<CoreFileSystemDirectory, ShellFile, CoreFileSystemFile> s_createFileAction = CreateFile;


		/// <summary>
		/// Maps a key from PrepareCacheItemKey to every child directory whose normalized name gives
		/// that key. Inside an array, entries are matched by FileSystemUtilities.ArePathsEqual on
		/// FileSystemPath, so two children whose names differ only by case or by trailing
		/// separators can both be kept.
		/// </summary>
		private readonly Dictionary<String, CoreFileSystemDirectory[]>	m_directoriesCache = new Dictionary<String, CoreFileSystemDirectory[]>();
		/// <summary>
		/// Null when files are not supported, which is exactly what SupportsFiles tests. Initialize
		/// assigns it once, in the constructor, and it never changes afterwards.
		/// </summary>
		private readonly Dictionary<String, CoreFileSystemFile[]> m_filesCache;
		private readonly Boolean m_ignoreFiles;
		/// <summary>
		/// Guards the four timestamps below, which CacheUpdateFull and CacheUpdatePresentItems use
		/// to drop requests that an earlier run already covered.
		/// </summary>
		private readonly Object m_lastSyncDatesLock = new Object();
		/// <summary>
		/// Time the last full enumeration of files or folders was recorded. A request stamped at or
		/// before this value is skipped for that kind.
		/// </summary>
		private DateTime m_lastProcessedCacheUpdateFullFiles;
		private DateTime m_lastProcessedCacheUpdateFullFolders;
		/// <summary>
		/// Time the last present-item refresh was recorded. SetCacheUpdateTimes advances these on
		/// full runs too, so a full resync also satisfies later present-item requests.
		/// </summary>
		private DateTime m_lastProcessedCacheUpdatePresentItemsFiles;
		private DateTime m_lastProcessedCacheUpdatePresentItemsFolders;
		/// <summary>
		/// True while ContentChanged has at least one subscriber. It is written and read under
		/// m_eventLock.
		/// </summary>
		private volatile Boolean m_isContentsExternallyWatched;
		private readonly Object m_eventLock = new Object();
		private readonly Object m_watchRequestLock = new Object();
		/// <summary>
		/// Number of outstanding WatchRequest calls, whether from this directory's own subscribers
		/// or from watched child directories. The shell registration is kept while this is above
		/// zero.
		/// </summary>
		private Int32 m_watchRequestsReferenceCount;
		/// <summary>
		/// Registration token returned by the file system. Null means nothing is registered, and
		/// UnregisterNotifications relies on that.
		/// </summary>
		private Object m_shellNotificationsRegistrationId;
		/// <summary>
		/// Records whether the parent accepted our WatchRequest, so that WatchRelease releases the
		/// parent only when a reference was really taken there.
		/// </summary>
		private Boolean m_successfullyRegisteredParentNotifications;
		/// <summary>
		/// Local time at which ShouldTriggerContentsUpdate last accepted an update-dir notification
		/// for this directory.
		/// </summary>
		private DateTime m_lastMessageForUpdateDirHandledTime;

		private Boolean	SupportsFiles
		{
			[DebuggerStepThrough][MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_filesCache != null; }
		}

		private Boolean IgnoreFiles
		{
			[DebuggerStepThrough]
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_ignoreFiles; }
		}


		/// <summary>
		/// Taken for reading around lookups and enumeration, and for writing only while a
		/// dictionary slot or an array element is replaced. The same object is also used as a
		/// Monitor through CacheLockOuterWrite, which serializes writers so that a find-then-add
		/// sequence cannot interleave with another writer.
		/// </summary>
		[NotNull]
		private readonly IReadWriteLockable m_cacheLockInnerRw = LockFactory.DefaultInstance.CreateReadWriteLock();


		#endregion


		#region Creation

		/// <summary>
		/// Child constructor. The parent is handed to the base class, and argSupportsFiles decides
		/// whether a files cache exists at all.
		/// </summary>
		protected CoreFileSystemDirectory([NotNull] ShellDirectory argShellDirectory, [NotNull] CoreFileSystemDirectory argParent, Boolean argSupportsFiles, Boolean argIgnoreFiles) : base(argShellDirectory, argParent)
		{
			m_ignoreFiles = argIgnoreFiles;
			Initialize(argSupportsFiles, out m_filesCache);
		}

		/// <summary>
		/// Top-level constructor with explicit file and ignore-files choices.
		/// </summary>
		protected CoreFileSystemDirectory([NotNull] ShellDirectory argShellDirectory, [NotNull] ICoreFileSystem argFileSystem, Boolean argSupportsFiles, Boolean argIgnoreFiles) : base(argShellDirectory, argFileSystem)
		{
			m_ignoreFiles = argIgnoreFiles;
			Initialize(argSupportsFiles, out m_filesCache);
		}



		/// <summary>
		/// Top-level constructor that never keeps a files cache and always sets the ignore-files
		/// flag.
		/// </summary>
		protected CoreFileSystemDirectory([NotNull] ShellDirectory argShellDirectory, [NotNull] ICoreFileSystem argFileSystem) : base(argShellDirectory, argFileSystem)
		{
			if (argShellDirectory == null)
				throw new ArgumentNullException(nameof(argShellDirectory));

			if (argFileSystem == null)
				throw new ArgumentNullException(nameof(argFileSystem));

			Initialize(false, out m_filesCache);
			m_ignoreFiles = true;
		}



		/// <summary>
		/// Uses an out parameter so that the readonly m_filesCache can still be assigned from a
		/// helper; C# allows a readonly field to be passed as out only inside a constructor.
		/// </summary>
		private void Initialize(Boolean argSupportsFiles, out Dictionary<String, CoreFileSystemFile[]> argFilesCache)
		{
			argFilesCache = argSupportsFiles ? new Dictionary<String, CoreFileSystemFile[]>() : null;
		}




		#endregion





		#region Notification handling

		/// <summary>
		/// After the base handling runs, a contents refresh is queued only when some attribute
		/// other than SFGAO_FILESYSTEM changed. Missing old or new attributes count as 0. For
		/// example, attributes that differ only in SFGAO_FILESYSTEM return early, while a change in
		/// SFGAO_HASSUBFOLDER triggers the refresh.
		/// </summary>
		protected override void HandleChanged([CanBeNull] StateChangedEventArgs argS)
		{
			base.HandleChanged(argS);

			if (argS == null)
				return;


			var o = argS.OldAttributes.GetValueOrDefault();
			var n = argS.NewAttributes.GetValueOrDefault();
			if ((~SFGAO.SFGAO_FILESYSTEM & o) == (~SFGAO.SFGAO_FILESYSTEM & n)) 
				return;


			// Asks for both folders and files in Auto mode and stamps the request with the current
			// time, so the timestamp checks do not drop it as old.
			FileSystem.BeginDirectoryContentsRefreshInternal(this, true, true, CancellationToken.None, IntPtr.Zero, new EnumerateOperationTag(ContentsRefreshMode.Auto), DateTime.Now);
		}


		/// <summary>
		/// The shell notification registration belongs to the old shell item. When the location
		/// changes (one side is null, or the parsing paths differ ignoring case) the registration
		/// is dropped and, if any watch reference is still held, made again for the new item.
		/// </summary>
		protected override void OnShellItemChanged([CanBeNull] ShellDirectory argNewValue, [CanBeNull] ShellDirectory argOldValue)
		{
			base.OnShellItemChanged(argNewValue, argOldValue);


			Boolean locationChanged;
			if (argNewValue == null && argOldValue == null)
			{
				locationChanged = false;
			}
			else if (argNewValue == null || argOldValue == null)
			{
				locationChanged = true;
			}
			else
			{
				locationChanged = !String.Equals(argOldValue.ParsingPath, argNewValue.ParsingPath, StringComparison.OrdinalIgnoreCase);
			}


			if (!locationChanged)
				return;


			// The lock order here is the state read lock and then m_watchRequestLock, the same
			// order WatchRequest and WatchRelease use.
			using (CreateDisposableStateLockRead())
			{
				lock (m_watchRequestLock)
				{
					UnregisterNotifications();

					if (m_watchRequestsReferenceCount > 0)
						RegisterForNotifications();
				}
			}
		}



		#endregion

		#region Public properties


		public virtual Boolean IsRoot => false;


		protected virtual Boolean ExpectsMultipleItemsWithTheSameParsingName => false;


		/// <summary>
		/// Adds SFGAO_HASSUBFOLDER to the requested attributes so that AttributeHasSubFolder has a
		/// loaded value to test.
		/// </summary>
		protected override SFGAO RequestedProperties => base.RequestedProperties | SFGAO.SFGAO_HASSUBFOLDER;


		/// <summary>
		/// Logs and returns null when the replacement is missing or is not a directory; otherwise
		/// wraps it with the set of notifications to ignore.
		/// </summary>
		protected override ItemUsageItemInvalidatedEventArgs GetInvalidationArgs(CoreFileSystemItem<ShellDirectory> argReplacement, HashSet<StateChangedEventArgs> argSToIgnore)
		{
			if (argReplacement == null || (argReplacement is CoreFileSystemDirectory) == false)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Invalid invalidation args parameter..");
				return null;
			}

			return new ItemUsageItemInvalidatedEventArgsImpl((CoreFileSystemDirectory)argReplacement, argSToIgnore);
		}


		#endregion


		#region Shell accessor methods



		public Boolean AttributeHasSubFolder
		{
			get
			{
				return TestForAttributes(SFGAO.SFGAO_HASSUBFOLDER);
			}
		}





		#endregion





		#region Clients interfaces


		// ReSharper disable once InconsistentNaming
		private Object CacheLockOuterWrite => m_cacheLockInnerRw;


		/// <summary>
		/// Returns an empty array when files are unsupported. Otherwise, under the read lock, it
		/// flattens every array of the files cache and keeps only non-null items whose Exists is
		/// true. The result is a snapshot, and the anonymous pair only carries each file through
		/// the query.
		/// </summary>
		public ICoreFileSystemFile[] Files
		{
			get
			{
				if (SupportsFiles == false)
					return new CoreFileSystemFile[0];


				using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
				{
					return (from entriesAndFile in m_filesCache.Values.SelectMany(entry => entry, (entry, file) => new { entry, file })
						where entriesAndFile.file != null && entriesAndFile.file.Exists
						select entriesAndFile.file).ToArray();
				}
			}
		}


		/// <summary>
		/// Same flattening as Files, over the directories cache. Cached entries that no longer
		/// exist are filtered out instead of being removed.
		/// </summary>
		public ICoreFileSystemDirectory[] Directories
		{
			get
			{
				using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
				{
					return (from entriesAndDir in m_directoriesCache.Values.SelectMany(entry => entry, (entry, dir) => new { entry, dir })
							where entriesAndDir.dir != null && entriesAndDir.dir.Exists
							select entriesAndDir.dir).ToArray();
				}
			}
		}


		/// <summary>
		/// Looks in the cache first; GetCacheItemByParsingName returns the first item under the
		/// key, whatever its path. On a miss with argLoadIfNotCached, it asks
		/// FileSystem.LoadItemByName to load a directory and looks again. If cancellation was
		/// requested it returns null even when loading succeeded.
		/// </summary>
		public ICoreFileSystemDirectory GetDirectoryByParsingName(String argParsingName, IntPtr argHwnd, Boolean argLoadIfNotCached, Boolean argLoadOnlyExistingItems, CancellationToken argCancelToken)
		{
			if (IsValid == false || String.IsNullOrWhiteSpace(argParsingName))
				return null;

			var res = GetCacheItemByParsingName(argParsingName, m_directoriesCache);
			if (res != null)
				return res;

			if (argLoadIfNotCached)
			{
				FileSystem.LoadItemByName(this, argHwnd, argParsingName, argCancelToken, argLoadOnlyExistingItems, true);

				return argCancelToken.IsCancellationRequested ? null : GetCacheItemByParsingName(argParsingName, m_directoriesCache);
			}

			return null;
		}





		/// <summary>
		/// Same lookup-then-load flow for files. It returns null at once when this directory keeps
		/// no files cache.
		/// </summary>
		public ICoreFileSystemFile GetFileByParsingName(String argParsingName, IntPtr argHwnd, Boolean argLoadIfNotCached, Boolean argLoadOnlyExistingItems, CancellationToken argCancelToken)
		{
			if (SupportsFiles == false)
				return null;

			if (IsValid == false || String.IsNullOrWhiteSpace(argParsingName))
				return null;

			var res = GetCacheItemByParsingName(argParsingName, m_filesCache);
			if (res != null)
				return res;

			if (argLoadIfNotCached)
			{
				FileSystem.LoadItemByName(this, argHwnd, argParsingName, argCancelToken, argLoadOnlyExistingItems, false);

				return argCancelToken.IsCancellationRequested ? null : GetCacheItemByParsingName(argParsingName, m_filesCache);
			}

			return null;
		}



		public Boolean IsParentTo(String argAbsoluteFileSystemPath, Boolean argImmediate = true)
		{
			return IsParentTo(argAbsoluteFileSystemPath, argImmediate, false);
		}

		/// <summary>
		/// The argNotificationsCheck flag is true when NotificationReceived makes the call. The
		/// base version passes only the path and the immediacy flag to the shell item, under the
		/// state read lock.
		/// </summary>
		protected virtual Boolean IsParentTo(String argAbsoluteFileSystemPath, Boolean argImmediate, Boolean argNotificationsCheck)
		{
			using (CreateDisposableStateLockRead())
				return IsValid && ShellItem.IsParentTo(argAbsoluteFileSystemPath, argImmediate);
		}



		/// <summary>
		/// Tries the default name first, then "&lt;default&gt; 1", "&lt;default&gt; 2" and so on.
		/// It retries only while CreateDirectory reports a name conflict; any other failure returns
		/// false. On success argNewName holds the leaf name, not the full path.
		/// </summary>
		public Boolean CreateNewDirectory(IntPtr argHwnd, out String argNewName)
		{
			argNewName = String.Empty;

			if (IsValid == false || AttributeIsFileSystemObject == false)
				return false;


			var path = CoreFileSystem.NewDirectoryDefaultName;
			var counter = 1;

			while (true)
			{
				Boolean conflict;
				if (FileSystem.CreateDirectory(Path.Combine(FileSystemPath, path), argHwnd, out conflict))
				{
					argNewName = path;
					return true;
				}


				if (conflict == false)
					return false;

				path = String.Format("{0} {1}", CoreFileSystem.NewDirectoryDefaultName, counter);
				counter++;
			}
		}





		/// <summary>
		/// Two directories are equal when they are the same instance or GetComparisonData yields
		/// shell items that compare equal with ==. Only when argFileSystemLocationOnly is set does
		/// it fall back to comparing paths without regard to case, and two empty paths are then
		/// treated as not equal.
		/// </summary>
		public Boolean IsEqualTo(ICoreFileSystemDirectory argOther, Boolean argFileSystemLocationOnly)
		{
			if (argOther == null) return false;
			if (ReferenceEquals(this, argOther)) return true;


			String ourPath;
			String ourParentPath;
			ShellItem ourShellItem;
			GetComparisonData(out ourPath, out ourParentPath, out ourShellItem);

			String othersPath;
			String othersParentPath;
			ShellItem othersShellItem;
			((CoreFileSystemDirectory)argOther).GetComparisonData(out othersPath, out othersParentPath, out othersShellItem);

			if (ourShellItem == othersShellItem)
				return true;

			if (!argFileSystemLocationOnly)
				return false;


			if (string.IsNullOrEmpty(ourPath) && string.IsNullOrEmpty(othersPath)) return false;
			return String.Compare(ourPath, othersPath, StringComparison.OrdinalIgnoreCase) == 0;
		}


		/// <summary>
		/// Finds, among this directory's cached children, the one that contains
		/// argAbsoluteFileSystemPath at any depth. The path must lie below this directory. The
		/// candidate child name comes from GetPotentialParentParsingName. On a cache miss with
		/// loading allowed, the child is loaded as a directory only, and the lookup is repeated.
		/// </summary>
		internal CoreFileSystemDirectory InternalUseOnlyGetParentTo(String argAbsoluteFileSystemPath, Boolean argLoadifNotCached, Boolean argLoadExistingOnly, IntPtr argHwnd, CancellationToken argCancelToken)
		{
			if (IsParentTo(argAbsoluteFileSystemPath, false) == false)
				return null;

			var ppn = GetPotentialParentParsingName(argAbsoluteFileSystemPath);
			if (string.IsNullOrEmpty(ppn))
				return null;

			var k = PrepareCacheItemKey(ppn);
			if (string.IsNullOrEmpty(k))
				return null;


			CoreFileSystemDirectory check;
			using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				// Several children can share a normalized key, so the one actually containing the
				// target path is chosen with IsParentTo in non-immediate mode.
				check = GetExistingCacheItemByKeyNoLocking(k, m_directoriesCache).FirstOrDefault(i => i.IsParentTo(argAbsoluteFileSystemPath, false));
			}


			if (argLoadifNotCached == false || check != null)
				return check;


			InternalUseOnlyLoadItemByName(ppn, argLoadExistingOnly, argHwnd, argCancelToken, true);


			using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				return GetExistingCacheItemByKeyNoLocking(k, m_directoriesCache).FirstOrDefault(i => i.IsParentTo(argAbsoluteFileSystemPath, false));
			}
		}



		/// <summary>
		/// The base version asks Utilities.GetNextDirectoryName with this directory's
		/// FileSystemPath and the target path. Derived classes can override it.
		/// </summary>
		protected virtual String GetPotentialParentParsingName([NotNull] String argTargetFileSystemPath)
		{
			return Utilities.GetNextDirectoryName(FileSystemPath, argTargetFileSystemPath);
		}



		/// <summary>
		/// argForceDicectoryLoadOnly decides what is loaded: null loads both kinds, true loads only
		/// a directory, and false loads only a file, which also needs SupportsFiles. The whole
		/// method runs under the state read lock and does nothing when this directory is invalid or
		/// the name is blank.
		/// </summary>
		internal void InternalUseOnlyLoadItemByName(String argParsingName, Boolean argDontLoadNonExisting, IntPtr argHwnd, CancellationToken argToken, Boolean? argForceDicectoryLoadOnly)
		{
			using (CreateDisposableStateLockRead())
			{
				if (IsValid == false || String.IsNullOrWhiteSpace(argParsingName))
					return;


				var loadDirectory = argForceDicectoryLoadOnly == null || argForceDicectoryLoadOnly.Value;
				var loadFile = SupportsFiles && (argForceDicectoryLoadOnly == null || argForceDicectoryLoadOnly.Value == false);

				if (loadFile == false && loadDirectory == false)
					return;


				Boolean isFolder = false;
				SFGAO attribs = 0;
				ShellItemUnknown item = null;

				// When this directory is offline, no shell lookup is tried; item stays null and
				// control moves to the offline branch.
				if (IsOnlineNoLock)
				{
					item = ShellItem.GetItemByName(argHwnd, argParsingName, ref attribs, out isFolder);
				}

				// The name did not resolve. Unless only existing items are wanted, a simple
				// offline item is cached in its place. An already cached entry is updated only if
				// it is currently online, so offline entries keep their state.
				if (item == null)
				{
					if (argDontLoadNonExisting)
						return;

					using (var offLineItem = GetOfflineShellItemForParsingName(argParsingName))
					{
						if (offLineItem == null)
							return;


						if (loadFile)
						{
							Boolean wasNew;
							var shellFile = FileSystem.InternalUseOnlyUnknownToFile(offLineItem);

							var itemToUpdate = AddItemToCache(shellFile, m_filesCache, s_createFileAction, out wasNew);

							if (itemToUpdate != null && wasNew == false)
							{
								if (itemToUpdate.IsOnline)
								{
									itemToUpdate.InternalUseOnlyExposedUpdateShellItem(shellFile, false, false);
									FileSystem.BeginLoadItemAttributes(itemToUpdate, CancellationToken.None, DateTime.Now);
								}
							}
						}


						if (loadDirectory)
						{
							Boolean wasNew;
							var shellDirectory = FileSystem.InternalUseOnlyUnknownToDirectory(offLineItem);
							var itemToUpdate = AddItemToCache(shellDirectory, m_directoriesCache, s_createDirAction, out wasNew);

							if (itemToUpdate != null && wasNew == false)
							{
								if (itemToUpdate.IsOnline)
								{
									itemToUpdate.UpdateShellItem(shellDirectory, false, false);
									FileSystem.BeginLoadItemAttributes(itemToUpdate, CancellationToken.None, DateTime.Now);
								}
							}
						}
					}

					return;
				}


				// A found item goes into the directories cache when a directory was requested or
				// the shell reports a folder. For example, a null flag and a folder give
				// loadDirectory and loadFile both true, so the item lands in both caches when
				// files are supported.
				if (loadDirectory || isFolder)
				{
					Boolean wasNew;
					var shellDirectory = FileSystem.InternalUseOnlyUnknownToDirectory(item);
					var itemToUpdate = AddItemToCache(shellDirectory, m_directoriesCache, s_createDirAction, out wasNew);

					if (itemToUpdate != null && wasNew == false)
					{
						itemToUpdate.UpdateShellItem(shellDirectory, false, false);
						FileSystem.BeginLoadItemAttributes(itemToUpdate, CancellationToken.None, DateTime.Now);
					}
				}

				// With the flag true and an item that is not a folder, loadFile is false but
				// isFolder is false, so the item is also cached as a file when files are
				// supported.
				if (SupportsFiles)
				{
					if (loadFile || isFolder == false)
					{
						Boolean wasNew;
						var shellFile = FileSystem.InternalUseOnlyUnknownToFile(item);
						var itemToUpdate = AddItemToCache(shellFile, m_filesCache, s_createFileAction, out wasNew);

						if (itemToUpdate != null && wasNew == false)
						{
							itemToUpdate.InternalUseOnlyExposedUpdateShellItem(shellFile, false, false);
							FileSystem.BeginLoadItemAttributes(itemToUpdate, CancellationToken.None, DateTime.Now);
						}
					}
				}
			}
		}



		/// <summary>
		/// Returns null for an empty name; otherwise returns whatever simple item this directory's
		/// shell item builds for the name. Derived classes can override it.
		/// </summary>
		protected virtual ShellItemUnknown GetOfflineShellItemForParsingName(String argParsingName)
		{
			if (String.IsNullOrEmpty(argParsingName))
				return null;

			return ShellItemNoLock.GetSimpleItemByName(argParsingName);
		}





		/// <summary>
		/// Enumerates the directory and reconciles both caches with the result. An invalidated
		/// instance forwards the call to its replacement. Requests that are not newer than the last
		/// recorded full run are dropped for that kind. An offline directory is reconciled against
		/// empty results. Timestamps are taken when the lock is entered and written either up front
		/// or on completion.
		/// </summary>
		private void CacheUpdateFull(Boolean argIncludeFiles, Boolean argIncludeFolders, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			if (argToken.IsCancellationRequested)
				return;


			// Files are asked for only when files are supported; if neither kind remains, there is
			// nothing to do.
			argIncludeFiles = argIncludeFiles && SupportsFiles;
			if (argIncludeFiles == false && argIncludeFolders == false)
				return;


			var useReleasedInstance = false;
			CoreFileSystemDirectory releasedInstance = null;
			ShellDirectory shellDir = null;
			using (CreateDisposableStateLockRead())
			{
				if (IsInvalidated)
				{
					useReleasedInstance = true;
					releasedInstance = (CoreFileSystemDirectory)ReplacementItemNoLock;
				}
				else
				{
					if (IsOnlineNoLock)
						shellDir = ShellItemNoLock;
				}
			}

			if (useReleasedInstance)
			{
				releasedInstance?.CacheUpdateFull(argIncludeFiles, argIncludeFolders, argHwnd, argToken, argRequestTime);
				return;
			}


			Boolean shouldReleaseTime = false;
			DateTime now;
			lock (m_lastSyncDatesLock)
			{
				now = DateTime.Now;
				// Example: with the last full files run recorded at 10:00:05, a request made at
				// 10:00:03 skips files and one made at 10:00:07 goes ahead. A null request time is
				// never dropped.
				if (argIncludeFiles && argRequestTime != null && argRequestTime.Value <= m_lastProcessedCacheUpdateFullFiles)
					argIncludeFiles = false;

				if (argIncludeFolders && argRequestTime != null && argRequestTime.Value <= m_lastProcessedCacheUpdateFullFolders)
					argIncludeFolders = false;

				if (argIncludeFiles == false && argIncludeFolders == false)
					return;


				// A token that cannot be cancelled gets its timestamps written before the work
				// starts, so concurrent duplicate requests are dropped at once. Those stamps stay
				// even if the run later stops early.
				if (argToken.CanBeCanceled == false)
				{
					shouldReleaseTime = true;
					SetCacheUpdateTimes(now, argIncludeFiles, argIncludeFolders, true);
				}
			}



			var releaseTime = false;
			try
			{
				// Offline: passing empty lists makes AlignCachePresentItems treat every cached
				// entry as absent, so each existing one is queued for a refresh. Nothing is
				// removed from the cache.
				if (shellDir == null)
				{
					AlignCacheWithResults(new List<CoreFileSystemDirectory>(0), SupportsFiles ? new List<CoreFileSystemFile>() : null);
					releaseTime = true;
					return;
				}



				var presentDirs = argIncludeFolders ? new List<CoreFileSystemDirectory>() : null;
				var presentFiles = argIncludeFiles ? new List<CoreFileSystemFile>() : null;
				// Each entry pairs a child shell item with a flag that is true for folders.
				foreach (var entry in shellDir.GetContents(argHwnd, IsContentWatchedExternally, argToken))
				{
					if (argToken.IsCancellationRequested)
						return;

					// Each entry is handled under the state read lock. Invalidation ends the run
					// without writing timestamps. If the shell item was swapped during
					// enumeration, a new full resync is queued against the current item and this
					// run stops.
					using (CreateDisposableStateLockRead())
					{
						if (IsInvalidated)
							return;

						if (ReferenceEquals(shellDir, ShellItemNoLock) == false)
						{
							FileSystem.BeginDirectoryContentsRefreshInternal(this, argIncludeFolders, argIncludeFiles, argToken, argHwnd, new EnumerateOperationTag(ContentsRefreshMode.FullResync), DateTime.Now);
							return;
						}
						
						if (entry.Value)
						{
							if (argIncludeFolders == false)
								continue;

							Boolean wasNew;
							var dir = AddItemToCache(FileSystem.InternalUseOnlyUnknownToDirectory(entry.Key), m_directoriesCache, s_createDirAction, out wasNew);
							if (dir == null)
								continue;

							presentDirs.Add(dir);

							// A known directory that was cached as not existing is checked again:
							// an offline one validates its offline state right away, and an online
							// one gets an attribute load queued.
							if (wasNew == false && dir.Exists == false)
							{
								if (dir.IsOnline == false)
								{
									dir.InternalUseOnlyValidateOfflineState(argHwnd, argToken);
									continue;
								}

								FileSystem.BeginLoadItemAttributes(dir, CancellationToken.None, DateTime.Now);
							}
						}
						else
						{
							if (argIncludeFiles == false)
								continue;


							Boolean wasNew;
							var file = AddItemToCache(FileSystem.InternalUseOnlyUnknownToFile(entry.Key), m_filesCache, s_createFileAction, out wasNew);

							if (file == null)
								continue;

							presentFiles.Add(file);

							// Known files are reloaded when they were cached as not existing, or
							// when they sit on a network drive even if they exist.
							if (wasNew == false && (file.Exists == false || IsInNetworkShare(file)))
							{
								if (file.IsOnline == false)
								{
									file.InternalUseOnlyValidateOfflineState(argHwnd, argToken);
									continue;
								}

								FileSystem.BeginLoadItemAttributes(file, CancellationToken.None, DateTime.Now);
							}
						}
					}
				}

				// Reached only after the enumeration has finished, so the timestamps written in
				// the finally block mean a complete pass.
				AlignCacheWithResults(presentDirs, presentFiles);
				releaseTime = true;
			}
			finally 
			{
				// Timestamps are written only when the run completed; an early abort through
				// cancellation, invalidation or a restart leaves releaseTime false.
				if (releaseTime && shouldReleaseTime == false)
					SetCacheUpdateTimes(now, argIncludeFiles, argIncludeFolders, true);
			}
		}

		/// <summary>
		/// Compares the file path's root with each drive's Name using ordinal, case-sensitive
		/// equality. For example, a root "Z:\" matching a drive named "Z:\" of type Network gives
		/// true, and a root that matches no drive gives false. The drive list is read again on
		/// every call.
		/// </summary>
		private static Boolean IsInNetworkShare(CoreFileSystemFile file)
		{
			var pathSprig = Path.GetPathRoot(file.FileSystemPath);
			if (pathSprig == null)
				return false;

			foreach (var d in System.IO.DriveInfo.GetDrives())
			{
				if (pathSprig.Equals(d.Name))
					return d.DriveType == DriveType.Network;
			}

			return false;
		}


		/// <summary>
		/// Timestamps only move forward. The present-items stamp is always raised for the requested
		/// kinds, and the full stamp only when argIncludeFullUpdate is set. Callers that already
		/// hold m_lastSyncDatesLock can call it, because Monitor locks are reentrant.
		/// </summary>
		private void SetCacheUpdateTimes(DateTime argValue, Boolean argFiles, Boolean argFolders, Boolean argIncludeFullUpdate)
		{
			lock (m_lastSyncDatesLock)
			{
				if (argFiles)
				{
					if(argIncludeFullUpdate && m_lastProcessedCacheUpdateFullFiles < argValue)
						m_lastProcessedCacheUpdateFullFiles = argValue;

					if (m_lastProcessedCacheUpdatePresentItemsFiles < argValue)
						m_lastProcessedCacheUpdatePresentItemsFiles = argValue;
				}

				if (argFolders)
				{
					if (argIncludeFullUpdate && m_lastProcessedCacheUpdateFullFolders < argValue)
						m_lastProcessedCacheUpdateFullFolders = argValue;

					if (m_lastProcessedCacheUpdatePresentItemsFolders < argValue)
						m_lastProcessedCacheUpdatePresentItemsFolders = argValue;
				}
			}
		}



		/// <summary>
		/// Does not enumerate the directory. Under the read lock it queues, for every cached item
		/// of the requested kinds, an attribute load when the item is online or an offline-state
		/// check when it is not. Callers must clear argIncludeFiles when files are unsupported,
		/// because m_filesCache is then null.
		/// </summary>
		private void CacheUpdatePresentItems(Boolean argIncludeFiles, Boolean argIncludeFolders, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			if (argToken.IsCancellationRequested)
				return;

			if (argIncludeFiles == false && argIncludeFolders == false)
				return;



			using (CreateDisposableStateLockRead())
			{
				if (IsInvalidated)
					return;


				DateTime now;
				lock (m_lastSyncDatesLock)
				{
					now = DateTime.Now;

					if (argIncludeFiles && argRequestTime != null && argRequestTime.Value <= m_lastProcessedCacheUpdatePresentItemsFiles)
						argIncludeFiles = false;

					if (argIncludeFolders && argRequestTime != null && argRequestTime.Value <= m_lastProcessedCacheUpdatePresentItemsFolders)
						argIncludeFolders = false;

					if (argIncludeFolders == false && argIncludeFiles == false)
						return;


					// The stamps are written before the work is queued, so an overlapping request
					// stamped no later than this one is skipped.
					SetCacheUpdateTimes(now, argIncludeFiles, argIncludeFolders, false);
				}


				using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
				{
					if (argIncludeFiles)
					{
						foreach (var entry in m_filesCache.Values)
						{
							foreach (var f in entry)
							{
								if (f.IsOnline)
									FileSystem.BeginLoadItemAttributes(f, CancellationToken.None, now);
								else
									FileSystem.BeginValidateItemOfflineState(f, IntPtr.Zero, CancellationToken.None, now);
							}
						}
					}

					if (argIncludeFolders)
					{
						foreach (var entry in m_directoriesCache.Values)
						{
							foreach (var d in entry)
							{
								if (d.IsOnline)
									FileSystem.BeginLoadItemAttributes(d, CancellationToken.None, now);
								else
									FileSystem.BeginValidateItemOfflineState(d, IntPtr.Zero, CancellationToken.None, now);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Refreshes files, when supported, and folders; the mode comes from the tag.
		/// </summary>
		internal void InternalUseOnlyRefreshContents(Object argTag, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			RefreshContents(argTag, argHwnd, argToken, argRequestTime, SupportsFiles, true);
		}


		internal void InternalUseOnlyReloadDirectories(Object argTag, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			RefreshContents(argTag, argHwnd, argToken, argRequestTime, false, true);
		}


		internal void InternalUseOnlyReloadFiles(Object argTag, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime)
		{
			if (SupportsFiles == false)
				return;

			RefreshContents(argTag, argHwnd, argToken, argRequestTime, true, false);
		}


		/// <summary>
		/// argTag must be null or an EnumerateOperationTag, and null means FullResync. Auto runs a
		/// full resync while ContentChanged has subscribers and a present-items refresh otherwise.
		/// Every branch masks files with SupportsFiles.
		/// </summary>
		private void RefreshContents(Object argTag, IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime, Boolean argFiles, Boolean argFolders)
		{
			var t = (EnumerateOperationTag)argTag;

			switch (t == null ? ContentsRefreshMode.FullResync : t.Mode)
			{
				case ContentsRefreshMode.FullResync:
					CacheUpdateFull(argFiles && SupportsFiles, argFolders, argHwnd, argToken, argRequestTime);
					break;
				case ContentsRefreshMode.UpdatePresent:
					CacheUpdatePresentItems(argFiles && SupportsFiles, argFolders, argHwnd, argToken, argRequestTime);
					break;
				case ContentsRefreshMode.Auto:
					if (IsContentWatchedExternally)
					{
						CacheUpdateFull(argFiles && SupportsFiles, argFolders, argHwnd, argToken, argRequestTime);
					}
					else
						CacheUpdatePresentItems(argFiles && SupportsFiles, argFolders, argHwnd, argToken, argRequestTime);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Carries the refresh mode through the file system's queued operations, which pass it back
		/// as an untyped tag.
		/// </summary>
		protected class EnumerateOperationTag
		{
			public readonly ContentsRefreshMode Mode;

			public EnumerateOperationTag(ContentsRefreshMode argMode)
			{
				Mode = argMode;
			}
		}


		protected enum ContentsRefreshMode
		{
			FullResync,
			UpdatePresent,
			Auto
		}



		#region Cache accessors


		/// <param name="argWasNew">True if we created the item, False if it already existed.</param>
		private TContents AddItemToCache<TContents, TUnderlying>([NotNull] TUnderlying argUnderlyingItem, [NotNull] Dictionary<String, TContents[]> argCache, Func<CoreFileSystemDirectory, TUnderlying, TContents> argItemCreate, out Boolean argWasNew)
			where TContents : CoreFileSystemItemBase where TUnderlying : ShellItem
		{
			// Find-or-create for a shell item. The key comes from the parsing name, and within the
			// key's array the match is by file-system path. For example, "Report " and "report"
			// both give the key "REPORT" but are kept apart if their paths differ. Null, invalid
			// or unkeyable input returns null with argWasNew false.
			argWasNew = false;
			if (argCache == null || argUnderlyingItem == null || argUnderlyingItem.IsValid == false)
				return default(TContents);


			var k = PrepareCacheItemKey(argUnderlyingItem.ParsingName);
			if (string.IsNullOrEmpty(k))
				return default(TContents);


			TContents check = default(TContents);
			// Holding CacheLockOuterWrite across the lookup, the creation and the insertion stops
			// two writers from creating the same child twice. The inner write lock is held only
			// while the array is swapped in.
			lock (CacheLockOuterWrite)
			{
				TContents[] arr;

				if (argCache.TryGetValue(k, out arr))
				{
					check = arr.FirstOrDefault(i => FileSystemUtilities.ArePathsEqual(i.FileSystemPath, argUnderlyingItem.FileSystemPath));
				}



				if (check == null)
				{
					argWasNew = true;
					// The factory refreshes the new item before it is published in the cache.
					check = argItemCreate(this, argUnderlyingItem);
					using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
					{
						if (arr == null)
						{
							arr = new TContents[] { check };
						}
						else
						{
							Array.Resize(ref arr, arr.Length + 1);
							arr[arr.Length - 1] = check;
						}

						argCache[k] = arr;
					}
				}
			}


			// The created notification is raised after both locks have been released.
			if (argWasNew)
				check.ForceCreatedNotification();


			return check;
		}


		/// <summary>
		/// Child directories built here always keep a files cache and do not ignore files. Derived
		/// classes can override this to create other directory types.
		/// </summary>
		protected virtual CoreFileSystemDirectory CreateDirectoryCore(ShellDirectory argDirectory)
		{
			var createdDirectory = new CoreFileSystemDirectory(argDirectory, this, true, false);
			return createdDirectory;
		}


		protected virtual CoreFileSystemFile CreateFileCore(ShellFile argFile)
		{
			var createdFile = new CoreFileSystemFile(argFile, this);
			return createdFile;
		}



		/// <summary>
		/// Static adapter used through s_createDirAction. It runs the first refresh on the new
		/// directory before AddItemToCache stores it.
		/// </summary>
		[NotNull]
		private static CoreFileSystemDirectory CreateDirectory([NotNull] CoreFileSystemDirectory argOwner, [NotNull] ShellDirectory argDirectory)
		{
			var created = argOwner.CreateDirectoryCore(argDirectory);
			created.RefreshItemCore(false, true, CancellationToken.None, null, true);
			return created;
		}


		/// <summary>
		/// Static adapter used through s_createFileAction, doing the same for files.
		/// </summary>
		[NotNull]
		private static CoreFileSystemFile CreateFile([NotNull] CoreFileSystemDirectory argOwner, [NotNull] ShellFile argFile)
		{
			var created = argOwner.CreateFileCore(argFile);
			created.InternalUseOnlyExposedRefreshCore(false, true, null, true);
			return created;
		}


		/// <summary>
		/// Does nothing when both lists are null. Otherwise it reconciles directories, and files
		/// only when supported; a null list skips that kind.
		/// </summary>
		private void AlignCacheWithResults(List<CoreFileSystemDirectory> argPresentDirs, List<CoreFileSystemFile> argPresentFiles)
		{
			if (argPresentDirs == null && argPresentFiles == null)
				return;


			AlignCachePresentItems(argPresentDirs, m_cacheLockInnerRw, m_directoriesCache);

			if (SupportsFiles)
				AlignCachePresentItems(argPresentFiles, m_cacheLockInnerRw, m_filesCache);
		}



		/// <summary>
		/// Matches each cached item by reference against the present list. A cached item missing
		/// from the list but still marked existing is queued for a refresh; a matched item is
		/// removed from the list, shrinking later searches, and is refreshed if it was cached as
		/// not existing. Example: cache {A existing, B not existing} with present [B] queues
		/// refreshes for A and B. Cache entries are never removed here.
		/// </summary>
		private static void AlignCachePresentItems<T>(List<T> argPresentItems, IReadWriteLockable argReadLock, Dictionary<String, T[]> argCache)
			where T : CoreFileSystemItemBase
		{
			if (argPresentItems == null)
				return;

			using (argReadLock.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				foreach (var entry in argCache)
				{
					foreach (var dir in entry.Value)
					{
						int index = -1;
						for (var j = 0; j < argPresentItems.Count; j++)
						{
							if (ReferenceEquals(argPresentItems[j], dir))
							{
								index = j;
								break;
							}
						}

						if (index == -1 && dir.Exists)
						{
							dir.FileSystem.BeginRefreshItem(dir, CancellationToken.None, DateTime.Now);
							continue;
						}

						if (index != -1)
						{
							argPresentItems.RemoveAt(index);

							if (dir.Exists == false)
								dir.FileSystem.BeginRefreshItem(dir, CancellationToken.None, DateTime.Now);
						}
					}
				}
			}
		}



		/// <summary>
		/// Returns the first item stored under the key, without matching by path, or default when
		/// the cache is null or the name is blank.
		/// </summary>
		private T GetCacheItemByParsingName<T>(String argParsingName, Dictionary<String, T[]> argCache) where T : CoreFileSystemItemBase
		{
			if (argCache == null)
				return default(T);

			if (String.IsNullOrWhiteSpace(argParsingName))
				return default(T);


			var k = PrepareCacheItemKey(argParsingName);
			using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				return GetExistingCacheItemByKeyNoLocking(k, argCache).FirstOrDefault();
			}
		}




		private static String PrepareCacheItemKey(String argItemParsisngName)
		{
			// Keys ignore case and any trailing separators or spaces, so "Foo\\ " and "foo" map to
			// the same entry; one key can still hold several items that differ by path. A root named
			// by the separator alone ("/") keeps it.
			var key = argItemParsisngName.TrimEnd(Utilities.DirectorySeparatorChar, ' ');
			return (key.Length == 0 ? argItemParsisngName.Trim() : key).ToUpperInvariant();
		}



		/// <summary>
		/// Returns the stored array itself, so the caller must hold a cache lock while using it. A
		/// missing key yields an empty array, so FirstOrDefault and Any can be used directly.
		/// </summary>
		[NotNull]
		private T[] GetExistingCacheItemByKeyNoLocking<T>(String argKey, Dictionary<String, T[]> argCache) where T : CoreFileSystemItemBase
		{
			T[] arr;
			if (argCache.TryGetValue(argKey, out arr) == false)
				return new T[0];

			return arr;
		}


		#endregion


		#endregion





		#region Desktop message handling



		#region Notifications registration/handling Events


		/// <summary>
		/// The first subscriber, meaning a null or empty invocation list, marks the contents as
		/// watched and takes one watch reference once m_eventLock has been released. Later
		/// subscribers only join the delegate.
		/// </summary>
		public event CoreDirectoryContentChangedHandler ContentChanged
		{
			add
			{
				var idle = false;
				lock (m_eventLock)
				{
					if (ContentChangedPrivate == null || ContentChangedPrivate.GetInvocationList().Length == 0)
					{
						m_isContentsExternallyWatched = true;

						idle = true;
					}

					ContentChangedPrivate += value;
				}

				if (idle)
					WatchRequest();
			}


			remove
			{
				var idle = false;

				lock (m_eventLock)
				{
					var hadSubscribers = ContentChangedPrivate != null && ContentChangedPrivate.GetInvocationList().Length != 0;
					ContentChangedPrivate -= value;
					// Removing the last subscriber releases the single watch reference taken for
					// subscribers as a whole. A remove on an already empty list does not call
					// WatchRelease again.
					if (hadSubscribers && (ContentChangedPrivate == null || ContentChangedPrivate.GetInvocationList().Length == 0))
					{
						m_isContentsExternallyWatched = false;

						idle = true;
					}
				}


				if (idle)
					WatchRelease();
			}
		}




		/// <summary>
		/// Decides whether notifications about children that are not yet cached add new entries,
		/// and whether an Auto refresh runs a full resync.
		/// </summary>
		protected Boolean IsContentWatchedExternally
		{
			get
			{
				lock (m_eventLock)
				{
					return m_isContentsExternallyWatched;
				}
			}
		}



		private event CoreDirectoryContentChangedHandler ContentChangedPrivate;


		/// <summary>
		/// The null-conditional call reads the delegate once, so a subscriber removed concurrently
		/// cannot cause a null dereference.
		/// </summary>
		public void InternalRaiseContentChanged(CoreFileSystemItemBase item, StateChangedEventArgs args)
		{
			ContentChangedPrivate?.Invoke(this, item, args);
		}


		#endregion



		#region Notifications registration/handling





		/// <returns><see langword="true" /> if registered to receive notifications for this item or any of it's parents. <see langword="False" /> if failed to do so.</returns>
		internal Boolean WatchRequest()
		{
			// The first request registers shell notifications here and then calls WatchRequest on
			// the parent, so the chain climbs until it reaches a directory that is already
			// watched. For example, watching B in A\B when nothing is watched gives B and A one
			// reference each. A failed registration leaves the count unchanged and returns false,
			// while a failure at the parent is only recorded.
			using (CreateDisposableStateLockRead())
			{
				if (IsValidNoLock == false)
					return default(Boolean);


				lock (m_watchRequestLock)
				{
					if (m_watchRequestsReferenceCount == 0)
					{
						if (RegisterForNotifications())
						{
							if (Parent != null)
								m_successfullyRegisteredParentNotifications = ((CoreFileSystemDirectory)Parent).WatchRequest();
						}
						else
						{
							return false;
						}
					}

					m_watchRequestsReferenceCount++;

					return true;
				}
			}
		}




		/// <summary>
		/// The call that drops the count from 1 to 0 unregisters and releases the parent, but only
		/// if the parent accepted the earlier request. It returns false when the count was already
		/// 0.
		/// </summary>
		internal Boolean WatchRelease()
		{
			using (CreateDisposableStateLockRead())
			{
				lock (m_watchRequestLock)
				{
					if (m_watchRequestsReferenceCount == 1)
					{
						UnregisterNotifications();

						if (Parent != null)
						{
							if(m_successfullyRegisteredParentNotifications)
								((CoreFileSystemDirectory)Parent).WatchRelease();

							m_successfullyRegisteredParentNotifications = false;
						}
					}

					if (m_watchRequestsReferenceCount > 0)
						m_watchRequestsReferenceCount--;
					else
						return false;

					return true;
				}
			}
		}



		/// <summary>
		/// A leftover token is logged and unregistered first so that only one registration exists
		/// at a time. Registration covers immediate children only. The extra-notification hook runs
		/// only after a successful registration.
		/// </summary>
		private Boolean RegisterForNotifications()
		{
			if (m_shellNotificationsRegistrationId != null)
			{
				FileSystemLog.LogLineAndDebugFail("WARNING: Attempt to register for notification while still having previous token held");
				UnregisterNotifications();
			}

			m_shellNotificationsRegistrationId = FileSystem.InternalUseonlyRegisterForDirectoryNotificatons(ShellItemNoLock, NOTIFICATION_REGISTER_ATTRIBUTES, ShellNotificationsManager.RecursiveMode.ImmediateOnly, NotificationReceived);

			if (m_shellNotificationsRegistrationId == null)
			{
				FileSystemLog.LogLine(true, "ERROR: Failed to register item watcher {0}", DisplayPath);
				return false;
			}


			RegisterForAdditionalNotifications();
			return true;
		}



		/// <summary>
		/// Safe to call repeatedly: with no token it does nothing, and the extra-notification hook
		/// is undone only when a token was held.
		/// </summary>
		private void UnregisterNotifications()
		{
			if (m_shellNotificationsRegistrationId != null)
			{
				FileSystem.InternalUseOnlyUnregisterDirectoryNotifications(m_shellNotificationsRegistrationId);

				m_shellNotificationsRegistrationId = null;

				UnregisterAdditionalNotifications();
			}
		}


		/// <summary>
		/// Empty in the base class. It is called after each successful registration, and its
		/// counterpart after each unregistration.
		/// </summary>
		protected virtual void RegisterForAdditionalNotifications()
		{
			
		}

		protected virtual void UnregisterAdditionalNotifications()
		{

		}


		/// <summary>
		/// Handles one shell change event. Non-disk events are ignored, and an offline directory
		/// first re-checks its offline state. Under the state write lock the item must be an
		/// immediate child, pass PreFilterMessage and produce a cache key before it is sent to the
		/// handler for its event type.
		/// </summary>
		private void NotificationReceived(SHCNE argNotificationType, ShellItemUnknown argItem1, ShellItemUnknown argItem2, Char[] argFreeSpaceChangedDriveLetters, DateTime argTimeReceived)
		{
			if ((argNotificationType & SHCNE.SHCNE_DISKEVENTS) == 0)
				return;



			if (argItem1 == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : received notification with null item. {0} : {1}", argNotificationType, DisplayPath);
				return;
			}


			if (!IsOnline)
			{
				InternalUseOnlyValidateOfflineState(IntPtr.Zero, CancellationToken.None);
			}


			lock (LockStateWriteOuter)
			{
				var localItem = ShellItemNoLock;
				if (localItem == null)
				{
					FileSystemLog.LogLineAndDebugFail("ERROR : notifications : receiver of a notification has no ShellItem!. {0} ", argNotificationType);
					return;
				}

				var isFileSystemItem = localItem.IsSimple == false;



				// Items without a file-system path are checked by shell parenthood; the others are
				// checked by path, with the notifications flag set.
				if (String.IsNullOrEmpty(argItem1.FileSystemPath))
				{
					if (localItem.IsParentTo(argItem1, true) == false)
					{
						FileSystemLog.LogLine("ERROR : Notifications : Received notification for non-immediate child. {0} , {1}  ({2}, {3})", argNotificationType, localItem.IsParentTo(argItem1, false), ParsingPath, argItem1.ParsingPath);
						return;
					}
				}
				else
				{
					if (IsParentTo(argItem1.FileSystemPath, true, true) == false)
					{
						FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : Received notification for non-immediate child. {0}, {1} ({2}, {3})", argNotificationType, IsParentTo(argItem1.FileSystemPath, false), DisplayPath, argItem1.FileSystemPath);
						return;
					}
				}


				if (PreFilterMessage(argNotificationType, argItem1, argItem2, argTimeReceived) == false)
					return;

				String k, itemParsingName, itemFileSystemPath;
				k = GetCacheKeyFromItem(argItem1, out itemParsingName, out itemFileSystemPath);

				if (String.IsNullOrEmpty(k))
				{
					FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : Unable to retrieve item Cache ID {0}, {1}, {2}", argNotificationType, DisplayPath, argItem1.ParsingName);
					return;
				}


				switch (argNotificationType)
				{
					case SHCNE.SHCNE_CREATE:
					case SHCNE.SHCNE_MKDIR:
						HandleItemCreate(k, itemParsingName, itemFileSystemPath);
						break;

					case SHCNE.SHCNE_DELETE:
					case SHCNE.SHCNE_RMDIR:
						HandleItemDelete(k, itemParsingName, itemFileSystemPath);
						break;

					case SHCNE.SHCNE_ATTRIBUTES:
					case SHCNE.SHCNE_UPDATEITEM:
						HandleItemUpdate(k, itemParsingName, itemFileSystemPath, argTimeReceived);
						break;

					case SHCNE.SHCNE_UPDATEDIR:
						HandleDirectoryContentsUpdate(k, itemParsingName, itemFileSystemPath, argTimeReceived);
						break;

					// An item rename is handled as creating the destination and deleting the
					// source. A folder rename instead moves the cached directory object to its new
					// key, so existing references to it stay in use.
					case SHCNE.SHCNE_RENAMEITEM:
						String destK;
						String destItemParsingName;
						String destItemFileSystemPath;
						destK = GetCacheKeyFromItem(argItem2, out destItemParsingName, out destItemFileSystemPath);


						HandleItemCreate(destK, destItemParsingName, destItemFileSystemPath);
						HandleItemDelete(k, itemParsingName, itemFileSystemPath);
						break;

					case SHCNE.SHCNE_RENAMEFOLDER:
						HandleItemRename(k, itemFileSystemPath, argItem2, true);
						break;


					// Any other disk event that gets past the filter is only logged.
					default:
						FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : Unknown notification received : {0} in {1}", argNotificationType, DisplayPath);
						break;
				}
			}
		}






		/// <summary>
		/// Resolves the notified item again through this directory, allowing offline items, so a
		/// deleted child still resolves. If that returns null the notification's own item is used.
		/// The resolved name and path are returned along with the key.
		/// </summary>
		[CanBeNull]
		private String GetCacheKeyFromItem([NotNull] ShellItemUnknown argItem, out String argItemParsingName, out String argItemFileSystemPath)
		{
			Boolean isFolder;
			using (var item = GetShellItemByParsingNameMatchingFileSystemPath(argItem.ParsingName, argItem.FileSystemPath, out isFolder, true))
			{
				var newItem = item ?? argItem;

				argItemParsingName = newItem.ParsingName;
				argItemFileSystemPath = newItem.FileSystemPath;

				return PrepareCacheItemKey(newItem.ParsingName);
			}
		}



		/// <summary>
		/// The base version accepts every notification; overrides can reject some before any cache
		/// work is done.
		/// </summary>
		protected virtual Boolean PreFilterMessage(SHCNE argNotificationType, ShellItemUnknown argItem1, ShellItemUnknown argItem2, DateTime argTimeReceived)
		{
			return true;
		}



		/// <summary>
		/// Resolves only existing items. Cache entries already at that path, folder or file, get
		/// the new shell item and an attribute load. New entries are added only while contents are
		/// watched, and only for a kind not already handled.
		/// </summary>
		private void HandleItemCreate(String argItemCacheId, String argItemParsingName, String argItemFileSystemPath)
		{

			Boolean isFolder;
			using (var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(argItemParsingName, argItemFileSystemPath, out isFolder, false))
			{
				if (shellItem == null)
				{
					FileSystemLog.LogLine(true, "INFO : Unable to retrieve shell item for item in response to create event, skipping : {0} - {1}", argItemParsingName, argItemFileSystemPath);
					return;
				}


				Boolean handledFile;
				Boolean handledFolder;
				UpdateExistingCacheItemsWithShellItem(argItemCacheId, argItemFileSystemPath, DateTime.Now, shellItem, out handledFile, out handledFolder);


				if (IsContentWatchedExternally == false)
					return;


				if (isFolder && handledFolder == false)
				{
					var newDir = FileSystem.InternalUseOnlyUnknownToDirectory(shellItem);
					var created = AddItemToCache(newDir, m_directoriesCache, s_createDirAction, out var wasNew);
					if (created != null && wasNew == false)
					{
						created.UpdateShellItem(newDir, false, false);

						if (created.Exists == false)
							FileSystem.BeginLoadItemAttributes(created, CancellationToken.None, DateTime.Now);
					}
				}

				if (isFolder == false && handledFile == false && SupportsFiles)
				{
					var newFile = FileSystem.InternalUseOnlyUnknownToFile(shellItem);
					var created = AddItemToCache(newFile, m_filesCache, s_createFileAction, out var wasNew);
					if (wasNew == false && created != null)
					{
						created.InternalUseOnlyExposedUpdateShellItem(newFile, false, false);

						if (created.Exists == false)
							FileSystem.BeginLoadItemAttributes(created, CancellationToken.None, DateTime.Now);
					}
				}
			}
		}


		[NotNull]
		private ShellItemUnknown GetShellItemByParsingNameMatchingFileSystemPath(String argParsingName, String argFileSystemPath, out Boolean argIsFolder, Boolean argReturnNonExistingItems)
		{
			return GetShellItemByParsingNamematchingFileSystemPathCore(argParsingName, argFileSystemPath, out argIsFolder, argReturnNonExistingItems);
		}


		/// <summary>
		/// Requests SFGAO_FILESYSTEM on lookup. When the online lookup fails and
		/// argReturnNonExistingItems is set, it returns the offline simple item with argIsFolder
		/// false.
		/// </summary>
		[NotNull]
		protected virtual ShellItemUnknown GetShellItemByParsingNamematchingFileSystemPathCore(String argParsingName, String argFileSystemPath, out Boolean argIsFolder, Boolean argReturnNonExistingItems)
		{
			using (CreateDisposableStateLockRead())
			{
				SFGAO attribs = SFGAO.SFGAO_FILESYSTEM;
				Boolean isFolder;
				var shellItem = ShellItemNoLock.GetItemByName(IntPtr.Zero, argParsingName, ref attribs, out isFolder);
				if (shellItem != null || argReturnNonExistingItems == false)
				{
					argIsFolder = isFolder;
					return shellItem;
				}

				shellItem = GetOfflineShellItemForParsingName(argParsingName);
				argIsFolder = false;
				return shellItem;
			}
		}




		/// <summary>
		/// Does not remove the entry: the cached file or folder receives the resolved, possibly
		/// offline, shell item and gets its attributes reloaded.
		/// </summary>
		private void HandleItemDelete(String argItemCacheId, String argItemParsingName, String argItemFileSystemPath)
		{
			Boolean isFolder;
			using (var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(argItemParsingName, argItemFileSystemPath, out isFolder, true))
			{
				if (shellItem == null)
				{
					FileSystemLog.LogLineAndDebugFail("ERROR : Unexpected return result (null for item parsing name) : {0} - {1}", DisplayPath, argItemParsingName);
					return;
				}

				Boolean handledFile;
				Boolean handledFolder;
				UpdateExistingCacheItemsWithShellItem(argItemCacheId, argItemFileSystemPath, DateTime.Now, shellItem, out handledFile, out handledFolder);
			}
		}


		/// <summary>
		/// Updates whichever caches hold an entry at this key and path, under the read lock, and
		/// reports through the out flags which kinds were found.
		/// </summary>
		private void UpdateExistingCacheItemsWithShellItem(String argItemCacheId, String argItemFileSystemPath, DateTime argRequestTime, ShellItemUnknown argNewItem, out Boolean argHandledFile, out Boolean argHandledFolder)
		{
			argHandledFile = false;
			argHandledFolder = false;


			using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				var dir = GetItemFromCache(m_directoriesCache, argItemCacheId, argItemFileSystemPath, false);
				if (dir != null)
				{
					argHandledFolder = true;
					dir.UpdateShellItem(FileSystem.InternalUseOnlyUnknownToDirectory(argNewItem), false, false);
					FileSystem.BeginLoadItemAttributes(dir, CancellationToken.None, argRequestTime);
				}

				if (SupportsFiles)
				{
					var file = GetItemFromCache(m_filesCache, argItemCacheId, argItemFileSystemPath, false);
					if (file != null)
					{
						argHandledFile = true;
						file.InternalUseOnlyExposedUpdateShellItem(FileSystem.InternalUseOnlyUnknownToFile(argNewItem), false, false);
						FileSystem.BeginLoadItemAttributes(file, CancellationToken.None, argRequestTime);
					}
				}
			}
		}



		/// <summary>
		/// Moves a cached child to its new name under CacheLockOuterWrite. The old entry is removed
		/// from its key, updated together with its whole branch, and re-added under the new key.
		/// Resulting changes go out as one bulk notification. An item already stored at the new
		/// path is invalidated in favour of the moved one, with the sent notifications marked to be
		/// ignored. When nothing moved, an entry at the destination is updated or, if watched,
		/// created.
		/// </summary>
		private void HandleItemRename(String argItemCacheId, String argItemFileSystemPath, [NotNull] ShellItemUnknown argNewItemToBeUpdatedMustBeConverted, Boolean argFolderOnly)
		{
			if (argNewItemToBeUpdatedMustBeConverted == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : Item rename : Invalid destination name item! {0} : {1}", argItemCacheId, DisplayPath);
				return;
			}


			var newK = PrepareCacheItemKey(argNewItemToBeUpdatedMustBeConverted.ParsingName);
			if (String.IsNullOrEmpty(newK))
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Notifications : Item rename : Unable to retrieve new item cache id! {0} : {1} : {2}", argItemCacheId, DisplayPath, argNewItemToBeUpdatedMustBeConverted.ParsingPath);
				return;
			}




			CoreFileSystemFile oldFile = null;
			CoreFileSystemFile newFile = null;

			CoreFileSystemDirectory oldDir = null;
			CoreFileSystemDirectory newDir = null;

			HashSet<StateChangedEventArgs> ignoreList = null;
			StateChangedEventArgs dirContentsNotification = null;
			StateChangedEventArgs fileNotification = null;





			Boolean isFolder;
			using (var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(argNewItemToBeUpdatedMustBeConverted.ParsingName, argNewItemToBeUpdatedMustBeConverted.FileSystemPath,
				out isFolder, true))
			{
				if (shellItem == null)
				{
					FileSystemLog.LogLine("ERROR : Notifications : Item rename : failed to retrieve new shell item. {0} : {1}", argItemCacheId, DisplayPath);
					return;
				}





				// With argFolderOnly true, which is how NotificationReceived calls it, renameFile
				// is false and renameFolder is true.
				var renameFile = SupportsFiles && argFolderOnly == false && (shellItem.IsSimple || !isFolder);
				var renameFolder = argFolderOnly || shellItem.IsSimple || isFolder;


				if (String.Compare(newK, argItemCacheId, StringComparison.Ordinal) == 0)
					FileSystemLog.LogLine("WARNING : Why cache id in rename event handler is the same ?");



				lock (CacheLockOuterWrite)
				{

					if (renameFile)
					{
						oldFile = GetItemFromCache(m_filesCache, argItemCacheId, argItemFileSystemPath, true);
						if (oldFile != null)
						{
							oldFile.InternalUseOnlyExposedUpdateShellItem(FileSystem.InternalUseOnlyUnknownToFile(shellItem), true, true);
							fileNotification = (StateChangedEventArgs)oldFile.InternalUseOnlyExposedRefreshCore(true, true, null, false);

							// Re-adds the same object under the new key. The return value is
							// whatever item previously sat at that path, or null.
							newFile = AddItemToCache(m_filesCache, oldFile, newK, shellItem.FileSystemPath);
						}
					}
					if (renameFolder)
					{
						oldDir = GetItemFromCache(m_directoriesCache, argItemCacheId, argItemFileSystemPath, true);
						if (oldDir != null)
						{
							dirContentsNotification = oldDir.UpdateBranchShellItem(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), true, true, ref ignoreList);
							newDir = AddItemToCache(m_directoriesCache, oldDir, newK, shellItem.FileSystemPath);
						}
					}



					if (dirContentsNotification != null || fileNotification != null)
					{
						var bulk = new List<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>>(2);
						if (dirContentsNotification != null)
						{
							bulk.Add(new KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>(oldDir, dirContentsNotification));

							if (newDir != null)
							{
								if (ignoreList == null)
									ignoreList = new HashSet<StateChangedEventArgs>();

								ignoreList.Add(dirContentsNotification);
							}
						}

						if (fileNotification != null)
						{
							bulk.Add(new KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>(oldFile, fileNotification));

							if (newFile != null)
							{
								if (ignoreList == null)
									ignoreList = new HashSet<StateChangedEventArgs>();

								ignoreList.Add(fileNotification);
							}
						}

						if(bulk.Count > 0)
							FileSystem.InternalUseOnlyDispatchNotification(new DirectoryNotificationTask(this, bulk));
					}


					newFile?.InternalUseOnlyExposedInvalidate(oldFile, ignoreList);
					newDir?.InvalidateBranch(oldDir, ignoreList);



					// The moved item already produced a change of the matching kind, so the
					// destination needs no separate handling.
					if ((isFolder && dirContentsNotification != null) || (isFolder == false && fileNotification != null))
						return;



					CoreFileSystemDirectory target;
					if (isFolder)
					{
						target = GetItemFromCache(m_directoriesCache, newK, shellItem.FileSystemPath, false);
						if (target != null)
						{
							target.UpdateShellItem(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), false, false);
							FileSystem.BeginLoadItemAttributes(target, CancellationToken.None, DateTime.Now);
							return;
						}
					}
					else
					{
						var targetF = GetItemFromCache(m_filesCache, newK, shellItem.FileSystemPath, false);
						if (targetF != null)
						{
							targetF.InternalUseOnlyExposedUpdateShellItem(FileSystem.InternalUseOnlyUnknownToFile(shellItem), false, false);
							FileSystem.BeginLoadItemAttributes(targetF, CancellationToken.None, DateTime.Now);
							return;
						}
					}


					if (IsContentWatchedExternally == false)
						return;


					// Simple, offline-style items are not added as new entries.
					if (shellItem.IsSimple)
						return;


					Boolean _;
					if (isFolder)
						AddItemToCache(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), m_directoriesCache, s_createDirAction, out _);
					else
						AddItemToCache(FileSystem.InternalUseOnlyUnknownToFile(shellItem), m_filesCache, s_createFileAction, out _);
				}
			}
		}



		/// <summary>
		/// Gives this directory its new shell item, refreshes it, and then walks every cached
		/// child. Each child's path is rebuilt under the new FileSystemPath, its shell item is
		/// resolved and the update recurses into it. Child notifications are added to the shared
		/// ref set and dispatched as one task. The return value is this directory's own refresh
		/// result.
		/// </summary>
		private StateChangedEventArgs UpdateBranchShellItem([NotNull] ShellDirectory argNewShellItemForThisInstance, Boolean argRenameExpected, Boolean argPathChangeExpected,
															 ref HashSet<StateChangedEventArgs> argDirectoryShellItemUpdateSentNotifications)
		{
			lock (LockStateWriteOuter)
			{
				UpdateShellItem(argNewShellItemForThisInstance, argRenameExpected, argRenameExpected || argPathChangeExpected);

				var res = RefreshItemCore(true, true, CancellationToken.None, null, false);

				var bulk = new List<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>>();


				var pp = FileSystemPath;
				var haveDirPath = !string.IsNullOrEmpty(pp);


				using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
				{
					Dictionary<String, ShellItemUnknown> replaceTempCache = new Dictionary<String, ShellItemUnknown>();


					foreach (var entry in m_directoriesCache)
					{
						if (entry.Value == null || entry.Value.Length == 0)
						{
							FileSystemLog.LogLineAndDebugFail("ERROR : Empty entry found in directories cache {0} : {1}", ParsingPath, entry.Key);
							continue;
						}


						foreach (var dir in entry.Value)
						{
							// Example: after this directory becomes C:\New, child "Sub" is
							// resolved at C:\New\Sub. Without a directory path, the child's old
							// path is used.
							var k = haveDirPath ? Path.Combine(pp, dir.ParsingName) : dir.FileSystemPath;
							var hash = GenerateItemTempCacheId(dir.ParsingName, k);

							Boolean isFolder;
							var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(dir.ParsingName, k, out isFolder, true);
							if (shellItem == null)
							{
								FileSystemLog.LogLineAndDebugFail("ERROR : Failed to retrieve shell item for {0} in {1}", dir.ParsingName, ParsingPath);
								continue;
							}

							replaceTempCache[hash] = shellItem;
							var noti = dir.UpdateBranchShellItem(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), false, argRenameExpected || argPathChangeExpected, ref argDirectoryShellItemUpdateSentNotifications);
							if (noti == null)
								continue;

							
							if (argDirectoryShellItemUpdateSentNotifications == null)
								argDirectoryShellItemUpdateSentNotifications = new HashSet<StateChangedEventArgs>();

							argDirectoryShellItemUpdateSentNotifications.Add(noti);
							bulk.Add(new KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>(dir, noti));
						}
					}



					if (SupportsFiles)
					{
						foreach (var entry in m_filesCache)
						{
							if (entry.Value == null || entry.Value.Length == 0)
							{
								FileSystemLog.LogLineAndDebugFail("ERROR : Empty entry found in files cache {0} : {1}", ParsingPath, entry.Key);
								continue;
							}

							foreach (var f in entry.Value)
							{
								var k = haveDirPath ? Path.Combine(pp, f.ParsingName) : f.FileSystemPath;
								var hash = GenerateItemTempCacheId(f.ParsingName, k);
								ShellItemUnknown sp;


								// Files reuse a shell item already resolved for a directory with
								// the same temp id. A null id, from an empty name, forces a fresh
								// lookup.
								if (hash == null || replaceTempCache.TryGetValue(hash, out sp) == false)
								{
									Boolean _;
									sp = GetShellItemByParsingNameMatchingFileSystemPath(f.ParsingName, k, out _, true);
								}


								if (sp == null)
								{
									FileSystemLog.LogLineAndDebugFail("ERROR  : Unable to retrieve ShellItem for the {0} : {1} (in {2})", f.ParsingName, f.FileSystemPath, ParsingPath);
									continue;
								}


								f.InternalUseOnlyExposedUpdateShellItem(FileSystem.InternalUseOnlyUnknownToFile(sp), false, argRenameExpected || argPathChangeExpected);
								var fileEvent = (StateChangedEventArgs)f.InternalUseOnlyExposedRefreshCore(true, true, null, false);

								if (fileEvent != null)
								{
									if (argDirectoryShellItemUpdateSentNotifications == null)
										argDirectoryShellItemUpdateSentNotifications = new HashSet<StateChangedEventArgs>();

									argDirectoryShellItemUpdateSentNotifications.Add(fileEvent);
									bulk.Add(new KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>(f, fileEvent));
								}
							}
						}
					}


					if (bulk != null && bulk.Count > 0)
						FileSystem.InternalUseOnlyDispatchNotification(new DirectoryNotificationTask(this, bulk));
				}

				return res;
			}
		}



		/// <summary>
		/// Builds "NAME|PATH" in upper case with trailing separators trimmed from the path. For
		/// example, ("sub", "C:\New\Sub\") gives "SUB|C:\NEW\SUB". An empty name gives null, and an
		/// empty path leaves only "NAME|".
		/// </summary>
		private static String GenerateItemTempCacheId(String argParsingName, String argFileSystemPath)
		{
			if (string.IsNullOrEmpty(argParsingName))
				return null;

			var sb = new System.Text.StringBuilder(argParsingName.Length + (argFileSystemPath??String.Empty).Length + 1);
			sb.Append(argParsingName.ToUpperInvariant());
			sb.Append("|");
			if (string.IsNullOrEmpty(argFileSystemPath) == false)
				sb.Append(argFileSystemPath.TrimEnd(Utilities.DirectorySeparatorChar).ToUpperInvariant());


			return sb.ToString();
		}



		/// <summary>
		/// Invalidates this directory in favour of its replacement and then empties both caches key
		/// by key, removing each key under the write lock. Each old child is handed to its
		/// counterpart in the replacement, which is loaded if it is not cached. Directories always
		/// recurse, while files with no external usages are simply dropped. Failures are logged and
		/// tracked, and the loop continues.
		/// </summary>
		private void InvalidateBranch(CoreFileSystemDirectory argReplacement, HashSet<StateChangedEventArgs> argReplacementBranchNotifications)
		{
			Invalidate(argReplacement, argReplacementBranchNotifications);

			lock (CacheLockOuterWrite)
			{
				CoreFileSystemFile[] fArr;

				if (SupportsFiles)
				{
					// The keys are copied first because the dictionary is modified while the loop
					// runs.
					var fCache = new List<String>(m_filesCache.Keys);
					while (fCache.Count > 0)
					{
						var k1 = fCache[0];
						fCache.RemoveAt(0);

						using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
						{
							fArr = m_filesCache[k1];
							m_filesCache.Remove(k1);
						}

						if (fArr == null || fArr.Length == 0)
							continue;

						foreach (var f in fArr)
						{
							if (f.ExternalUsagesCount() == 0)
								continue;

							var rpl = argReplacement.GetFileByParsingName(f.ParsingName, IntPtr.Zero, true, false, CancellationToken.None);
							try
							{
								f.InternalUseOnlyExposedInvalidate((CoreFileSystemFile)rpl, null);
							}
							catch (Exception e)
							{
								FileSystemLog.LogLine("ERROR : Failed to invalidate file : {0} - {1} ({2} | {3})", e, e.Message, DisplayPath, f.DisplayPath);
								// ReSharper disable once LocalizableElement
								UserAnalyticsMonitor.TrackException(false, e, "File System : File Invalidation failed : {0}", rpl == null);
							}
						}
					}
				}


				var dCache = new List<String>(m_directoriesCache.Keys);
				while (dCache.Count > 0)
				{
					var k1 = dCache[0];
					dCache.RemoveAt(0);

					CoreFileSystemDirectory[] dArr;
					using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
					{
						dArr = m_directoriesCache[k1];
						m_directoriesCache.Remove(k1);
					}

					if (dArr == null || dArr.Length == 0)
						continue;

					foreach (var f in dArr)
					{
						var rpl = argReplacement.GetDirectoryByParsingName(f.ParsingName, IntPtr.Zero, true, false, CancellationToken.None);
						try
						{
							f.InvalidateBranch((CoreFileSystemDirectory)rpl, argReplacementBranchNotifications);
						}
						catch (Exception e)
						{
							FileSystemLog.LogLine("ERROR : Failed to invalidate directory branch : {0} - {1} ({2} | {3})", e, e.Message, DisplayPath, f.DisplayPath);
							// ReSharper disable once LocalizableElement
							UserAnalyticsMonitor.TrackException(false, e, "File System : Directory Invalidation failed : {0}", rpl == null);
						}
					}
				}
			}
		}




		/// <summary>
		/// Calls compile away unless DEBUG is defined. It looks for argOther, by reference, under
		/// its key in argDirectory's directories cache.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private static void AssertContainsItemInCache(CoreFileSystemDirectory argDirectory, CoreFileSystemDirectory argOther, Boolean argExpectedResult, String argMessage)
		{
			if (argDirectory == null || argOther == null)
				return;

			var k = PrepareCacheItemKey(argOther.ParsingName);
			if (string.IsNullOrEmpty(k))
				return;

			using (argDirectory.m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
			{
				CoreFileSystemDirectory[] arr;

				var res = false;
				if (argDirectory.m_directoriesCache.TryGetValue(k, out arr))
				{
					res = arr.Any(d => ReferenceEquals(d, argOther));
				}
			}
		}



		/// <summary>
		/// Finds the entry under the key whose path matches, and optionally removes it by building
		/// a shorter array. For example, [a,b,c] with index 1 gives [a,c]: srcIndex skips 1 when i
		/// is 1. A key whose last entry is removed is deleted. The write lock is taken only for
		/// that change.
		/// </summary>
		private T GetItemFromCache<T>(Dictionary<String, T[]> argCache, String argItemCacheId, String argItemFileSystemPath, Boolean argRemoveItemFromCache)
			where T : CoreFileSystemItemBase
		{
			if (argCache == null)
			{
				FileSystemLog.LogLine("Warning: null cache given");
				return default(T);
			}


			T[] arr;
			if (argCache.TryGetValue(argItemCacheId, out arr) == false)
				return default(T);

			var indexInArr = -1;
			for (var i = 0; i < arr.Length; i++)
			{
				if (FileSystemUtilities.ArePathsEqual(arr[i].FileSystemPath, argItemFileSystemPath))
				{
					indexInArr = i;
					break;
				}
			}

			if (indexInArr == -1)
				return default(T);

			if (argRemoveItemFromCache == false)
				return arr[indexInArr];


			T[] newArr = null;
			if (arr.Length > 1)
			{
				newArr = new T[arr.Length - 1];
				var srcIndex = 0;

				for (var i = 0; i < newArr.Length; i++)
				{
					if (srcIndex == indexInArr)
						srcIndex++;

					newArr[i] = arr[srcIndex];
					srcIndex++;
				}
			}


			using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
			{
				if (newArr != null)
					argCache[argItemCacheId] = newArr;
				else
					argCache.Remove(argItemCacheId);
			}


			return arr[indexInArr];
		}



		/// <summary>
		/// Places an existing object under a key. If the key is missing or no entry has that path,
		/// the object is appended and null is returned. If an entry with the same path exists, it
		/// is overwritten in place and the previous occupant is returned so the caller can
		/// invalidate it.
		/// </summary>
		private T AddItemToCache<T>(Dictionary<String, T[]> argCache, T argItem, String argItemCacheId, String argItemFileSystemPath)
			where T : CoreFileSystemItemBase
		{
			if (argItem == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : null item given");
				return default(T);
			}


			if (argCache == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : null cache given");
				return default(T);
			}


			T[] arr;
			if (argCache.TryGetValue(argItemCacheId, out arr) == false)
			{
				using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
				{
					argCache.Add(argItemCacheId, new[] { argItem });
				}
				return default(T);
			}



			var indexInArr = -1;
			for (var i = 0; i < arr.Length; i++)
			{
				if (FileSystemUtilities.ArePathsEqual(arr[i].FileSystemPath, argItemFileSystemPath))
				{
					indexInArr = i;
					break;
				}
			}


			if (indexInArr == -1)
			{
				//Item not yet cached, adding it

				var newArr = new T[arr.Length + 1];
				Array.Copy(arr, newArr, arr.Length);
				newArr[arr.Length] = argItem;

				using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
				{
					argCache[argItemCacheId] = newArr;
				}
				return default(T);
			}


			var res = arr[indexInArr];

			using (m_cacheLockInnerRw.LockDisposable(LockType.Write, LockingOptions.SuppressAbandonedException))
			{
				arr[indexInArr] = argItem;
			}

			return res;
		}


		/// <summary>
		/// Resolves existing items only. If the named child directory is cached, an Auto refresh of
		/// that child is queued, subject to ShouldTriggerContentsUpdate. Otherwise, while contents
		/// are watched, the item is added to the cache of its kind.
		/// </summary>
		private void HandleDirectoryContentsUpdate(String argItemCacheId, String argItemParsingName, String argItemFileSystemPath, DateTime argMessageReceivedTime)
		{
			Boolean isFolder;
			using (var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(argItemParsingName, argItemFileSystemPath, out isFolder, false))
			{
				if (shellItem == null)
					return;

				using (m_cacheLockInnerRw.LockDisposable(LockType.Read, LockingOptions.SuppressAbandonedException))
				{
					var dir = GetItemFromCache(m_directoriesCache, argItemCacheId, argItemFileSystemPath, false);
					if (dir != null)
					{
						if(dir.ShouldTriggerContentsUpdate(argMessageReceivedTime))
							FileSystem.BeginDirectoryContentsRefreshInternal(dir, true, true, CancellationToken.None, IntPtr.Zero, new EnumerateOperationTag(ContentsRefreshMode.Auto), argMessageReceivedTime);
						return;
					}
				}


				if (IsContentWatchedExternally == false)
					return;


				Boolean _;
				if (isFolder)
					AddItemToCache(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), m_directoriesCache, s_createDirAction, out _);
				else
					AddItemToCache(FileSystem.InternalUseOnlyUnknownToFile(shellItem), m_filesCache, s_createFileAction, out _);
			}
		}

		/// <summary>
		/// Example: a message accepted at 10:00:05 records 10:00:05. A later message received at
		/// 10:00:04 is ignored, while one received at 10:00:06 triggers a refresh and moves the
		/// record to the current time, so messages that arrived before a refresh was handled are
		/// dropped.
		/// </summary>
		private Boolean ShouldTriggerContentsUpdate(DateTime argMessageReceivedTime)
		{
			if (m_lastMessageForUpdateDirHandledTime >= argMessageReceivedTime)
				return false;

			m_lastMessageForUpdateDirHandledTime = DateTime.Now;
			return true;
		}


		/// <summary>
		/// Updates the existing entries first. If the entry of the matching kind was found, nothing
		/// more is done; otherwise, while contents are watched, the item is added to the cache of
		/// its kind, and files only when supported.
		/// </summary>
		private void HandleItemUpdate(String argItemCacheId, String argItemParsingName, String argItemFileSystemPath, DateTime argMessageTime)
		{
			Boolean isFolder;
			using (var shellItem = GetShellItemByParsingNameMatchingFileSystemPath(argItemParsingName, argItemFileSystemPath, out isFolder, false))
			{
				if (shellItem == null)
					return;


				Boolean anyFull;
				Boolean anyFolder;
				UpdateExistingCacheItemsWithShellItem(argItemCacheId, argItemFileSystemPath, argMessageTime, shellItem, out anyFull, out anyFolder);


				// Example: for a folder where only a file entry was updated, the method goes on
				// and adds a directory entry.
				if ((isFolder && anyFolder) || (isFolder == false && anyFull))
					return;


				if (IsContentWatchedExternally == false)
					return;


// ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
				if (isFolder)
				{
					Boolean _;
					AddItemToCache(FileSystem.InternalUseOnlyUnknownToDirectory(shellItem), m_directoriesCache, s_createDirAction, out _);
				}
				else
				{
					if (SupportsFiles)
					{
						Boolean _;
						AddItemToCache(FileSystem.InternalUseOnlyUnknownToFile(shellItem), m_filesCache, s_createFileAction, out _);
					}
				}
			}
		}



		/// <summary>
		/// Wraps a single child change in one notification task attributed to this directory.
		/// </summary>
		internal void InternalUseOnlyDispatchChildMessage(CoreFileSystemItemBase argCoreFileSystemItemBase, Object argS)
		{
			FileSystem.InternalUseOnlyDispatchNotification(new DirectoryNotificationTask(this, argCoreFileSystemItemBase, (StateChangedEventArgs)argS));
		}
		#endregion





		/// <summary>
		/// Casts both items to the concrete type and calls the three-argument overload with false.
		/// </summary>
		public static IFileSystemInfoNotificationEventArgs GetComparisonArgs(ICoreFileSystemDirectory argOldItem, ICoreFileSystemDirectory argNewItem)
		{
			return GetComparisonArgs((CoreFileSystemDirectory)argOldItem, (CoreFileSystemDirectory)argNewItem, false);
		}


		/// <summary>
		/// Returns true at once for an online child and false for an item this directory does not
		/// parent. Otherwise it brings this directory online, then resolves the child as an
		/// existing item and gives it the new shell item. It returns false when any step fails or
		/// the child is of an unknown type.
		/// </summary>
		public Boolean InternalUseOnlyValidateChildOfflineState(CoreFileSystemItemBase argCoreFileSystemItemBase, IntPtr argHwnd, CancellationToken argToken)
		{
			if (argCoreFileSystemItemBase == null)
				return false;

			if (argCoreFileSystemItemBase.IsOnline)
				return true;

			if (ReferenceEquals(this, argCoreFileSystemItemBase.Parent) == false)
				return false;

			if (IsOnline == false && InternalUseOnlyValidateOfflineState(argHwnd, argToken) == false)
				return false;

			if (IsOnline == false)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Current item should have have been online by this time! : {0}", DisplayPath);
				return false;
			}


			Boolean isFolder;
			var m = GetShellItemByParsingNameMatchingFileSystemPath(argCoreFileSystemItemBase.ParsingName, argCoreFileSystemItemBase.FileSystemPath, out isFolder, false);
			if (m == null)
				return false;


			var c = argCoreFileSystemItemBase as CoreFileSystemDirectory;
			if (c != null)
			{
				c.UpdateShellItem(FileSystem.InternalUseOnlyUnknownToDirectory(m), false, false);
				return true;
			}


			// ReSharper disable once InvertIf
			var f = argCoreFileSystemItemBase as CoreFileSystemFile;
			if (f != null)
			{
				f.InternalUseOnlyExposedUpdateShellItem(FileSystem.InternalUseOnlyUnknownToFile(m), false, false);
				return true;
			}

			FileSystemLog.LogLineAndDebugFail("ERROR : Unknown argument type {1} in ValidateChildOfflineState for {0}", DisplayPath, argCoreFileSystemItemBase.GetType().Name);
			return false;
		}

		#endregion
	}
}
