/*
 * Wraps the shell file system layer and routes every directory and file lookup, item load,
 * enumeration and validation request to one task scheduler, using a Desktop root directory as the
 * starting point for all paths. Paths come in two forms: absolute file system paths, which are
 * normalized by Path.GetFullPath, and parsing paths, which must begin with the root's parsing
 * name; that prefix is removed before the scheduler sees the path. NotificationTask objects are
 * queued from any thread and run one after another on a single background dispatch thread.
 * Separately, subscribing to FileSystemNotification sets up one shell registration for media,
 * drive and free space changes, and those changes are raised as directory-level events. Copy, move
 * and delete calls turn job flags into shell call arguments and turn shell result codes into this
 * library's result enum, and Dispose stops the shell layer, the scheduler threads and then the
 * dispatch thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;

using ALLATO.FileSystem.ShellWrappers;

namespace ALLATO.FileSystem.Core
{
	#region CoreFileSystem class
	/// <summary>
	/// Core file system implementation responsible for realizing tasks such as item system state loading,
	/// item content loading and item state reporting - refresh, renaming, deletion etc. Fully asynchronous.
	/// </summary>
	internal class CoreFileSystem : ICoreFileSystem, IDisposable
	{
		/// <summary>
		/// Owned shell layer that handles notification registration, icons, special folder lookups
		/// and the copy, move and delete jobs; Dispose disposes it.
		/// </summary>
		private readonly ShellFileSystem m_shellFileSystem;

		/// <summary>
		/// Producer/consumer pair with the event below. InternalUseOnlyDispatchNotification
		/// enqueues from any thread and only the dispatch thread dequeues, so tasks run in enqueue
		/// order on that one thread.
		/// </summary>
		private readonly ConcurrentQueue < NotificationTask > m_notificationsQueue = new ConcurrentQueue < NotificationTask >();
		/// <summary>
		/// The thread function is static and receives this instance as its start state, passed by
		/// Start in the constructor.
		/// </summary>
		private readonly Thread m_NotificationDispatchThread = new Thread ( NotificationDispatchThreadFunc );
		/// <summary>
		/// Starts unsignaled. A set state means the queue may hold work, and the dispatch thread
		/// resets it before each drain.
		/// </summary>
		private readonly ManualResetEventSlim m_notificationsQueueNewMessage = new ManualResetEventSlim ( false );
		/// <summary>
		/// Serializes the add and remove accessors of FileSystemNotification, so the subscriber
		/// list and the shell registration ID always change together.
		/// </summary>
		private object mEventsStateLock = new object ();

		/// <summary>
		/// Desktop special directory that every path lookup starts from; its ParsingName is the
		/// required prefix of every parsing path.
		/// </summary>
		private readonly CoreFileSystemDirectory m_root;
		private readonly CoreFileSystemTaskScheduler m_taskScheduler;
		/// <summary>
		/// Keyed by the requested Environment.SpecialFolder, so Desktop and DesktopDirectory get
		/// separate entries even though both resolve to the same shell folder. Only non-null
		/// results are stored.
		/// </summary>
		private readonly ConcurrentDictionary < Environment.SpecialFolder, ICoreFileSystemDirectory > m_specialDirectoriesCache;

		public CoreFileSystem ( ShellFileSystem shellFileSystem, ShellDirectory rootDirectory )
		{
			if ( shellFileSystem == null )
				throw new ArgumentNullException ( "shellFileSystem" );

			if ( rootDirectory == null )
				throw new ArgumentNullException ( "rootDirectory" );

			m_shellFileSystem = shellFileSystem;

			// All synchronous and Begin/End load, lookup and enumeration requests of this class
			// are forwarded to this scheduler.
			m_taskScheduler = new CoreFileSystemTaskScheduler ( 6 );
			m_specialDirectoriesCache = new ConcurrentDictionary < Environment.SpecialFolder, ICoreFileSystemDirectory > ();

			// The root receives this instance, so it is created only after the scheduler and cache
			// it may rely on exist.
			m_root = new CoreFileSystemSpecialDirectoryDesktop ( this, rootDirectory );

			m_NotificationDispatchThread.Name = "[File System : Notifications Dispatcher]";
			m_NotificationDispatchThread.IsBackground = true;
			// Started last, after all field initializers (including the cancellation token source
			// the thread polls) and the constructor steps above have run. As a background thread
			// it does not keep the process alive.
			m_NotificationDispatchThread.Start ( this );
		}

		/// <summary>
		/// Forwarded to the shell layer only; the local queue and dispatch thread keep running.
		/// </summary>
		public void PauseAllNotifications ()
		{
			m_shellFileSystem.PauseAll ();
		}

		public void ResumeAllNotifications ()
		{
			m_shellFileSystem.ResumeAll ();
		}

		/// <summary>
		/// Producer side of the notification queue; null tasks are dropped silently.
		/// </summary>
		void ICoreFileSystem.InternalUseOnlyDispatchNotification ( NotificationTask notification )
		{
			if ( notification == null )
				return;

			m_notificationsQueue.Enqueue ( notification );
			// Setting the event after the enqueue guarantees that a thread woken by it finds the
			// item.
			m_notificationsQueueNewMessage.Set ();
		}

		private static void NotificationDispatchThreadFunc ( object state )
		{
			var fileSystem = (CoreFileSystem) state;
			var queue = fileSystem.m_notificationsQueue;
			var newMessageEvent = fileSystem.m_notificationsQueueNewMessage;

			try
			{
				// Checked again after each drain, so cancellation that happens while tasks are
				// executing ends the loop once the queue is empty.
				while ( !fileSystem.m_notificationsCancellationTokenSource.IsCancellationRequested )
				{
					// Blocks until work is signaled. Cancelling the token in Dispose makes this
					// throw OperationCanceledException, and the outer catch then ends the thread
					// quietly.
					newMessageEvent.Wait ( fileSystem.m_notificationsCancellationTokenSource.Token );
					// Resetting before draining keeps items from being missed: an item enqueued
					// after this point is either dequeued by the loop below or sets the event
					// again for the next pass.
					newMessageEvent.Reset ();

					NotificationTask task;

					while ( queue.TryDequeue ( out task ) )
					{
						try
						{
							// Each task runs inside its own try, so a throwing task is logged and
							// reported but does not stop the thread or the tasks queued behind it.
							task.Execute ();
						}
						catch ( Exception ex )
						{
							FileSystemLog.LogLine ( false, "Exception while processing file system notifications : {0} : {1}", ex, ex.Message );
							ALLATO.Framework.UserAnalytics.UserAnalyticsMonitor.TrackException ( false, ex, "File System : Notification processing thread." );
						}
					}
				}
			}
			catch ( OperationCanceledException )
			{
			}
		}

		public static string NewDirectoryDefaultName
		{
			get { return ShellFileSystem.NewDirectoryDefaultName; }
		}

		#region Obtaining directory instances
		public IExtendedAsyncResult BeginGetDir ( string absoluteFileSystemPath, IntPtr hwnd, bool cachedOnly, bool loadOnlyExistingItems, CancellationToken token )
		{
			// Only absolute file system paths are accepted. An invalid path returns null instead
			// of an async result, so callers must check it before calling EndGetDir. The path is
			// passed on unchanged.
			if ( ! ValidateAbsolutePath ( absoluteFileSystemPath, true, m_root ) )
				return null;

			return m_taskScheduler.BeginGetDir ( m_root, absoluteFileSystemPath, hwnd, cachedOnly, loadOnlyExistingItems, true, token );
		}

		/// <summary>
		/// Blocks for at most timeout milliseconds, forever by default; dir is filled from the
		/// scheduler's result.
		/// </summary>
		public bool EndGetDir ( IExtendedAsyncResult res, out CoreFileSystemDirectory dir, int timeout = Timeout.Infinite )
		{
			return m_taskScheduler.EndGetDir ( res, out dir, timeout );
		}

		public IExtendedAsyncResult BeginGetFile ( string absouluteFileSystemPath, IntPtr hwnd, bool cachedOnly, bool loadOnlyExistingItems, CancellationToken token )
		{
			// Same contract as BeginGetDir: a non-absolute path gives null rather than an async
			// result.
			if ( !ValidateAbsolutePath ( absouluteFileSystemPath, true, m_root ) )
				return null;

			return m_taskScheduler.BeginGetFile ( m_root, absouluteFileSystemPath, hwnd, cachedOnly, loadOnlyExistingItems, true, token );
		}

		public bool EndGetFile ( IExtendedAsyncResult res, out CoreFileSystemFile file, int timeout = Timeout.Infinite )
		{
			return m_taskScheduler.EndGetFile ( res, out file, timeout );
		}

		public ICoreFileSystemFile GetFile ( string pathAbsolute, IntPtr hwnd, bool cachedOnly, bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken )
		{
			// A parsing path that names the root itself is rejected with an exception, because the
			// root is a directory and cannot be returned as a file.
			if ( !isFileSystemPath && IsRootParsingPath ( pathAbsolute, m_root ) )
				throw new ArgumentException ( string.Format ( "Invalid Parsing Path given. {0}", pathAbsolute ), "pathAbsolute" );

			if ( !ValidateAbsolutePath ( pathAbsolute, isFileSystemPath, m_root ) )
				return null;

			// The return value of TryStripPath is ignored; on failure it leaves the original path,
			// so the lookup goes ahead with the path unnormalized.
			if ( isFileSystemPath )
				TryStripPath ( pathAbsolute, out pathAbsolute );
			else
				pathAbsolute = pathAbsolute.Remove ( 0, m_root.ParsingName.Length + 1 );

			return m_taskScheduler.GetFile ( m_root, pathAbsolute, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, cancelToken );

		}

		#endregion Obtaining directory instances

		#region IDisposable

		private static TimeSpan s_taskSchedulerThreadTimeout = TimeSpan.FromSeconds ( 5 );
		private static TimeSpan s_notificationDispatchThreadTimeout = TimeSpan.FromSeconds ( 5 );
		private readonly CancellationTokenSource m_notificationsCancellationTokenSource = new CancellationTokenSource ();

		/// <summary>
		/// The order is: shell layer first, then scheduler threads (waiting up to 5 seconds), then
		/// the dispatch thread. Each of these steps only waits or logs; none throws when a thread
		/// fails to stop.
		/// </summary>
		public void Dispose ()
		{
			if ( m_shellFileSystem != null )
				m_shellFileSystem.Dispose ();

			if ( m_taskScheduler != null )
				m_taskScheduler.StopThreads ( s_taskSchedulerThreadTimeout );

			// Makes the dispatch thread's Wait throw or its loop condition fail, whichever it
			// reaches first.
			m_notificationsCancellationTokenSource.Cancel ();

			// A timeout is only logged; the thread is a background thread and will not block
			// process exit.
			if ( ! m_NotificationDispatchThread.Join ( s_notificationDispatchThreadTimeout ) )
				FileSystemLog.LogLine ( "Failed fully stop thread : NotificationDispatchThread" );
		}

		#endregion IDisposable

		#region File System Root Menagement

		public ICoreFileSystemDirectory GetRootDirectory ()
		{
			return m_root;
		}

		#endregion File System Root Menagement

		#region Notifications

		public event CoreFileSystemNotificationHandler FileSystemNotification
		{
			add
			{
				// Null handlers are ignored instead of being added, so they never trigger a shell
				// registration.
				if ( value == null )
					return;

				lock ( mEventsStateLock )
				{
					bool success = true;

					// Only the first subscriber registers with the shell; later subscribers reuse
					// the registration and keep success true.
					if ( FileSystemNotificationInternalEvent == null || FileSystemNotificationInternalEvent.GetInvocationList ().Length == 0 )
					{
						// Watching the Desktop fully recursively is the source of every media,
						// drive and free space event raised here.
						var watchDir = m_shellFileSystem.GetSpecialDirectory ( SpecialFolderType.Desktop );

						if ( watchDir != null && watchDir.IsValid )
						{
							// Only these five event kinds are requested, and they match the five
							// cases handled in ShellFileSystemNotificationReceived.
							FileSystemNotificationRegistrationID = m_shellFileSystem.RegisterForNotifications
							 (
								watchDir, 
								SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED | SHCNE.SHCNE_DRIVEREMOVED | SHCNE.SHCNE_DRIVEADD | SHCNE.SHCNE_FREESPACE , 
								 ShellNotificationsManager.RecursiveMode.FullyRecursive, 
								 ShellFileSystemNotificationReceived
							 );
						}

						// Success depends only on having a registration ID, which is null if the
						// Desktop item was missing or invalid, or if registration returned null.
						success = FileSystemNotificationRegistrationID != null;
					}

					// On failure the handler is not added, so the next subscriber tries to
					// register again.
					if ( success )
						FileSystemNotificationInternalEvent += value;
					else
						FileSystemLog.LogLineAndDebugFail ( "ERROR : Failed to register for file system notifications" );
				}
			}

			remove
			{
				lock ( mEventsStateLock )
				{
					FileSystemNotificationInternalEvent -= value;
					// When the last handler is removed, the shell registration is released and the
					// ID cleared, so a later add registers again from scratch.
					if ( FileSystemNotificationInternalEvent == null || FileSystemNotificationInternalEvent.GetInvocationList ().Length == 0 )
					{
						if ( FileSystemNotificationRegistrationID != null )
						{
							m_shellFileSystem.UnregisterNotifications ( FileSystemNotificationRegistrationID );
							FileSystemNotificationRegistrationID = null;
						}
					}
				}
			}
		}


		/// <summary>
		/// Opaque token returned by RegisterForNotifications and needed to unregister; null means
		/// no registration is active.
		/// </summary>
		private object FileSystemNotificationRegistrationID { get; set; }

		/// <summary>
		/// Holds the real subscriber list behind the public event, whose accessors also manage the
		/// shell registration.
		/// </summary>
		private event CoreFileSystemNotificationHandler FileSystemNotificationInternalEvent;
		private void ShellFileSystemNotificationReceived ( SHCNE notification, ShellItemUnknown item1, ShellItemUnknown item2, char [] freeSpaceChangedDriveLetters, DateTime timeReceived )
		{
			// With no subscribers the callback does nothing, which also skips the GetDir lookups
			// below.
			if ( FileSystemNotificationInternalEvent != null )
			{
				Enums.FileSystemNotificationOperationType type;

				// Any code outside the five registered kinds is logged and dropped.
				switch ( notification )
				{
					case SHCNE.SHCNE_MEDIAINSERTED:
						type = Enums.FileSystemNotificationOperationType.MediaInserted;
						break;
					case SHCNE.SHCNE_MEDIAREMOVED:
						type = Enums.FileSystemNotificationOperationType.MediaRemoved;
						break;
					case SHCNE.SHCNE_DRIVEADD:
						type = Enums.FileSystemNotificationOperationType.DriveAdded;
						break;
					case SHCNE.SHCNE_DRIVEREMOVED:
						type = Enums.FileSystemNotificationOperationType.DriveRemoved;
						break;
					case SHCNE.SHCNE_FREESPACE:
						type = Enums.FileSystemNotificationOperationType.FreeSpaceChanged;
						break;
					default:
						FileSystemLog.LogLine ( "WARNING : Unknown file system notification received - unable to pass further : {0}", notification );
						return;
				}

				ICoreFileSystemDirectory affectedDirectory;

				if ( notification != SHCNE.SHCNE_FREESPACE )
				{
					// Drive and media events are tied to item1's file system path, resolved
					// synchronously (not cached-only) into a directory; a null item1 or a failed
					// lookup only logs a warning.
					affectedDirectory = item1 == null ? null : GetDir ( item1.FileSystemPath, IntPtr.Zero, false, false, true, CancellationToken.None );

					if ( affectedDirectory != null )
						FileSystemNotificationInternalEvent ( this, type, (CoreFileSystemDirectory) affectedDirectory, null );
					else
						FileSystemLog.LogLine ( "WARNING : Unable to retrieve affected directory - notification missed : {0}", type );
				}
				else
				{
					// If the wEventID is SHCNE_FREESPACE and its a multiple drive change notification then se lpszItem2 to the value of "<" 
					// and lpszItem1 to a string that consists of drive letters, one character per affected drive.

					if ( freeSpaceChangedDriveLetters == null )
						return;

					// Converting drive letters to paths.
					foreach ( char driveLetter in freeSpaceChangedDriveLetters )
					{
						// Each drive letter becomes a root path; for example, 'D' gives "D:\",
						// which is looked up as a file system path and raised as its own event.
						affectedDirectory = GetDir ( driveLetter + ":\\", IntPtr.Zero, false, false, true, CancellationToken.None );

						if ( affectedDirectory != null )
							FileSystemNotificationInternalEvent ( this, type, (CoreFileSystemDirectory) affectedDirectory, null );
						else
							FileSystemLog.LogLine ( "WARNING : Unable to retrieve affected directory - notification missed : {0}", type );
					}
				}
			}
		}


		object ICoreFileSystem.InternalUseonlyRegisterForDirectoryNotificatons ( ShellDirectory dir, SHCNE filter, ShellNotificationsManager.RecursiveMode recursiveMode, ShellFileSystem.NotificationsCallbackHandler callback )
		{
			// Forwards directly to the shell layer; the returned token must later go to
			// InternalUseOnlyUnregisterDirectoryNotifications.
			return m_shellFileSystem.RegisterForNotifications ( dir, filter, recursiveMode, callback );
		}

		bool ICoreFileSystem.InternalUseOnlyUnregisterDirectoryNotifications ( object registrationId )
		{
			// A null token is reported as failure without calling the shell layer.
			if ( registrationId == null )
				return false;

			return m_shellFileSystem.UnregisterNotifications ( registrationId );
		}

		ShellFile ICoreFileSystem.InternalUseOnlyUnknownToFile ( ShellItemUnknown item )
		{
			// Null in gives null out; otherwise the unknown item is wrapped in a new ShellFile,
			// and the next method wraps it as a ShellDirectory the same way.
			if ( item == null )
				return null;
			return new ShellFile ( item );
		}

		ShellDirectory ICoreFileSystem.InternalUseOnlyUnknownToDirectory ( ShellItemUnknown item )
		{
			if ( item == null )
				return null;
			return new ShellDirectory ( item );
		}

		void ICoreFileSystem.InternalUseOnlyReportItemChange ( CoreFileSystemItemBase item, IFileSystemInfoNotificationEventArgs args )
		{
			// Only directory changes are reported. Files, null args and a missing subscriber list
			// end the call with no event.
			var affectedDirectory = item as CoreFileSystemDirectory;
			if ( affectedDirectory == null || args == null || FileSystemNotificationInternalEvent == null )
				return;

			Enums.FileSystemNotificationOperationType type;

			// For example, a Renamed operation is raised as DirectoryRenamed. Any operation not
			// listed falls back to DirectoryAny, so every directory change reaches subscribers.
			switch ( args.Operation )
			{
				case Enums.FileSystemInfoOperationType.Created:
					type = Enums.FileSystemNotificationOperationType.DirectoryCreated;
					break;
				case Enums.FileSystemInfoOperationType.Deleted:
					type = Enums.FileSystemNotificationOperationType.DirectoryRemoved;
					break;
				case Enums.FileSystemInfoOperationType.PathChanged:
					type = Enums.FileSystemNotificationOperationType.DirectoryPathChanged;
					break;
				case Enums.FileSystemInfoOperationType.Renamed:
					type = Enums.FileSystemNotificationOperationType.DirectoryRenamed;
					break;
				default:
					type = Enums.FileSystemNotificationOperationType.DirectoryAny;
					break;
			}

			if ( FileSystemNotificationInternalEvent != null )
				FileSystemNotificationInternalEvent ( this, type, affectedDirectory, args );
		}

		#endregion Notifications

		#region Task result validation

		/// <summary>
		/// Loads the attributes of the given item.
		/// </summary>
		/// <param name="item">Item which attributes should be loaded.</param>
		/// <param name="cancelToken">Allows for cancelling the task.</param>
		/// <param name="requestTime">Unique time stamp of the request.</param>
		public void LoadItemAttributes ( ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime )
		{
			// Callers must pass CoreFileSystemItemBase instances; any other ICoreFileSystemItem
			// implementation throws InvalidCastException here. The same cast rule applies to the
			// other interface-typed methods below.
			m_taskScheduler.LoadItemAttributes ( (CoreFileSystemItemBase) item, cancelToken, requestTime );
		}

		public IExtendedAsyncResult BeginLoadItemAttributes ( CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime )
		{
			return m_taskScheduler.BeginLoadItemAttributes ( item, cancelToken, requestTime );
		}

		public void LoadItemNames ( CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime )
		{
			m_taskScheduler.LoadItemNames ( item, cancelToken, requestTime );
		}

		public IExtendedAsyncResult BeginLoadItemNames ( CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime )
		{
			return m_taskScheduler.BeginLoadItemNames ( item, cancelToken, requestTime );
		}

		/// <summary>
		/// Stars item state load.
		/// </summary>
		/// <param name="item">Item to refresh.</param>
		/// <param name="cancelToken">Allows for cancelling the task.</param>
		/// <param name="requestTime">Unique time stamp of the request.</param>
		public void RefreshItem ( ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime )
		{
			m_taskScheduler.RefreshItem ( (CoreFileSystemItemBase) item, cancelToken, requestTime );
		}

		public IExtendedAsyncResult BeginRefreshItem ( ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime )
		{
			return m_taskScheduler.BeginRefreshItem ( (CoreFileSystemItemBase) item, cancelToken, requestTime );
		}

		/// <summary>
		/// Starts direcotry items state load.
		/// </summary>
		/// <param name="directory">Direcotry which content should be refreshed.</param>
		/// <param name="cancelToken">Allows for cancelling the task.</param>
		/// <param name="requestTime">Unique time stamp of the request.</param>
		public void EnumerateDirectory ( ICoreFileSystemDirectory directory, bool includeDirectories, bool includeFiles, IntPtr hwnd, CancellationToken cancelToken, DateTime? requestTime )
		{
			// The public variants pass a null tag; only BeginDirectoryContentsRefreshInternal
			// passes a caller-supplied tag to the scheduler.
			m_taskScheduler.EnumerateDirectory ( (CoreFileSystemDirectory)directory, includeDirectories, includeFiles, hwnd, cancelToken, null, requestTime );
		}

		public IExtendedAsyncResult BeginEnumerateDirectory ( ICoreFileSystemDirectory directory, bool includeDirectories, bool includeFiles, IntPtr hwnd, CancellationToken cancelToken, DateTime? requestTime )
		{
			return m_taskScheduler.BeginEnumerateDirectory ( (CoreFileSystemDirectory)directory, includeDirectories, includeFiles, hwnd, cancelToken, null, requestTime );
		}
		IExtendedAsyncResult ICoreFileSystem.BeginDirectoryContentsRefreshInternal ( CoreFileSystemDirectory directory, bool includeDirectories, bool inludeFiles, CancellationToken token, IntPtr hwnd, object tag, DateTime? requestTime )
		{
			return m_taskScheduler.BeginEnumerateDirectory ( directory, includeDirectories, inludeFiles, hwnd, token, tag, requestTime );
		}

		/// <summary>
		/// Loads the item of the given parsing name in the given directory.
		/// </summary>
		/// <param name="directory">Directory containing the item.</param>
		/// <param name="hwnd">Window handle.</param>
		/// <param name="parseName">Parsing name of the item.</param>
		/// <param name="token">Allows for cancelling the task.</param>
		/// <param name="dontLoadSimpleItems">True if simple items should not be loaded.</param>
		/// <param name="forceDirectoryLoadOnly">Allows to load the descriptor in directory only mode. Use null to load as whatever is read from the filesystem.</param>
		public void LoadItemByName ( CoreFileSystemDirectory directory, IntPtr hwnd, string parseName, CancellationToken token, bool dontLoadSimpleItems, bool? forceDirectoryLoadOnly )
		{
			// The scheduler takes its arguments in a different order than this method (name before
			// the flag and window handle), so edits must keep the mapping aligned.
			m_taskScheduler.LoadItemByName ( directory, parseName, dontLoadSimpleItems, hwnd, token, forceDirectoryLoadOnly );
		}

		public IExtendedAsyncResult BeginLoadItemByName ( CoreFileSystemDirectory directory, IntPtr hwnd, string parseName, CancellationToken token, bool dontLoadSimpleItems, bool? forceDirectoryLoadOnly )
		{
			return m_taskScheduler.BeginLoadItemByName ( directory, parseName, dontLoadSimpleItems, hwnd, token, forceDirectoryLoadOnly );
		}

		public bool ValidateItemOfflineState ( CoreFileSystemItemBase item, IntPtr hwnd, CancellationToken token, DateTime? requestTime )
		{
			// The synchronous form returns a plain bool, while EndValidateItemOfflineState returns
			// the scheduler's nullable result.
			return m_taskScheduler.ValidateItemOfflineState ( item, hwnd, token, requestTime);
		}

		public IExtendedAsyncResult BeginValidateItemOfflineState ( ICoreFileSystemItem item, IntPtr hwnd, CancellationToken token, DateTime? requestTime )
		{
			return m_taskScheduler.BeginValidateItemOfflineState ( (CoreFileSystemItemBase) item, hwnd, token, requestTime );
		}

		public bool? EndValidateItemOfflineState ( IExtendedAsyncResult result, int timeout = Timeout.Infinite )
		{
			return m_taskScheduler.EndValidateItemOfflineState ( result, timeout );
		}

		#endregion Task result validation

		internal Bitmap GetIconFromIdentifier ( ShellItemIconIdentifier identifier, bool bigIcon, bool cachedOnly )
		{
			// Icons come straight from the shell layer; cachedOnly is passed through unchanged.
			return m_shellFileSystem.GetIcon (identifier, bigIcon, cachedOnly);
		}

		#region Obtaining file system instances according to logical path
		/// <summary>
		/// Obtains file system directory descriptor according to given absolute path
		/// this method works bothways - either implicitaly retrieves the file system path or
		/// explicitely retrieves the directory by parsing name if isFileSystemPath is false.
		/// </summary>
		/// <param name="pathAbsolute">Absolute path in the file system.</param>
		/// <param name="hwnd">Window handle - used for better synchronisation.</param>
		/// <param name="cachedOnly">Set to true if load should be performed on cached results only.</param>
		/// <param name="loadOnlyExistingItems">Use true if only existing items should be loaded - default is false.</param>
		/// <param name="isFileSystemPath">True if the given path is a file system path.</param>
		/// <param name="token">Allows for cancelling the task and tracing the Synch context.</param>
		/// <returns></returns>
		public ICoreFileSystemDirectory GetDir ( string pathAbsolute, IntPtr hwnd, bool cachedOnly, bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken token )
		{
			// This check must come before validation, because ValidateAbsolutePath requires the
			// root name to be followed by a separator and would reject a bare root name such as
			// "Root".
			if ( !isFileSystemPath && IsRootParsingPath ( pathAbsolute, m_root ) )
				return m_root;

			// Invalid paths were already logged by the validator; the caller just receives null.
			if ( !ValidateAbsolutePath ( pathAbsolute, isFileSystemPath, m_root ) )
				return null;

			if ( isFileSystemPath )
				TryStripPath ( pathAbsolute, out pathAbsolute );
			else
				pathAbsolute = pathAbsolute.Remove ( 0, m_root.ParsingName.Length + 1 );

			// Like GetFile, but a parsing path that names the root returns m_root instead of
			// throwing.
			return m_taskScheduler.GetDir ( m_root, pathAbsolute, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, token );
		}

		/// <summary>
		/// Strips the given path of all redundant characters and other data that is not significant
		/// for the filesystem provider.
		/// </summary>
		/// <param name="path">Path to be stripped.</param>
		/// <param name="result">Stripped path.</param>
		/// <returns>True if stripping succeeded.</returns>

		private static bool TryStripPath ( string path, out string result )
		{
			// GetFullPath collapses relative segments; for example, "C:\A\..\B" becomes "C:\B". On
			// any exception the input path is returned unchanged along with false.
			try { result = Path.GetFullPath ( path ); return true; }
			catch ( Exception ex ) { FileSystemLog.LogLine ( "Failed stripping the path " + path + ". " + ex.Message ); result = path; return false; }
		}

		/// <summary>
		/// Check if the given absolute file system path denotes the root file system item.
		/// </summary>
		/// <param name="pathAbsolute">Path to be checked.</param>
		/// <param name="root">Root - reference instance.</param>
		/// <returns>True if the given path denotes the root.</returns>
		private static bool IsRootParsingPath ( string pathAbsolute, CoreFileSystemDirectory root )
		{
			// An exact match, ignoring case, is the root.
			if ( String.Compare ( pathAbsolute, root.ParsingName, true ) == 0 )
				return true;

			// Anything not under the root prefix (root name plus separator) cannot be the root.
			if ( ! pathAbsolute.ToLowerInvariant ().StartsWith ( root.ParsingName.ToLowerInvariant() + Utilities.DirectorySeparatorChar ) )
				return false;

			// Keeps the Remove below within the string's bounds.
			if ( pathAbsolute.Length < root.ParsingName.Length + 1 )
				return false;

			pathAbsolute = pathAbsolute.Remove ( 0, root.ParsingName.Length + 1 );
			 
			// The path is still the root if only separators or whitespace follow the prefix; for
			// example, "Root\" and "Root\\" both leave an empty string.
			return String.IsNullOrWhiteSpace ( pathAbsolute.Trim ( Utilities.DirectorySeparatorChar ) );
		}

		/// <summary>
		/// Checks if the given path makes sense - e.g. is a valid ShellItem display path or an absolute file system path.
		/// </summary>
		/// <param name="pathAbsolute">Path to be checked.</param>
		/// <param name="isFileSystemPath">True if the given path is a file system path.</param>
		/// <param name="rootDirectory">Root directory instance.</param>
		/// <returns>True if the path is valid.</returns>
		private static bool ValidateAbsolutePath ( string pathAbsolute, bool isFileSystemPath, CoreFileSystemDirectory rootDirectory )
		{
			bool result = false;

			if ( !isFileSystemPath )
			{
				// Parsing paths are valid only below the root prefix, compared case-insensitively,
				// so the bare root name fails here.
				result = pathAbsolute.ToLowerInvariant ().StartsWith ( rootDirectory.ParsingName.ToLowerInvariant () + Utilities.DirectorySeparatorChar );

				if ( ! result )
					ALLATO.Framework.Log.LogLineApplication ( "Invalid Parsing Path given " + pathAbsolute + " in: CoreFileSystem.ValidateAbsolutePath" );
			}
			else
			{
				// File system paths only need to be absolute; an empty string gets its own log
				// message, while any other rejected path is logged as not absolute.
				result = Utilities.IsFileSystemPathAbsolute ( pathAbsolute );

				if ( !result && pathAbsolute == "" )
					ALLATO.Framework.Log.LogLineApplication ( "An empty absolute path was given in: CoreFileSystem.ValidateAbsolutePath." );

				if ( !result && pathAbsolute != "" )
					ALLATO.Framework.Log.LogLineApplication ( "Invalid Parsing Path given " + pathAbsolute + " in: CoreFileSystem.ValidateAbsolutePath. Path must be Absolute" );

			}

			return result;
		}

		public ICoreFileSystemFile GetFile ( ICoreFileSystemDirectory parent, string name, IntPtr hwnd, bool cachedOnly, bool loadOnlyExistingItems, CancellationToken cancelToken )
		{
			// A null parent gives null. cachedOnly is passed negated to the parent's lookup.
			return parent == null ? null : parent.GetFileByParsingName ( name, hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken );
		}
		#endregion Obtaining file system instances according to logical path

		#region Obtaining Special Directories
		public ICoreFileSystemDirectory GetSpecialDirectory ( Environment.SpecialFolder folder, IntPtr hwnd )
		{
			ICoreFileSystemDirectory dir = null;

			// A stored null counts as a cache miss, so the folder is resolved again.
			if ( m_specialDirectoriesCache.TryGetValue ( folder, out dir ) )
			{
				if ( dir != null )
					return dir;
			}

			SpecialFolderType sFolder;

			// Only four shell special folders are supported. Any other value logs a debug failure
			// and returns null without touching the cache.
			switch ( folder )
			{
				case Environment.SpecialFolder.MyComputer:
					sFolder = SpecialFolderType.Computer;
					break;

				case Environment.SpecialFolder.MyDocuments:
					sFolder = SpecialFolderType.MyDocuments;
					break;

				case Environment.SpecialFolder.Desktop:
				case Environment.SpecialFolder.DesktopDirectory:
					sFolder = SpecialFolderType.Desktop;
					break;

				case Environment.SpecialFolder.MyPictures:
					sFolder = SpecialFolderType.MyPictures;
					break;

				default:
					FileSystemLog.LogLineAndDebugFail ( "ERROR: Unsupported folder type : {0}", folder );
					return null;
			}

			var sDir = m_shellFileSystem.GetSpecialDirectory ( sFolder );

			// Below a root drive named by the separator alone ("/") the folder is found by its file
			// system path: the parsing path built below would lose that drive when split again.
			if ( sDir != null && sDir.FileSystemPath.StartsWith ( Utilities.DirectorySeparatorChar.ToString () ) && !sDir.FileSystemPath.StartsWith ( Utilities.UNC_PATH_BEGINNING ) )
			{
				dir = GetDir ( sDir.FileSystemPath, hwnd, false, false, true, CancellationToken.None );
				if ( dir != null )
					m_specialDirectoriesCache.AddOrUpdate ( folder, dir, (d, e) => { return dir; } );
				return dir;
			}

			// Walks from the folder up through its parents. The stack reverses that order, so the
			// topmost ancestor comes out first.
			var pathComponents = new Stack < string >();

			while ( sDir != null )
			{
				// One item without a parsing name makes the whole path unbuildable, so the lookup
				// fails.
				if ( string.IsNullOrWhiteSpace ( sDir.ParsingName ) )
				{
					FileSystemLog.LogLineAndDebugFail ( "ERROR: Failed to retrieve parsing name for special folder : {0} ", folder );
					return null;
				}

				pathComponents.Push ( sDir.ParsingName );
				// The loop ends when an item reports a null parent, which the top of the shell
				// hierarchy does.
				sDir.GetParent ( out sDir );
			}

			// Empty only when the shell returned no folder at all.
			if ( pathComponents.Count == 0 )
				return null;

			// Joins the names top-down, each followed by a separator. For example, pushes of "C",
			// "B", "A" pop as "A\B\C\". When the folder is the root itself, the result "Root\"
			// makes GetDir return m_root.
			var path = new StringBuilder ();

			while ( pathComponents.Count > 0 )
			{
				var p = pathComponents.Pop ();

				if ( p != null )
				{
					path.Append ( p );
					path.Append ( Utilities.DirectorySeparatorChar );
				}
			}

			// Resolved as a parsing path, so the root prefix is removed inside GetDir.
			dir = GetDir ( path.ToString (), hwnd, false, false, false, CancellationToken.None );
			// The lambda replaces any entry another thread added in the meantime with this result.
			if ( dir != null )
				m_specialDirectoriesCache.AddOrUpdate ( folder, dir, (d, e) => { return dir; } );

			return dir;
		}


		#endregion Obtaining Special Directories

		public bool CreateDirectory ( string fullFileSystemPath, IntPtr hwnd, out bool alreadyExists )
		{
			// The shell call reports separately whether the directory was already there; false
			// means creation failed, and no lookup follows.
			if ( ShellFileSystem.CreateDirectory ( fullFileSystemPath, hwnd, out alreadyExists ) )
			{
				// Cached-only, existing-items-only lookup. A descriptor loaded before the
				// directory was created can still say it does not exist.
				var dir = GetDir ( fullFileSystemPath, hwnd, true, true, true, CancellationToken.None );

				// A stale descriptor gets an asynchronous attribute reload so its state catches
				// up; the call does not wait for it.
				if ( dir != null && !dir.Exists )
					BeginLoadItemAttributes ( (CoreFileSystemDirectory) dir, CancellationToken.None, DateTime.Now );

				// True once the shell call succeeds, even if the descriptor lookup returned null.
				return true;
			}
			
			return false;
			
		}


		#region File System Operations

		public Enums.FileSystemOperationResult Delete ( string itemPath, Enums.FileSystemJobFlags flags, IntPtr uiParentWindowHandle, string customProgressWindowTitle )
		{
			bool cancelled;
			// Each job flag becomes one boolean argument. Only Delete passes
			// DeleteToSystemRecycleBin.
			var shellRes = m_shellFileSystem.Delete ( new string [] { itemPath }, IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceProgressHide ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.SimpleProgressOnly ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoErrorUI ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoConfirmation ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoMkDirConfirm ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.AutoRenameOnConflicts ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.DeleteToSystemRecycleBin ),
			customProgressWindowTitle, uiParentWindowHandle, out cancelled );

			// A cancellation reported by the shell takes precedence over the shell result code.
			return cancelled ? Enums.FileSystemOperationResult.Cancelled : ShellResultToFileSystemOperationResult ( shellRes );
		}

		public Enums.FileSystemOperationResult Copy ( string itemPath, string destination, Enums.FileSystemJobFlags flags, IntPtr uiParentWindowHandle, string customProgressWindowTitle )
		{
			bool cancelled;
			var shellRes = m_shellFileSystem.Copy ( new string [] { itemPath }, new string [] { destination },
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceProgressHide ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.SimpleProgressOnly ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoErrorUI ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoConfirmation ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoMkDirConfirm ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.AutoRenameOnConflicts ),
				customProgressWindowTitle, uiParentWindowHandle, out cancelled );

			return cancelled ? Enums.FileSystemOperationResult.Cancelled : ShellResultToFileSystemOperationResult ( shellRes );
		}

		public Enums.FileSystemOperationResult Move ( string itemPath, string destination, Enums.FileSystemJobFlags flags, IntPtr uiParentWindowHandle, string customProgressWindowTitle )
		{
			bool cancelled;
			ShellFileSystemOperationResult shellRes;

			// Index of the last separator once trailing spaces and separators are trimmed, which
			// makes "C:\A\x\" and "C:\A\x" behave the same.
			int input1 = itemPath.TrimEnd ( ' ', Utilities.DirectorySeparatorChar ).LastIndexOf ( Utilities.DirectorySeparatorChar );
			int input2 = destination.TrimEnd ( ' ', Utilities.DirectorySeparatorChar ).LastIndexOf ( Utilities.DirectorySeparatorChar );
			bool isRenaming = false;
			// Paths can share a parent only if their last separators sit at the same index. An
			// index of 0 or -1, meaning no parent segment, always counts as a move.
			if ( input1 == input2 && input1 > 0 )
			{
				string inputDir1 = itemPath.Substring ( 0, input1 );
				string inputDir2 = destination.Substring ( 0, input2 );

				// For example, "C:\A\x.txt" to "C:\A\y.txt" has the separator at 4 and the same
				// parent "C:\A", so it is a rename. "C:\A\x" to "C:\B\y" has the same index but
				// different parents, so it is a move.
				isRenaming = String.Compare ( inputDir1, inputDir2, StringComparison.OrdinalIgnoreCase ) == 0;
			}

			// A rename and a move take identical flag and UI arguments; only the shell method
			// called differs.
			if ( isRenaming )
			{
				shellRes = m_shellFileSystem.Rename ( new string [] { itemPath }, new string [] { destination },
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceProgressHide ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.SimpleProgressOnly ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoErrorUI ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoConfirmation ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoMkDirConfirm ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.AutoRenameOnConflicts ),
				customProgressWindowTitle, uiParentWindowHandle, out cancelled );
			}
			else
			{
				shellRes = m_shellFileSystem.Move ( new string [] { itemPath }, new string [] { destination },
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceProgressHide ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.SimpleProgressOnly ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoErrorUI ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoConfirmation ),
				IsFlagSpecified ( flags, Enums.FileSystemJobFlags.ForceNoMkDirConfirm ), IsFlagSpecified ( flags, Enums.FileSystemJobFlags.AutoRenameOnConflicts ),
				customProgressWindowTitle, uiParentWindowHandle, out cancelled );
			}

			return cancelled ? Enums.FileSystemOperationResult.Cancelled : ShellResultToFileSystemOperationResult ( shellRes );
		}

		private static Enums.FileSystemOperationResult ShellResultToFileSystemOperationResult ( ShellFileSystemOperationResult shellResult )
		{
			// Success is mapped explicitly. Every other code is carried over by its numeric value.
			if ( shellResult == ShellFileSystemOperationResult.DE_RESULT_OK )
				return Enums.FileSystemOperationResult.ResultOk;

			Enums.FileSystemOperationResult result = Enums.FileSystemOperationResult.Other;
			// A code whose number is also a value of the library's result enum becomes that value;
			// any other code stays Other and is logged.
			UInt32 iShellResult = (UInt32)shellResult;
			try
			{
				// Enum.IsDefined throws ArgumentException when the value's type differs from the
				// enum's underlying type; the catch below then keeps Other.
				if ( Enum.IsDefined ( typeof ( Enums.FileSystemOperationResult ), iShellResult ) )
					result = (Enums.FileSystemOperationResult) iShellResult;
				else
					FileSystemLog.LogLine ( "WARINING: Unexpected operation result {0}", shellResult );
			}
			catch ( Exception ex )
			{
				FileSystemLog.LogLine ( "ERROR: Operation result conversion failed - {0}", ex );
			}

			return result;
		}

		private static bool IsFlagSpecified ( Enums.FileSystemJobFlags flags, Enums.FileSystemJobFlags flag )
		{
			// True only if every bit of flag is set in flags. For example, flags A|B with flag A
			// gives true, and a zero flag always gives true.
			return ( flags & flag ) == flag;
		}
		#endregion File System Operations
	}
	#endregion CoreFileSystem implementation class
}
