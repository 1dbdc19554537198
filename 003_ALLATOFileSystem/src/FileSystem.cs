using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using static ALLATO.Framework.PerformanceLogger;

#pragma warning disable 0067  // the event not used warning

namespace ALLATO.FileSystem
{
  /// <summary>
  /// The file system.
  /// This class is used to globally access the file system. There are methods for directory and file manipulation 
  /// that allow for reading different relevant values for the provided sys path and also for scheduling file system
  /// operation in the built-in file system manager. The class is primarily designed to be accessed throughout various 
  /// classes as an immutable singleton. Directory and File objects returned by this class can be also used to get access
  /// to the file system. If the directories/files are already cached in the file system, this class will return references 
  /// to its copy meaning that all the changes made in the object would also be applied to the file system itself.
  /// </summary>
  internal class FileSystem : IFileSystem, IDirectoryAndFileProvider, IDisposable
  {
    /// <summary>
    /// The core file system
    /// </summary>
    private readonly ICoreFileSystem CoreFileSystem;
    
    /// <summary>
    /// Gets the locking manager
    /// </summary>
    /// <value>
    /// The locking manager.
    /// </value>
    internal LockingManager LockManager
    {
      get
      {
        return this.m_getLockingManager.Invoke();
      }
    }
    
    /// <summary>
    /// Gets the root directory as <see cref="IDirectoryInfo"/>.
    /// </summary>
    /// <value>
    /// The root directory.
    /// </value>
    public IDirectoryInfo RootDirectory { get; }
    
    /// <summary>
    /// The m_get locking manager
    /// </summary>
    private readonly Func<LockingManager> m_getLockingManager;

    /// <summary>
    /// The lock guarding the notification event state.
    /// </summary>
    [NotNull]
    private readonly object mEventsStateLock = new object();

    /// <summary>
    /// Prevents a default instance of the <see cref="FileSystem"/> class from being created.
    /// </summary>
    /// <param name="coreFileSystem">The core file system.</param>
    /// <param name="getLockingManager">The get locking manager.</param>
    /// <exception cref="ArgumentNullException">
    /// coreFileSystem
    /// or
    /// getLockingManager
    /// </exception>
    private FileSystem(ICoreFileSystem coreFileSystem, Func<LockingManager> getLockingManager)
    {
      if (coreFileSystem == null)
      {
        throw new ArgumentNullException(nameof(coreFileSystem));
      }

      if (getLockingManager == null)
      {
        throw new ArgumentNullException(nameof(getLockingManager));
      }

      this.CoreFileSystem = coreFileSystem;
      this.m_getLockingManager = getLockingManager;

      ICoreFileSystemDirectory rootDir = this.CoreFileSystem.GetRootDirectory();
      this.RootDirectory = new Directory(rootDir, this);
    }

    /// <summary>
    /// Creates new file system object with lock manager as singleton (for LR case mainly)
    /// </summary>
    /// <param name="coreFileSystem">The core file system.</param>
    /// <returns></returns>
    public static FileSystem CreateWithLockManagerAsSingleton(ICoreFileSystem coreFileSystem)
    {
      return new FileSystem(coreFileSystem, getLockingManager: () => LockingManager.Instance);
    }

    /// <summary>
    /// Creates the specified core file system.
    /// </summary>
    /// <param name="coreFileSystem">The core file system.</param>
    /// <param name="lockingManager">The locking manager (for testing)</param>
    /// <returns></returns>
    public static FileSystem Create(ICoreFileSystem coreFileSystem, LockingManager lockingManager)
    {
      return new FileSystem(coreFileSystem, getLockingManager: () => lockingManager);
    }

    /// <summary>
    /// Pauses all notification processing.
    /// </summary>
    public void PauseAllNotifications()
    {
      this.CoreFileSystem.PauseAllNotifications();
    }

    /// <summary>
    /// Resumes all notification processing.
    /// </summary>
    public void ResumeAllNotifications()
    {
      this.CoreFileSystem.ResumeAllNotifications();
    }

    #region Notification Events

    /// <summary>
    /// Handles the file system notification event.
    /// </summary>
    private event Action<IFileSystem, IFileSystemNotificationEventArgs> OnFileSystemNotificationInternal;

    /// <summary>
    /// Called when file system notification is detected.
    /// </summary>
    public event Action<IFileSystem, IFileSystemNotificationEventArgs> OnFileSystemNotification
    {
      add
      {
        if (value == null) { return; }
        bool shouldRegisterToCoreFs = false;
        lock (this.mEventsStateLock)
        {
          // Only the first subscriber attaches to the core event, and only the last removal
          // detaches it. The core subscription is changed outside the lock, so a concurrent add
          // and remove can run in either order.
          if (this.OnFileSystemNotificationInternal == null || this.OnFileSystemNotificationInternal.GetInvocationList().Length == 0)
          {
            shouldRegisterToCoreFs = true;
          }

          this.OnFileSystemNotificationInternal += value;
        }

        if (shouldRegisterToCoreFs)
        {
          this.CoreFileSystem.FileSystemNotification += this.CoreFileSystem_FileSystemNotification;
        }
      }

      remove
      {
        if (value == null) { return; }
        bool shouldUnRegisterFromCoreFs = false;
        lock (this.mEventsStateLock)
        {
          this.OnFileSystemNotificationInternal -= value;
          if (this.OnFileSystemNotificationInternal == null || this.OnFileSystemNotificationInternal.GetInvocationList().Length == 0)
          {
            shouldUnRegisterFromCoreFs = true;
          }
        }

        if (shouldUnRegisterFromCoreFs)
        {
          this.CoreFileSystem.FileSystemNotification -= this.CoreFileSystem_FileSystemNotification;
        }
      }
    }

    /// <summary>
    /// Notification arguments. When there are no name details, every path getter returns an empty
    /// string and every change flag returns false. CurrentParsingName falls back to the target's
    /// parsing name.
    /// </summary>
    private class OnFileSystemNotificationArgs : IFileSystemNotificationEventArgs, IFileSystemNameDetails
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="OnFileSystemNotificationArgs"/> class.
      /// </summary>
      /// <param name="target">The target directory.</param>
      /// <param name="operation">The notification operation type.</param>
      /// <param name="nameDetails">The name details.</param>
      public OnFileSystemNotificationArgs(IDirectoryInfo target, FileSystemNotificationOperationType operation, IFileSystemNameDetails nameDetails)
      {
        this.Target = target;
        this.Operation = operation;
        this.NameDetails = nameDetails;
      }

      /// <summary>
      /// Gets the target.
      /// </summary>
      public IDirectoryInfo Target { get; private set; }

      public FileSystemNotificationOperationType Operation { get; private set; }

      /// <summary>
      /// Gets the name details.
      /// </summary>
      /// <value>
      /// The name details.
      /// </value>
      private IFileSystemNameDetails NameDetails { get; set; }

      /// <summary>
      /// Gets a value indicating whether the file system path has changed for the subject item.
      /// </summary>
      public bool HasFileSystemPathChanged
      {
        get { return this.NameDetails != null ? this.NameDetails.HasFileSystemPathChanged : false; }
      }

      /// <summary>
      /// Gets a value indicating whether the parsing path has changed for the subject item.
      /// </summary>
      public bool HasParsingPathChanged
      {
        get { return this.NameDetails != null ? this.NameDetails.HasParsingPathChanged : false; }
      }

      /// <summary>
      /// Gets the old parsing path.
      /// </summary>
      public string OldParsingPath
      {
        get
        {
          return this.NameDetails != null ? this.NameDetails.OldParsingPath : string.Empty;
        }
      }

      /// <summary>
      /// Gets the new parsing path.
      /// </summary>
      public string NewParsingPath
      {
        get
        {
          return this.NameDetails != null ? this.NameDetails.NewParsingPath : string.Empty;
        }
      }

      /// <summary>
      /// Gets the old file system path.
      /// </summary>
      public string OldFileSystemPath
      {
        get
        {
          return this.NameDetails != null ? this.NameDetails.OldFileSystemPath : string.Empty;
        }
      }

      /// <summary>
      /// Gets the new file system patj.
      /// </summary>
      /// <value>
      /// The new file system path.
      /// </value>
      public string NewFileSystemPath
      {
        get
        {
          return this.NameDetails != null ? this.NameDetails.NewFileSystemPath : string.Empty;
        }
      }

      /// <summary>
      /// Gets the current full name.
      /// </summary>
      /// <value>
      /// The full name.
      /// </value>
      public string CurrentParsingName
      {
        get
        {
          return this.NameDetails != null ?
            this.NameDetails.CurrentParsingName :
            this.Target != null ?
              this.Target.ParsingName :
              string.Empty;
        }
      }

      /// <summary>
      /// Gets the old full name.
      /// </summary>
      public string OldParsingName
      {
        get
        {
          return this.NameDetails != null ? this.NameDetails.OldParsingName : string.Empty;
        }
      }

      /// <summary>
      /// Gets the old display path.
      /// </summary>
      public string OldDisplayPath
      {
        get
        {
          return this.NameDetails != null ?
            this.NameDetails.OldDisplayPath :
            string.Empty;
        }
      }

      /// <summary>
      /// Gets the new display path.
      /// </summary>
      /// <value></value>
      public string NewDisplayPath
      {
        get
        {
          return this.NameDetails != null ?
            this.NameDetails.NewDisplayPath :
            string.Empty;
        }
      }

      /// <summary>
      /// Gets the old display name.
      /// </summary>
      /// <value>
      /// The old display name.
      /// </value>
      public string OldDisplayName
      {
        get
        {
          return this.NameDetails != null ?
            this.NameDetails.OldDisplayName :
            string.Empty;
        }
      }

      /// <summary>
      /// Gets the new display name.
      /// </summary>
      /// <value>
      /// The new display name.
      /// </value>
      public string NewDisplayName
      {
        get
        {
          return this.NameDetails != null ?
            this.NameDetails.NewDisplayName :
            string.Empty;
        }
      }

      /// <summary>
      /// Gets a value indicating whether this display name has changed.
      /// </summary>
      public bool HasDisplayNameChanged
      {
        get
        {
          return this.NameDetails == null ? false : this.NameDetails.HasDisplayNameChanged;
        }
      }

      /// <summary>
      /// Gets a value indicating whether this display path has changed.
      /// </summary>
      public bool HasDisplayPathChanged
      {
        get
        {
          return this.NameDetails != null && this.NameDetails.HasDisplayPathChanged;
        }
      }

      /// <summary>
      /// Gets a value indicating whether this parsing name has changed.
      /// </summary>
      public bool HasParsingNameChanged
      {
        get
        {
          return this.NameDetails == null ? false : this.NameDetails.HasParsingNameChanged;
        }
      }
    }

    private void CoreFileSystem_FileSystemNotification(ICoreFileSystem argSender, 
      FileSystemNotificationOperationType argNotification, 
      CoreFileSystemDirectory argAffectedDirectory,
      IFileSystemNameDetails argNameDetails)
    {
      // Notices from another core file system instance, or notices that arrive after the last
      // subscriber left, are dropped.
      if (argSender != this.CoreFileSystem || this.OnFileSystemNotificationInternal == null)
      {
        return;
      }

      IDirectoryInfo target = argAffectedDirectory != null ? new Directory(argAffectedDirectory, this) : null;
      IFileSystemNotificationEventArgs eventArgs = new OnFileSystemNotificationArgs(target, argNotification, argNameDetails);
      // The null-conditional call covers a subscriber removed between the check above and the
      // call.
      this.OnFileSystemNotificationInternal?.Invoke(this, eventArgs);
    }

    #endregion

    #region GetFile and GetDirectory

    /// <summary>
    /// Gets the directory specified by path argument. If the specified path doesn't exist, 
    /// the method will return null, unless dontLoadNonExistingItems argument is set to false. 
    /// In that case File system will search for first existing parent directory and wrap it 
    /// in virtual directory for specified argument.
    /// </summary>
    /// <param name="path">The path of the directory to get.</param>
    /// <param name="window">The window for possible UI that needs to be shown.</param>
    /// <param name="isFileSystemPath">if set to <c>true</c> inspected path is file system path (real path).</param>
    /// <param name="useCachedValuesOnly">if set to <c>true</c> only cached values will be used for the specified directory. No file systems iterations will be done.</param>
    /// <param name="dontLoadNonExistingItems">if set to <c>true</c> [don't load non existing items].</param>
    /// <returns>The directory for given path.</returns>
    [CanBeNull]
    public IDirectoryInfo GetDir(string path, IntPtr window, bool isFileSystemPath = true,
      bool useCachedValuesOnly = false, bool dontLoadNonExistingItems = false)
    {
      ICoreFileSystemDirectory res = this.CoreFileSystem.GetDir(path, window, useCachedValuesOnly, dontLoadNonExistingItems,
        isFileSystemPath, CancellationToken.None);
      return res != null ? new Directory(res, this) : null;
    }

    /// <summary>
    /// Gets the file specified by path argument. If the specified path doesn't exist, 
    /// the method will return null, unless dontLoadNonExistingItems argument is set to false.
    /// </summary>
    /// <param name="path">The path of the file to get.</param>
    /// <param name="window">The window for possible UI that needs to be shown.</param>
    /// <param name="isFileSystemPath">if set to <c>true</c> [is file system path].</param>
    /// <param name="useCachedValuesOnly">if set to <c>true</c> only cached values will be used for the specified directory. No file systems iterations will be done.</param>
    /// <param name="dontLoadNonExistingItems">if set to <c>true</c> [don't load non existing items].</param>
    /// <returns>The file for the given path.</returns>
    [CanBeNull]
    public IFileInfo GetFile(string path, IntPtr window, bool isFileSystemPath = true,
      bool useCachedValuesOnly = false, bool dontLoadNonExistingItems = false)
    {
      ICoreFileSystemFile res = this.CoreFileSystem.GetFile(path, window, useCachedValuesOnly, dontLoadNonExistingItems,
        isFileSystemPath, CancellationToken.None);
      return res != null ? new File(res, this) : null;
    }

    #endregion

    #region Item lock manager methods

    /// <summary>
    /// Locks the paths.
    /// </summary>
    /// <remarks>
    /// The locks are always weak and internal system locks priority over the ones created by this method.
    /// </remarks>
    /// <param name="lockType">Type of the lock.</param>
    /// <param name="paths">The paths.</param>
    /// <returns>
    /// IDisposable object that represents created locks. In order to release the lock, call Dispose on the result.
    /// </returns>
    /// <exception cref="System.ArgumentException">Invalid file system path. {p}</exception>
    public IDisposable LockPaths(ItemLockType lockType, params string[] paths)
    {
      // A None lock type or an empty path list returns null instead of a disposable, so callers
      // must check for null before disposing.
      if (LockingManager.AreLockFlagsEquivalent(lockType, ItemLockType.None) || paths.Length == 0)
      {
        return null;
      }

      if (paths.Any(p => !FileSystemUtilities.IsValidFileSystemPath(p)))
      {
        throw new ArgumentException(string.Format("Invalid file system path. {0}", string.Join(", ", paths)), nameof(paths));
      }

      // The User flag is always added, so these locks can be told apart from the locks that jobs
      // take.
      return this.LockManager.LockItems(lockType | ItemLockType.User, paths);
    }

    /// <summary>
    /// Locks the paths. The locks always will have User flag (regardless on the flags found in enumeration).
    /// </summary>
    /// <remarks>
    /// The locks are always weak and internal system locks priority over the ones created by this method.
    /// </remarks>
    /// <param name="locks">Locks. Key - Lock type, Value - Paths to lock.</param>
    /// <returns>
    /// IDisposable object that represents created locks. In order to release the lock, call Dispose on the result.
    /// </returns>
    public IDisposable LockPaths(IEnumerable<KeyValuePair<ItemLockType, IEnumerable<string>>> locks)
    {
      return this.LockManager.LockItems(locks);
    }

    /// <summary>
    /// Determines whether file system path has any lock of given lock type. Search
    /// can be done in three ways - direct (lock is on passed file system path), indirect 
    /// (lock is on any of it's parent directories) or on all (combination of last two)
    /// </summary>
    /// <param name="absoluteFileSystemPath">The absolute file system path.</param>
    /// <param name="type">The type.</param>
    /// <param name="scope">The scope.</param>
    /// <returns>
    ///   <c>true</c> if the specified absolute file system path has lock; otherwise, <c>false</c>.
    /// </returns>
    public bool HasPathAnyOfLocks(string absoluteFileSystemPath, ItemLockType type, ItemLockScope scope = ItemLockScope.Direct)
    {
      return this.LockManager.HasAnyLock(absoluteFileSystemPath, type, scope);
    }
    #endregion

    /// <summary>
    /// Gets special directory for the specified <see cref="Environment.SpecialFolder"/> enumeration.
    /// </summary>
    /// <param name="folder">The special directory enumeration.</param>
    /// <param name="hwnd">Handle of the parent window.</param>
    /// <returns>
    /// Directory for the specified special folder. Might return null.
    /// </returns>
    public IDirectoryInfo GetSpecialDirectory(Environment.SpecialFolder folder, IntPtr hwnd)
    {
      ICoreFileSystemDirectory res = this.CoreFileSystem.GetSpecialDirectory(folder, hwnd);
      return res != null ? new Directory(res, this) : null;
    }

    #region File system operations

    /// <summary>
    /// Deletes registry <see cref="IFileSystemSourceDestinationList"/> on work list in file system
    /// manager to perform real file system work. Destination item in transaction 
    /// is ignored for delete operation.
    /// Caller has ownership over the work list.
    /// </summary>
    /// <param name="workList">List of items on which the operation should be performed.</param>
    /// <param name="cancellationToken">Token used for signaling cancellation of operation.</param>
    /// <param name="progressHandler">Handler for progress reporting.</param>
    /// <param name="failureHandler">Handler for failure reporting.</param>
    /// <param name="onTransactionFinished">Handler for transaction finished event reporting.</param>
    /// <param name="userToken">Token used for multiplexing behavior. Will be provided in all events for this job.</param>
    /// <param name="flags">Flags that tell how the operation should be performed.</param>
    /// <param name="messageWindowHandler">Handler of window that will receive native shell messages.</param>
    /// <param name="progressWindowTitle">Override for standard title of progress window.
    /// (if progress is shown)</param>
    /// <returns>Operation result.</returns>
    public IFileSystemOperationResult Delete(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      object userToken = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Delete,
        workList,
        flags,
        messageWindowHandler,
        progressWindowTitle,
        userToken,
        null,
        progressHandler,
        failureHandler,
        null,
        onTransactionFinished,
        null,
        null,
        cancellationToken);
      return this.ExecuteFileSystemJob(argJob);
    }

    /// <summary>
    /// Deletes <see cref="IFileSystemSourceDestinationList"/> on work list in file system
    /// manager to perform real file system work. Destination item in transaction 
    /// is ignored for delete operation.
    /// Caller has ownership over the work list.
    /// </summary>
    /// <param name="workList">Work list on which the operation should be performed.</param>
    /// <param name="cancellationToken">Token used for signaling cancellation of operation.</param>
    /// <param name="progressHandler">Handler for progress reporting.</param>
    /// <param name="prerequisiteHandler">
    /// Handler that will be called when transaction was prequalified and is ready for execution.
    /// </param>
    /// <param name="failureHandler">Handler for failure reporting.</param>
    /// <param name="onTransactionFinished">Handler for transaction finished event.</param>
    /// <param name="userToken">Token used for multiplexing behavior. Will be provided in all events for this job.</param>
    /// <param name="finishedHandler">Handler for job finished event.</param>
    /// <param name="handlersContext">Synchronization context on which handlers will be executed.</param>
    /// <param name="flags">Flags that tell how the operation should be performed.</param>
    /// <param name="messageWindowHandler">Handler of window that will receive native shell messages.</param>
    /// <param name="progressWindowTitle">Override for standard title of progress window.
    /// (if progress is shown)</param>
    /// <returns>Started asynchronous operation job.</returns>
    public IExtendedAsyncResult DeleteAsync(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Action prerequisiteHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      object userToken = null,
      Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
      SynchronizationContext handlersContext = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Delete, 
        workList,
        flags, 
        messageWindowHandler, 
        progressWindowTitle, 
        userToken, 
        prerequisiteHandler,
        progressHandler, 
        failureHandler,
        null, 
        onTransactionFinished, 
        finishedHandler, 
        handlersContext,
        cancellationToken);
      return this.ExecuteFileSystemJobAsynchronously(argJob);
    }

    /// <summary>
    /// Moves <see cref="IFileSystemSourceDestinationList"/> on work list in file system
    /// manager to perform real file system work. 
    /// Caller has ownership over the work list.
    /// </summary>
    /// <param name="workList">Work list on which the operation should be performed.</param>
    /// <param name="cancellationToken">Token used for signaling cancellation of operation.</param>
    /// <param name="progressHandler">Handler for progress reporting.</param>
    /// <param name="failureHandler">Handler for failure reporting.</param>
    /// <param name="nameConflictHandler">Handler for name conflicts.</param>
    /// <param name="onTransactionFinished">Handler for transaction finished event.</param>
    /// <param name="userToken">Token used for multiplexing behavior. Will be provided in all events for this job.</param>
    /// <param name="flags">Flags that tell how the operation should be performed.</param>
    /// <param name="messageWindowHandler">Handler of window that will receive native shell messages.</param>
    /// <param name="progressWindowTitle">Override for standard title of progress window.
    /// (if progress is shown)</param>
    /// <returns>Operation result.</returns>
    public IFileSystemOperationResult Move(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      object userToken = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Move,
        workList,
        flags,
        messageWindowHandler,
        progressWindowTitle,
        userToken,
        null,
        progressHandler,
        failureHandler,
        nameConflictHandler,
        onTransactionFinished,
        null,
        null,
        cancellationToken);
      return this.ExecuteFileSystemJob(argJob);
    }

    /// <summary>
    /// Moves <see cref="IFileSystemSourceDestinationList"/> on work list in file system
    /// manager to perform real file system work. 
    /// Caller has ownership over the work list.
    /// </summary>
    /// <param name="workList">Work list on which the operation should be performed.</param>
    /// <param name="cancellationToken">Token used for signaling cancellation of operation.</param>
    /// <param name="progressHandler">Handler for progress reporting.</param>
    /// <param name="argBeforeExecutionHandler">
    /// Handler that will be called when transaction was prequalified and is ready for execution.
    /// </param>
    /// <param name="failureHandler">Handler for failure reporting.</param>
    /// <param name="nameConflictHandler">Handler for name conflicts.</param>
    /// <param name="onTransactionFinished">Handler for transaction finished event.</param>
    /// <param name="userToken">Token used for multiplexing behavior. Will be provided in all events for this job.</param>
    /// <param name="finishedHandler">Handler for job finished event.</param>
    /// <param name="handlersContext">Synchronization context on which handlers will be executed.</param>
    /// <param name="flags">Flags that tell how the operation should be performed.</param>
    /// <param name="messageWindowHandler">Handler of window that will receive native shell messages.</param>
    /// <param name="progressWindowTitle">Override for standard title of progress window.
    /// (if progress is shown)</param>
    /// <returns>Started asynchronous operation job.</returns>
    public IExtendedAsyncResult MoveAsync(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Action argBeforeExecutionHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      object userToken = null,
      Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
      SynchronizationContext handlersContext = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Move,
        workList,
        flags,
        messageWindowHandler,
        progressWindowTitle,
        userToken,
        argBeforeExecutionHandler,
        progressHandler,
        failureHandler,
        nameConflictHandler,
        onTransactionFinished,
        finishedHandler,
        handlersContext,
        cancellationToken);
      return this.ExecuteFileSystemJobAsynchronously(argJob);
    }

    /// <summary>
    /// Copies <see cref="IFileSystemSourceDestinationList"/> on work list in file system
    /// manager to perform real file system work. 
    /// Caller has ownership over the work list.
    /// </summary>
    /// <param name="workList">Work list on which the operation should be performed.</param>
    /// <param name="cancellationToken">Token used for signaling cancellation of operation.</param>
    /// <param name="progressHandler">Handler for progress reporting.</param>
    /// <param name="failureHandler">Handler for failure reporting.</param>
    /// <param name="nameConflictHandler">Handler for name conflicts.</param>
    /// <param name="onTransactionFinished">Handler for transaction finished event.</param>
    /// <param name="userToken">Token used for multiplexing behavior. Will be provided in all events for this job.</param>
    /// <param name="flags">Flags that tell how the operation should be performed.</param>
    /// <param name="messageWindowHandler">Handler of window that will receive native shell messages.</param>
    /// <param name="progressWindowTitle">Override for standard title of progress window.
    /// (if progress is shown)</param>
    /// <returns>Operation result.</returns>
    public IFileSystemOperationResult Copy(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      object userToken = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Copy,
        workList,
        flags,
        messageWindowHandler,
        progressWindowTitle,
        userToken, 
        null,
        progressHandler,
        failureHandler,
        nameConflictHandler,
        onTransactionFinished,
        null,
        null,
        cancellationToken);
      return this.ExecuteFileSystemJob(argJob);
    }

    /// <summary>
    /// Copies the asynchronous.
    /// </summary>
    /// <param name="workList">The work list.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="progressHandler">The progress handler.</param>
    /// <param name="argBeforeExecutionHandler">The argument before execution handler.</param>
    /// <param name="failureHandler">The failure handler.</param>
    /// <param name="nameConflictHandler">The name conflict handler.</param>
    /// <param name="userToken">The user token.</param>
    /// <param name="onTransactionFinished">The transaction finished handler.</param>
    /// <param name="finishedHandler">The finished handler.</param>
    /// <param name="handlersContext">The handlers context.</param>
    /// <param name="flags">The flags.</param>
    /// <param name="messageWindowHandler">The message window handler.</param>
    /// <param name="progressWindowTitle">The progress window title.</param>
    /// <returns>
    /// Started asynchronous operation job.
    /// </returns>
    public IExtendedAsyncResult CopyAsync(
      IFileSystemSourceDestinationList workList,
      CancellationToken cancellationToken,
      Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
      Action argBeforeExecutionHandler = null,
      Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
      Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
      object userToken = null,
      Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
      Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
      SynchronizationContext handlersContext = null,
      FileSystemJobFlags flags = FileSystemJobFlags.None,
      IntPtr messageWindowHandler = default(IntPtr),
      string progressWindowTitle = null)
    {
      PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationBegin);
      FileSystemJob argJob = this.CreateJobFromIFileSystemSourceDestinationList(
        OperationType.Copy,
        workList,
        flags,
        messageWindowHandler,
        progressWindowTitle,
        userToken, 
        argBeforeExecutionHandler,
        progressHandler,
        failureHandler,
        nameConflictHandler,
        onTransactionFinished,
        finishedHandler,
        handlersContext,
        cancellationToken);
      return this.ExecuteFileSystemJobAsynchronously(argJob);
    }

    /// <summary>
    /// Creates the file system job from file system INSTRUCTIONS!
    /// </summary>
    /// <param name="masterOperationType">Type of the master operation.</param>
    /// <param name="workList">The work list.</param>
    /// <param name="flags">The flags.</param>
    /// <param name="hwnd">The HWND.</param>
    /// <param name="customProgressWindowTitle">The custom progress window title.</param>
    /// <param name="userToken">The user token.</param>
    /// <param name="beforeExecutionHandler">The before execution handler.</param>
    /// <param name="progressHandler">The progress handler.</param>
    /// <param name="failureHandler">The failure handler.</param>
    /// <param name="nameConflictHandler">The name conflict handler.</param>
    /// <param name="transactionCompletedCallback">The transaction completed callback.</param>
    /// <param name="finishedHandler">The finished handler.</param>
    /// <param name="handlersContext">The handlers context.</param>
    /// <param name="token">The token.</param>
    /// <returns>Created job.</returns>
    /// <exception cref="System.ArgumentException">Invalid work list given. - workList</exception>
    private FileSystemJob CreateJobFromIFileSystemSourceDestinationList(
        OperationType masterOperationType,
        IFileSystemSourceDestinationList workList,
        FileSystemJobFlags flags,
        IntPtr hwnd,
        string customProgressWindowTitle,
        object userToken,
        Action beforeExecutionHandler,
        Action<IAsyncOperationProgressHandlerArgs> progressHandler,
        Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler,
        Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler,
        Action<IAsyncOperationTransactionCompletedHandlerArgs> transactionCompletedCallback,
        Action<IAsyncOperationFinishedHandlerArgs> finishedHandler,
        SynchronizationContext handlersContext,
        CancellationToken token)
    {
      // A null work list and a work list without transactions are rejected in the same way.
      if (workList?.Transactions == null)
      {
        throw new ArgumentException("Invalid work list given.", nameof(workList));
      }

      FileSystemJob argJob = new FileSystemJob(
        this,
        flags,
        hwnd,
        customProgressWindowTitle,
        userToken,
        beforeExecutionHandler,
        progressHandler,
        failureHandler,
        nameConflictHandler,
        finishedHandler,
        transactionCompletedCallback,
        handlersContext, token);

      foreach (IFileSystemTransaction trans in workList.Transactions)
      {
        if (trans == null)
        {
          // NotifyInvalidWorkList always throws, so the continue after this call is never reached;
          // any invalid transaction fails the whole request.
          NotifyInvalidWorkList("Invalid transaction");
          continue;
        }

        // Empty transactions are kept so that they are still counted and reported with their tag,
        // even though there is nothing to execute.
        if (trans.IsEmptyTransaction)
        {
          argJob.AddEmptyTransaction(trans.Tag);
          continue;
        }

        if (!IsOperationValid(trans.MasterOperation, masterOperationType))
        {
          NotifyInvalidWorkList("Invalid Master Operation");
        }

        FileSystemTransaction fsTrans = argJob.AddTransaction(
          trans.MasterOperationExecutesFirst,
          trans.Tag,
          trans.PerformSilent);
        if (!fsTrans.AddItem(
          masterOperationType,
          trans.MasterOperation.SourceFullPath,
          trans.MasterOperation.DestinationFullPath,
          true,
          trans.MasterOperation.CanBeIgnored))
        {
          FileSystemLog.LogLine("ERROR : Failed to create file system argJob. Unable to add master work item");
          // Returning null makes ExecuteFileSystemJob return a result of Other without running
          // anything.
          return null; // could not prepare argJob - cancel operation
        }

        if (trans.OperationSourcesAndDestinations == null)
        {
          continue;
        }

        foreach (IFileSystemAtomicOperation op in trans.OperationSourcesAndDestinations)
        {
          // XMP files are a special case
          OperationType opType = masterOperationType;
          // An XMP item keeps a copy at the source when it asks for that, so a move of that item
          // becomes a copy.
          if (op is IFileSystemXmpAtomicOperation)
          {
            opType = this.DefineXmpOperationType(op, masterOperationType);
          }

          if (!IsOperationValid(op, opType))
          {
            NotifyInvalidWorkList("One or more of side operations are invalid");
          }

          if (!fsTrans.AddItem(opType, op.SourceFullPath, op.DestinationFullPath, false, op.CanBeIgnored))
          {
            FileSystemLog.LogLine("ERROR : Failed to create file system argJob. Unable to add work item");
            return null; // could not prepare argJob - cancel operation
          }
        }
      }

      return argJob;
    }

    /// <summary>
    /// Defines the type of the XMP operation.
    /// </summary>
    /// <param name="operation">The operation.</param>
    /// <param name="operationType">Type of the operation.</param>
    /// <returns></returns>
    private OperationType DefineXmpOperationType(IFileSystemAtomicOperation operation, OperationType operationType)
    {
      IFileSystemXmpAtomicOperation xmpOperation = operation as IFileSystemXmpAtomicOperation;
      return operationType == OperationType.Move && xmpOperation.KeepCopyInSourceDirectory ? 
        OperationType.Copy : 
        operationType;
    }

    /// <summary>
    /// Determines whether the specified operation is valid for given operation type.
    /// </summary>
    /// <param name="operation">The operation.</param>
    /// <param name="type">The type.</param>
    /// <returns>
    /// True if operation can be executed.
    /// </returns>
    private static bool IsOperationValid(IFileSystemAtomicOperation operation, OperationType type)
    {
      if (operation == null)
      {
        return false;
      }

      if (string.IsNullOrWhiteSpace(operation.SourceFullPath))
      {
        return false;
      }

      // For a non-delete operation, only the source path is tested here, the same as the check
      // above, so an empty destination is not rejected.
      if (type != OperationType.Delete && string.IsNullOrWhiteSpace(operation.SourceFullPath))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Notifies the invalid work list.
    /// </summary>
    /// <param name="argMessage">The message.</param>
    /// <exception cref="System.ArgumentException">Invalid work list given. - workList</exception>
    private static void NotifyInvalidWorkList(string argMessage)
    {
      FileSystemLog.LogLine("ERROR : Cannot create file operation - {0}", argMessage);
      throw new ArgumentException("Invalid work list given.", "workList");
    }

    /// <summary>
    /// Executes the file system job thread func.
    /// </summary>
    /// <param name="argParam">The argument parameter.</param>
    private void ExecuteFileSystemJobThreadFunc(object argParam)
    {
      if (argParam is FileSystemJob argJob)
      {
        try
        {
          // Exceptions are caught here because an exception on this background thread would
          // otherwise end the process; the finished handler has already been given the exception
          // in ExecuteFileSystemJob's finally block.
          this.ExecuteFileSystemJob(argJob);
        }
        catch (Exception ex)
        {
          FileSystemLog.LogLine("ERROR : Exception during file system async argJob execution {0}:{1}", ex, ex.Message);
        }
      }
      else
      {
        FileSystemLog.LogLine("ERROR : Unable to start file system async argJob - invalid start parameter given");
      }
    }

    /// <summary>
    /// Executes the file system job.
    /// </summary>
    /// <param name="argJob">The argument job.</param>
    /// <returns>Async result for passed argument job.</returns>
    private IExtendedAsyncResult ExecuteFileSystemJobAsynchronously(FileSystemJob argJob)
    {
      // Background STA thread: it does not keep the process alive, and STA is set because the core
      // operations may show shell UI. The returned job is the async result; exceptions are only
      // logged inside the thread function.
      Thread thread = new Thread(this.ExecuteFileSystemJobThreadFunc)
      {
        IsBackground = true
      };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start(argJob);
      return argJob;
    }

    /// <summary>
    /// Executes the file system job.
    /// </summary>
    /// <param name="argJob">The argument job.</param>
    /// <returns>Operation result.</returns>
    private IFileSystemOperationResult ExecuteFileSystemJob(FileSystemJob argJob)
    {      
      FileSystemOperationResultWrapper res = new FileSystemOperationResultWrapper(argJob);
      // A null job comes from CreateJobFromIFileSystemSourceDestinationList when an item could not
      // be added. A job that is already executing is not run again; both cases return a result of
      // Other.
      if (argJob == null || argJob.IsExecuting)
      {
        return res;
      }

      Exception operationFailureException = null;
      try
      {
        argJob.IsExecuting = true;

        // All transactions are locked before any of them runs, so paths in later transactions are
        // already held while earlier ones execute.
        foreach (FileSystemTransaction trans in argJob.Transactions)
        {
          this.LockTransaction(trans);
        }

        this.NotifyProgressChange(argJob);
        // The overall result starts as ResultOk because ProcessFilySystemTransaction cancels every
        // remaining transaction once the overall result is no longer ResultOk.
        res.OverallOperationResult = FileSystemOperationResult.ResultOk;
        argJob.PrerequisiteHandler?.Invoke();

        foreach (FileSystemTransaction trans in argJob.Transactions)
        {
          this.ProcessFilySystemTransaction(trans, argJob, res, isAlternativeTransaction: false);
        }

        return res;
      }
      // ReSharper disable once RedundantCatchClause
      catch (Exception ex)
      {
        // This catch is not redundant  - we put exception in local variable here so we can handle it in finally block
        operationFailureException = ex;
        // The exception is kept only so the finally block can pass it to the finished handler; it
        // is still rethrown to the caller.
        throw;
      }
      finally
      {
        // The finally block also releases locks for transactions that never ran, for example after
        // an exception; transactions that did run already released theirs in
        // ProcessFilySystemTransaction.
        argJob.IsCompleted = true;
        foreach (FileSystemTransaction trans in argJob.Transactions)
        {
          if (trans.LockTag != null)
          {
            trans.LockTag.Dispose();
            trans.LockTag = null;
          }
        }

        PerformanceLogger.DefaultInstance.AddEvent(EventTypes.FileOperationEnd);

        HandleJobFinish(res, operationFailureException);
      }
    }

    /// <summary>
    /// Locks the transaction.
    /// </summary>
    /// <param name="trans">The argument transaction.</param>
    private void LockTransaction([CanBeNull] FileSystemTransaction trans)
    {
      if (trans == null)
      {
        return;
      }

      // Paths are grouped by lock type so the transaction takes all its locks in one LockItems
      // call and one disposable releases them all.
      Dictionary<ItemLockType, IEnumerable<string>> locksToDo = new Dictionary<ItemLockType, IEnumerable<string>>();
      if (trans.MasterItem != null)
      {
        ItemLockType srcType, destType;
        GetLockTypeForOperation(
          trans.MasterItem.OperationType,
          trans.MasterItem.SourceFullPath,
          trans.MasterItem.DestinationFullPath,
          out srcType,
          out destType);
        UpdateLocksList(srcType, trans.MasterItem.SourceFullPath, locksToDo);
        UpdateLocksList(destType, trans.MasterItem.DestinationFullPath, locksToDo);
      }

      if (trans.SideItems != null)
      {
        foreach (FileSystemAtomicOperation op in trans.SideItems)
        {
          ItemLockType srcType, destType;
          GetLockTypeForOperation(op.OperationType, op.SourceFullPath, op.DestinationFullPath, out srcType, out destType);
          UpdateLocksList(srcType, op.SourceFullPath, locksToDo);
          UpdateLocksList(destType, op.DestinationFullPath, locksToDo);
        }
      }

      if (locksToDo.Count > 0)
      {
        trans.LockTag = this.LockManager.LockItems(locksToDo);
      }
    }

    /// <summary>
    /// Updates the list of paths to lock inside the dictionary with locks.
    /// </summary>
    /// <param name="type">The argument type.</param>
    /// <param name="path">The argument path.</param>
    /// <param name="dict">The argument dictionary.</param>
    private static void UpdateLocksList(ItemLockType type, string path, Dictionary<ItemLockType, IEnumerable<string>> dict)
    {
      if (type == ItemLockType.None || string.IsNullOrEmpty(path))
      {
        return;
      }

      // This cast holds because every value in the dictionary is a List created in this method.
      if (dict.ContainsKey(type))
      {
        ((List<string>)dict[type]).Add(path);
      }
      else
      {
        dict[type] = new List<string>() { path };
      }
    }

    /// <summary>
    /// Gets the lock type for operation.
    /// </summary>
    /// <param name="type">The argument operation.</param>
    /// <param name="srcPath">The argument source path.</param>
    /// <param name="dstPath">The argument destination path.</param>
    /// <param name="source">The out source type if the lock.</param>
    /// <param name="destination">The out destination type of the lock.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">type</exception>
    private static void GetLockTypeForOperation(
      OperationType type,
      string srcPath,
      string dstPath,
      out ItemLockType source,
      out ItemLockType destination)
    {
      switch (type)
      {
        case OperationType.Copy:
          source = ItemLockType.CopySource | ItemLockType.Read;
          destination = ItemLockType.CopyDestination | ItemLockType.Write;
          break;
        case OperationType.Move:
          source = ItemLockType.MoveSource | ItemLockType.Write;
          destination = ItemLockType.MoveDestination | ItemLockType.Write;
          try
          {
            // A move inside one directory is locked as a rename. Example: "C:\a\x.txt" to
            // "C:\a\y.txt" gets RenameSource and RenameDestination. Any error while reading the
            // paths keeps the move lock types.
            string srcDir = Path.GetDirectoryName(srcPath);
            string dstDir = Path.GetDirectoryName(dstPath);
            if (FileSystemUtilities.ArePathsEqual(srcDir, dstDir))
            {
              source = ItemLockType.RenameSource | ItemLockType.Write;
              destination = ItemLockType.RenameDestination | ItemLockType.Write;
            }
          }
          catch (Exception)
          {
            // ignore
          }

          break;
        case OperationType.Delete:
          source = ItemLockType.Delete | ItemLockType.Write;
          destination = ItemLockType.None;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(type));
      }
    }


    /// <summary>
    /// Processes the fily system transaction.
    /// </summary>
    /// <param name="trans">The argument transaction.</param>
    /// <param name="job">The argument job.</param>
    /// <param name="res">The OUT argument result</param>
    /// <param name="isAlternativeTransaction">if set to <c>true</c> [is alternative transaction].</param>
    private void ProcessFilySystemTransaction(
      FileSystemTransaction trans,
      FileSystemJob job,
      FileSystemOperationResultWrapper res, 
      bool isAlternativeTransaction)
    {
      FileSystemOperationResult argRes = FileSystemOperationResult.Other;
      try
      {
        FileSystemOperationResult? alternativeTransactionResult = null;
        // Once a transaction fails, every later one is reported as Cancelled, but each still gets
        // a transaction-completed notice.
        if (res.OverallOperationResult != FileSystemOperationResult.ResultOk)
        {
          // if result is not ok there was already a critical error before - we don't have to continue
          argRes = FileSystemOperationResult.Cancelled;
        }
        else if (trans == null)
        {
          argRes = FileSystemOperationResult.Other;
        }
        else if (job.IsCancelled)
        {
          argRes = FileSystemOperationResult.Cancelled;
        }
        else if (trans.IsEmptyTransaction)
        {
          argRes = FileSystemOperationResult.ResultOk;
          trans.MarkEmptyTransactionAsCompleted();
        }
        else
        {
          argRes = this.ExecuteFileSystemTransaction(trans, out alternativeTransactionResult);
        }

        // This assignment can replace a failure with ResultOk only when the overall result was
        // ResultOk before, because a failed result leads to Cancelled above.
        res.OverallOperationResult = alternativeTransactionResult ?? argRes;
        return;
      }
      catch (Exception ex)
      {
        argRes = FileSystemOperationResult.Other;
        Framework.UserAnalytics.UserAnalyticsMonitor.TrackException(false, ex, "Executing file system transaction.");
        FileSystemLog.LogLineAndDebugFail("Exception while processing transaction {0} : {1}", ex, ex.Message);
      }
      finally
      {
        // A transaction's locks are released as soon as it finishes, not when the job ends, so
        // later transactions do not keep earlier paths locked.
        if (trans != null && trans.LockTag != null)
        {
          trans.LockTag.Dispose();
          trans.LockTag = null;
        }
        this.NotifyProgressChange(job);
        this.NotifyTransactionCompleted(trans, argRes);
      }
    }

    /// <summary>
    /// Executes the file system transaction.
    /// </summary>
    /// <param name="trans">The argument transaction.</param>
    /// <param name="alternativeTransactionResult">
    /// If operation has continued in alternative transaction,
    /// this parameter will be null. Otherwise it will hold the result of
    /// alternative transaction.
    /// </param>
    /// <returns>
    /// Operation result for the given transaction
    /// </returns>
    private FileSystemOperationResult ExecuteFileSystemTransaction(FileSystemTransaction trans,
      out FileSystemOperationResult? alternativeTransactionResult)
    {
      alternativeTransactionResult = null;
      if (trans.IsCancelled)
      {
        return FileSystemOperationResult.Cancelled;
      }

      FileSystemOperationResult argRes = FileSystemOperationResult.ResultOk;
      FileSystemAtomicOperation masterOp = trans.MasterItem;
      IFileSystemTransaction altTransaction;
      // The master item is the only one checked with canReplaceTransaction set, so only it may
      // hand back an alternative transaction; side items go through the two-argument overload,
      // which never offers replacement.
      argRes = this.DetectNameConflicts(ref masterOp, true, out altTransaction);
      if (masterOp.BreakJobExecution)
      {
        return FileSystemOperationResult.Cancelled;
      }

      // A conflict on the master item that was not resolved ends the transaction before any item
      // runs, unless the item may be ignored either by its own flag or by a handler answer.
      if (argRes != FileSystemOperationResult.ResultOk &&
        altTransaction == null &&
        !masterOp.CanBeIgnoredFromHandler &&
        !masterOp.CanBeIgnored)
      {
        return argRes;
      }

      // When the handler supplies an alternative transaction, the original one reports Cancelled
      // and the alternative's result goes out through alternativeTransactionResult;
      // ProcessFilySystemTransaction prefers that value over the Cancelled return when it sets the
      // overall result.
      if (altTransaction != null)
      {
        alternativeTransactionResult = this.ExecuteAlternativeFileSystemTransactionGiven(altTransaction, trans);
        return FileSystemOperationResult.Cancelled;
      }

      // If the master conflict answer was BreakTransaction, every item, the master included, is
      // marked skipped and recorded as not finished, so the transaction-completed handler still
      // sees each of them.
      bool shouldSkipTransaction = masterOp.SkipTransaction;
      // Execute atomic operations one by one
      foreach (FileSystemAtomicOperation op in trans)
      {
        FileSystemAtomicOperation currentOp = op;
        if (shouldSkipTransaction)
        {
          op.Skip = true;
          trans.AddExecutedOperation(op, false);
          continue;
        }

        // The master item's conflicts were already handled above, so only side items are checked
        // here; argRes still holds the master's result when the loop reaches the master item.
        if (currentOp != masterOp)
        {
          argRes = this.DetectNameConficts(ref currentOp);
        }

        // An item is executed only when its conflict check came back ResultOk; otherwise it falls
        // through to the ignore and break checks below with the conflict result.
        if (argRes == FileSystemOperationResult.ResultOk)
        {
          argRes = this.ExecuteFileSystemAtomicOperation(currentOp);
          trans.AddExecutedOperation(currentOp, currentOp.Finished);
        }

        this.NotifyProgressChange(trans.Job);
        if (currentOp.BreakJobExecution)
        {
          return FileSystemOperationResult.Cancelled;
        }

        // A BreakTransaction answer on this item skips all later items but still counts the
        // transaction as ResultOk, because the handler chose to stop it.
        if (currentOp.SkipTransaction)
        {
          shouldSkipTransaction = true;
          argRes = FileSystemOperationResult.ResultOk;
          continue;
        }

        // An item that did not finish and may not be ignored stops the transaction with its
        // failure result. The continue path is reached only when the result is ResultOk, for
        // example when a handler asked for Retry and the item is still not finished.
        if (!currentOp.Finished && !currentOp.CanBeIgnoredFromHandler && !currentOp.CanBeIgnored)
        {
          if (argRes == FileSystemOperationResult.ResultOk)
          {
            continue;
          }

          break;
        }

        // A finished or ignorable item resets the result so that one ignored failure does not
        // become the transaction's result.
        argRes = FileSystemOperationResult.ResultOk;
      }

      return argRes;
    }

    /// <summary>
    /// Executes the alternative file system transaction given.
    /// </summary>
    /// <param name="alternativeTransactionToExecute">The argument alternative transaction to execute.</param>
    /// <param name="originalTransaction">The argument original transaction.</param>
    /// <returns>
    /// Operation result for executing alternative transaction given
    /// </returns>
    private FileSystemOperationResult ExecuteAlternativeFileSystemTransactionGiven(
      IFileSystemTransaction alternativeTransactionToExecute,
      FileSystemTransaction originalTransaction)
    {
      FileSystemOperationResult argRes = FileSystemOperationResult.Other;

      // The alternative transaction always uses the original master item's operation type for all
      // its items.
      FileSystemTransaction alternativeTransaction = new FileSystemTransaction(originalTransaction.Job,
        alternativeTransactionToExecute.MasterOperationExecutesFirst,
        alternativeTransactionToExecute.Tag,
        originalTransaction.PreformSilent);
      try
      {
        // Add master operation
        alternativeTransaction.AddItem(
          originalTransaction.MasterItem.OperationType,
          alternativeTransactionToExecute.MasterOperation.SourceFullPath,
          alternativeTransactionToExecute.MasterOperation.DestinationFullPath,
          true,
          alternativeTransactionToExecute.MasterOperation.CanBeIgnored);

        // Add side operations
        if (alternativeTransactionToExecute.OperationSourcesAndDestinations != null)
        {
          foreach (IFileSystemAtomicOperation op in alternativeTransactionToExecute.OperationSourcesAndDestinations)
          {
            alternativeTransaction.AddItem(
              originalTransaction.MasterItem.OperationType,
              op.SourceFullPath,
              op.DestinationFullPath,
              false,
              op.CanBeIgnored);
          }
        }

        // The alternative transaction is locked in addition to the original, whose locks are still
        // held at this point.
        this.LockTransaction(alternativeTransaction);
        FileSystemOperationResult? tmp;
        argRes = this.ExecuteFileSystemTransaction(alternativeTransaction, out tmp);
        return tmp ?? argRes;
      }
      catch
      {
        return FileSystemOperationResult.Other;
      }
      finally
      {
        // Consider old transaction skipped
        foreach (FileSystemAtomicOperation op in originalTransaction)
        {
          op.Skip = true;
        }

        // Notify handlers for new transactions
        this.NotifyTransactionCompleted(alternativeTransaction, argRes);

        if (alternativeTransaction.LockTag != null)
        {
          alternativeTransaction.LockTag.Dispose();
          alternativeTransaction.LockTag = null;
        }
      }
    }

    /// <summary>
    /// Detects if there are any name conflicts for given atomic operation.
    /// </summary>
    /// <param name="op">The argument operation.</param>
    /// <returns>
    /// Operation result
    /// </returns>
    private FileSystemOperationResult DetectNameConficts([CanBeNull]ref FileSystemAtomicOperation op)
    {
      IFileSystemTransaction dummy;
      return this.DetectNameConflicts(ref op, false, out dummy);
    }

    /// <summary>
    /// Detects if there are any name conflicts for given atomic operation.
    /// </summary>
    /// <param name="op">The argument operation.</param>
    /// <param name="canReplaceTransaction">The argument can replace transaction.</param>
    /// <param name="replacementTransaction">The replacement transaction given by user.</param>
    /// <returns>
    /// Operation result
    /// </returns>
    private FileSystemOperationResult DetectNameConflicts(ref FileSystemAtomicOperation op, bool canReplaceTransaction, out IFileSystemTransaction replacementTransaction)
    {
      FileSystemOperationResult argRes = FileSystemOperationResult.ResultOk;
      replacementTransaction = null;
      // There is no conflict check for deletes, for items already resolved, or when a parent
      // window is given without ForceNoConfirmation, because the core operation is left to show
      // its own confirmation UI in that case.
      if (op.OperationType == OperationType.Delete ||
        op.Finished ||
        op.Skip ||
        op.ForceReplaceOnNameConflict ||
        op.SkipTransaction ||
        (op.Transaction.Job.ParentWindowForUIElements != IntPtr.Zero &&
          !op.Transaction.Job.Flags.HasFlag(FileSystemJobFlags.ForceNoConfirmation)))
      {
        return argRes;
      }

      FileSystemJobFlags flags = FileSystemJobFlags.None;
      try
      {
        string destToUse;
        bool shouldRepeatConflictCheck = false;
        bool wasOperationResolved = false;
        // The loop runs again after a custom name is chosen, so the new destination is also
        // checked for a clash. Example: the handler renames "a.txt" to "a (2).txt", which also
        // exists, so the handler is asked again.
        do
        {
          destToUse = op.DestinationFullPath;
          shouldRepeatConflictCheck = false;
          argRes = FileSystemOperationResult.ResultOk;
          if (System.IO.File.Exists(destToUse))
          {
            argRes = FileSystemOperationResult.FileExists;
          }
          else if (System.IO.Directory.Exists(destToUse))
          {
            argRes = FileSystemOperationResult.FolderExists;
          }

          if (argRes != FileSystemOperationResult.ResultOk)
          {
            wasOperationResolved = true;
            // The result is reset to ResultOk when the loop ends because every way out of it means
            // the conflict was resolved; an unhandled conflict returns early with FileExists or
            // FolderExists.
            if (!this.HandleNameConflicts(argRes, ref op, ref flags, ref destToUse, canReplaceTransaction, out replacementTransaction))
            {
              return argRes; // there was a conflict and we couldn't handle it
            }

            // The flags chosen here do not reach the item's run, so an auto generated name is
            // taken as the new destination.
            if (flags.HasFlag(FileSystemJobFlags.AutoRenameOnConflicts))
            {
              destToUse = PathHelper.FindFreeFilename(destToUse);
            }

            // The comparison ignores case, so a custom name that differs only in letter case does
            // not count as a new destination and is not checked again.
            if (!op.Skip && replacementTransaction == null && string.Compare(destToUse, op.DestinationFullPath, true) != 0)
            {
              shouldRepeatConflictCheck = true;
              op.DestinationFullPath = destToUse;
            }
          }
          else
          {
            wasOperationResolved = false;
          }
        } while (shouldRepeatConflictCheck ||
          (wasOperationResolved && replacementTransaction == null && !op.Skip && !op.ForceReplaceOnNameConflict));

        argRes = FileSystemOperationResult.ResultOk;
      }
      catch
      {
        FileSystemLog.LogLineAndDebugFail("ERROR : Failed to pre-validate item existence for : {0}", op.DestinationFullPath);
      }

      return argRes;
    }

    /// <summary>
    /// Executes the file system atomic operation.
    /// </summary>
    /// <param name="op">The argument operation.</param>
    /// <returns>
    /// Operation result
    /// </returns>
    private FileSystemOperationResult ExecuteFileSystemAtomicOperation(FileSystemAtomicOperation op)
    {
      FileSystemOperationResult argRes = FileSystemOperationResult.ResultOk;

      string origDestPath = op.DestinationFullPath;

      FileSystemJobFlags flags = op.Transaction.Job.Flags;
      // The loop repeats until the item finishes or is skipped. Retries are counted through
      // RetryCount, but a Retry answer from the failure handler does not raise the count cap a
      // second time, so repeated Retry answers keep looping for as long as the handler asks.
      while (!op.Skip && !op.Finished)
      {
        bool shouldAttemptRetry;
        switch (op.OperationType)
        {
          case OperationType.Copy:
            argRes = this.CoreFileSystem.Copy(op.SourceFullPath, op.DestinationFullPath, flags,
              op.Transaction.Job.ParentWindowForUIElements, op.Transaction.Job.CustomProgressWindowTitle);
            break;
          case OperationType.Delete:
            argRes = this.CoreFileSystem.Delete(op.SourceFullPath, flags,
              op.Transaction.Job.ParentWindowForUIElements, op.Transaction.Job.CustomProgressWindowTitle);
            break;
          case OperationType.Move:
            argRes = this.CoreFileSystem.Move(op.SourceFullPath, op.DestinationFullPath, flags,
              op.Transaction.Job.ParentWindowForUIElements, op.Transaction.Job.CustomProgressWindowTitle);
            break;
          default:
            FileSystemLog.LogLineAndDebugFail("ERROR : Unknown file system operation - {0}", op.OperationType.ToString());
            argRes = FileSystemOperationResult.Other;
            return argRes;
        }

        if (!this.HasOperationSuceeded(argRes, op.OperationType, out shouldAttemptRetry))
        {
          op.IncrementRetryCount(); // an error occur so we might want to try again?          

          // Automatic retries happen only for results marked retry-worthy (Other, LockViolation,
          // SharingViolation) and stop at MaxRetryCount; after that the conflict handler and then
          // the failure handler are tried.
          if (op.RetryCount < op.MaxRetryCount && shouldAttemptRetry)
          {
            continue; // Force retry
          }

          // See if there are alternative methods of resolving the issue at hand
          if (!this.HandleNameConflicts(argRes, ref op, ref flags, ref origDestPath) &&
            !this.HandleFailure(argRes, ref op))
          {
            op.Skip = true;
          }

          // A custom name from the name conflict handler is where the next attempt goes.
          op.DestinationFullPath = origDestPath;
        }
        else // Operation has went smoothly
        {
          op.Finished = true;
        }
      }

      return argRes;
    }

    #region Event notification helper methods

    private void NotifyProgressChange(FileSystemJob job)
    {
      if (job?.ProgressHandler == null)
      {
        return;
      }

      bool wasProgressValueFound;
      // When no progress value can be worked out, no progress event is raised.
      int progressValue = job.GetTotalProgress(out int totalTransactions, out int finishedTransactions, out wasProgressValueFound);
      if (!wasProgressValueFound)
      {
        return;
      }

      HandlerArgsProgress callbackArg = new HandlerArgsProgress(finishedTransactions, totalTransactions, progressValue, job.UserToken);
      // Handlers are sent synchronously to the job's context unless the job is already running on
      // that context, so a job running on the UI thread calls them directly and does not deadlock
      // on Send.
      if (job.HandlersContext != null && job.HandlersContext != SynchronizationContext.Current)
      {
        job.HandlersContext.Send(d => job.ProgressHandler(callbackArg), null);
      }
      else
      {
        job.ProgressHandler(callbackArg);
      }
    }

    private void NotifyTransactionCompleted(FileSystemTransaction transaction, FileSystemOperationResult result)
    {
      transaction?.MarkNotifyCompleted();

      FileSystemJob job = transaction?.Job;
      if (job == null)
      {
        return;
      }

      Action<IAsyncOperationTransactionCompletedHandlerArgs> handler = job.PerTransactionResultHandler;
      if (handler == null)
      {
        return;
      }

      SynchronizationContext context = job.HandlersContext;
      HandlerArgsTransactionCompleted callbackArg = new HandlerArgsTransactionCompleted(job.UserToken, transaction.Tag,
        transaction.CompletedAtomicOperations, result);
      if (context != null && context != SynchronizationContext.Current)
      {
        job.HandlersContext.Send(d => handler(callbackArg), null);
      }
      else
      {
        handler(callbackArg);
      }
    }

    /// <summary>
    /// Handle file system failure. First checks if the operation can be ignored, if so sets
    /// the op OUT argument so the operation would skip the operation. Otherwise invokes handler
    /// method on the master item if one exist, otherwise global failure handler (the one set
    /// on whole transaction/argJob). Based on the user's handler response actions are performed.
    /// </summary>
    /// <param name="res">The argument file system operation result.</param>
    /// <param name="operation">The atomic operation.</param>
    /// <returns>
    /// True if there was a failure and we couldn't handle it.
    /// </returns>
    private bool HandleFailure(FileSystemOperationResult res, ref FileSystemAtomicOperation operation)
    {
      // A cancelled result never reaches the failure handler, so the item is skipped by the caller
      // without asking the user.
      if (res == FileSystemOperationResult.Cancelled)
      {
        return false;
      }

      FileSystemAtomicOperation op = operation;
      // An item with CanBeIgnored set, or a job without a failure handler, gets no handling here;
      // the caller then skips the item.
      if (!op.CanBeIgnored && op.Transaction.Job.FailureHandler != null)
      {
        // If a marshalled handler throws before it assigns a value, the default answer
        // BreakEverything stops the job.
        OperationFailureHandlerResult answer = OperationFailureHandlerResult.BreakEverything;
        HandlerArgsFailure args = new HandlerArgsFailure(res,
          op.Transaction.MasterItem.SourceFullPath,
          op.SourceFullPath,
          op.DestinationFullPath,
          op.Transaction.Job.UserToken);
        if (op.Transaction.Job.HandlersContext != null && op.Transaction.Job.HandlersContext != SynchronizationContext.Current)
        {
          op.Transaction.Job.HandlersContext.Send(d => answer = op.Transaction.Job.FailureHandler(args), null);
        }
        else
        {
          answer = op.Transaction.Job.FailureHandler(args);
        }

        switch (answer)
        {
          case OperationFailureHandlerResult.BreakEverything:
            op.BreakJobExecution = true;
            op.Skip = true;
            break;
          case OperationFailureHandlerResult.Ignore:
            op.Skip = true;
            op.CanBeIgnoredFromHandler = true;
            break;
          case OperationFailureHandlerResult.BreakTransaction:
            op.SkipTransaction = true;
            op.CanBeIgnoredFromHandler = true;
            op.Skip = true;
            break;
          // Retry leaves the item unfinished and not skipped, so the execute loop runs it again.
          case OperationFailureHandlerResult.Retry:
            break;
        }

        return true;
      }

      // we don't have any special way of handling failure
      return false;
    }

    /// <summary>
    /// Handle file system name conflicts. First checks if the operation can be ignored, if so sets
    /// the op OUT argument so the operation would skip the operation. Otherwise invokes handler
    /// method on the master item if one exist, otherwise global nameConflicts handler (the one set
    /// on whole transaction/argJob). Based on the user's handler response actions are performed.
    /// </summary>
    /// <param name="res">The argument file system operation result.</param>
    /// <param name="operation">The atomic operation.</param>
    /// <param name="flagsToUse">IN then OUT argument describing flags to use for operation execution.</param>
    /// <param name="destinationToUse">IN then OUT argument destinations to use for operation execution.</param>
    /// <returns>
    /// True if there was a failure and we couldn't handle it.
    /// </returns>
    private bool HandleNameConflicts(FileSystemOperationResult res, ref FileSystemAtomicOperation operation,
      ref FileSystemJobFlags flagsToUse, ref string destinationToUse)
    {
      IFileSystemTransaction dummy;
      return this.HandleNameConflicts(res, ref operation, ref flagsToUse, ref destinationToUse, false, out dummy);
    }

    /// <summary>
    /// Handle file system name conflicts. First checks if the operation can be ignored, if so sets
    /// the op OUT argument so the operation would skip the operation. Otherwise invokes handler
    /// method on the master item if one exist, otherwise global nameConflicts handler (the one set
    /// on whole transaction/argJob). Based on the user's handler response actions are performed.
    /// </summary>
    /// <param name="res">The argument file system operation result.</param>
    /// <param name="operation">The atomic operation.</param>
    /// <param name="flagsToUse">IN then OUT argument describing flags to use for operation execution.</param>
    /// <param name="destinationToUse">IN then OUT argument destinations to use for operation execution.</param>
    /// <param name="canReplaceTransaction">If set to <c>true</c> [can replace transaction].</param>
    /// <param name="replacementTransaction">The replacement transaction.</param>
    /// <returns>
    /// True if there was a failure and we couldn't handle it.
    /// </returns>
    private bool HandleNameConflicts(FileSystemOperationResult res, ref FileSystemAtomicOperation operation,
      ref FileSystemJobFlags flagsToUse, ref string destinationToUse,
      bool canReplaceTransaction, out IFileSystemTransaction replacementTransaction)
    {
      FileSystemAtomicOperation op = operation;
      replacementTransaction = null;
      // Side items marked CanBeIgnored are not offered conflict resolution. The master item is
      // still offered resolution when canReplaceTransaction is set.
      if (op.CanBeIgnored && !canReplaceTransaction)
      {
        return false;
      }

      if (op.Transaction.Job.NameConflictHandler == null)
      {
        return false;
      }

      if (res != FileSystemOperationResult.FolderExists &&
        res != FileSystemOperationResult.FileExists &&
        res != FileSystemOperationResult.SameFile)
      {
        return false;
      }

      NameConfilctItemType conflictItemType;
      switch (res)
      {
        case FileSystemOperationResult.FileExists:
          conflictItemType = NameConfilctItemType.File;
          break;
        case FileSystemOperationResult.SameFile:
          conflictItemType = NameConfilctItemType.SameAsSource;
          break;
        default:
          if (res == FileSystemOperationResult.FolderExists)
          {
            conflictItemType = NameConfilctItemType.Directory;
          }
          else
          {
            conflictItemType = NameConfilctItemType.Unknown;
          }
          break;
      }

      // If a handler does not set a response, the HandlerResponse default of BreakEverything is
      // used and the whole job stops.
      NameConflictHandlerResult answer = NameConflictHandlerResult.BreakEverything;
      FileSystem.HandlerArgsNameConflict callbackArg = new FileSystem.HandlerArgsNameConflict(
        op.Transaction.MasterItem.SourceFullPath,
        op.SourceFullPath,
        op.DestinationFullPath,
        conflictItemType,
        op.Transaction.Job.UserToken,
        canReplaceTransaction,
        !canReplaceTransaction, // can't replace transaction so we want auto rename
        op.Transaction.PreformSilent);

      // When source and destination are the same path, Replace is chosen without asking and
      // nothing is deleted, because deleting the destination would delete the source.
      bool sourceAndDestAreEqual = FileSystemUtilities.ArePathsEqual(op.DestinationFullPath, op.SourceFullPath);
      if (sourceAndDestAreEqual)
      {
        answer = NameConflictHandlerResult.Replace;
      }
      else
      {
        if (op.Transaction.Job.HandlersContext != null && op.Transaction.Job.HandlersContext != SynchronizationContext.Current)
        {
          op.Transaction.Job.HandlersContext.Send(d => op.Transaction.Job.NameConflictHandler(callbackArg), null);
        }
        else
        {
          op.Transaction.Job.NameConflictHandler(callbackArg);
        }

        answer = callbackArg.HandlerResponse;
      }

      switch (answer)
      {
        case NameConflictHandlerResult.BreakEverything:
          op.Skip = true;
          op.BreakJobExecution = true;
          break;
        case NameConflictHandlerResult.BreakTransaction:
          op.Skip = true;
          op.SkipTransaction = true;
          op.CanBeIgnoredFromHandler = true;
          break;
        case NameConflictHandlerResult.Replace:
          if (!sourceAndDestAreEqual)
          {
            // The existing destination is deleted without any UI before the operation runs again.
            // The result of this delete is not checked; the retried copy or move reports any
            // leftover clash.
            this.CoreFileSystem.Delete(operation.DestinationFullPath, FileSystemJobFlags.ForceProgressHide |
                                                                        FileSystemJobFlags.ForceNoErrorUI |
                                                                        FileSystemJobFlags.ForceNoConfirmation |
                                                                        FileSystemJobFlags.ForceNoMkDirConfirm);

            // We don't want to log it if destination was origianlly the source path
            this.AddFileSystemLoggingOnXmpFileConflict(op);
          }
          else if (res == FileSystemOperationResult.SameFile)
          {
            // The core found the item to be its own destination: there is nothing left to replace.
            op.Finished = true;
          }

          // ForceReplaceOnNameConflict also makes DetectNameConflicts skip this item on later
          // checks.
          op.ForceReplaceOnNameConflict = true;
          break;
        case NameConflictHandlerResult.Skip:
          op.CanBeIgnoredFromHandler = true;
          op.Skip = true;
          break;
        case NameConflictHandlerResult.UseCustomName:
          // ResolvedPath is always non-blank here, because its setter rejects blank values.
          destinationToUse = callbackArg.ResolvedPath;
          break;
        case NameConflictHandlerResult.UseCustomNameAutoGenerated:
          // The flags are passed by reference, so auto rename applies to this item's later core
          // calls through the flags local in ExecuteFileSystemAtomicOperation.
          flagsToUse = flagsToUse | FileSystemJobFlags.AutoRenameOnConflicts;
          break;
        case NameConflictHandlerResult.UseAlternativeTransaction:
          if (callbackArg.ReplacementTransaction == null)
          {
            FileSystemLog.LogLineAndDebugFail("ERROR : Replacement transaction not set");
          }

          replacementTransaction = callbackArg.ReplacementTransaction;
          break;
        default:
          FileSystemLog.LogLineAndDebugFail("ERROR : Unknown name conflict resolving response {0}", answer);
          op.Skip = true;
          break;
      }

      // Every conflict result that reaches this point counts as handled, including an alternative
      // transaction that is null after an error was logged.
      return true;
    }

    private void AddFileSystemLoggingOnXmpFileConflict(FileSystemAtomicOperation operation)
    {
      var filePath = operation.DestinationFullPath;
      if
      (Path.GetExtension(filePath).ToLower().Equals(".xmp")) {
        FileSystemLog.LogLine("XMP FILE CONFLICT : Replacing {0} with {1}", 
        operation.DestinationFullPath, operation.SourceFullPath);
      }
    }

    /// <summary>
    /// Handles the job finish.
    /// </summary>
    /// <param name="res">The argument result.</param>
    /// <param name="ex">The argument exception.</param>
    private static void HandleJobFinish(FileSystemOperationResultWrapper res, Exception ex)
    {
      if (res?.Job?.FinishedHandler == null)
      {
        return;
      }

      // Success means the overall result is ResultOk. An exception during the job is passed to the
      // handler here and also rethrown by ExecuteFileSystemJob.
      HandlerArgsFinished callbackArg = new HandlerArgsFinished(res, ex, res.OverallOperationResult == FileSystemOperationResult.ResultOk,
        res.Job.UserToken);
      if (res.Job.HandlersContext != null && res.Job.HandlersContext != SynchronizationContext.Current)
      {
        res.Job.HandlersContext.Send(d => res.Job.FinishedHandler(callbackArg), null);
      }
      else
      {
        res.Job.FinishedHandler(callbackArg);
      }
    }
    #endregion

    /// <summary>
    /// Returns true if passed file system operation result is OK for passed operation type
    /// </summary>
    /// <param name="res">The result of operation.</param>
    /// <param name="type">Type of the operation.</param>
    /// <param name="assessedRetryWorthiness">IN then OUT argument suggesting if failure might change on repeating the same operation.</param>
    /// <returns><c>true</c> if passed result is OK for the operation type, otherwise <c>false</c>.</returns>
    private bool HasOperationSuceeded(FileSystemOperationResult res, OperationType type, out bool assessedRetryWorthiness)
    {
      // evaluate retry worthiness
      assessedRetryWorthiness = false;
      if (res == FileSystemOperationResult.ResultOk)
      {
        return true;
      }

      if (res == FileSystemOperationResult.Other)
      {
        // This result is returned when item can not be created or operation can not be performed temporarily
        assessedRetryWorthiness = true;
      }
      else if (res == FileSystemOperationResult.LockViolation || res == FileSystemOperationResult.SharingViolation)
      {
        assessedRetryWorthiness = true;
        // This pause gives whoever holds a lock time to release it before the retry. It runs on
        // the job's thread, which is the caller's thread for the synchronous Copy, Move and Delete
        // methods.
        Thread.Sleep(100); // We need to give it some time to release the file, when we retry
      }

      // handle special cases where success differs from general
      if (type == OperationType.Delete)
      {
        // For a delete, these results count as success when they come before a retry is chosen,
        // because the item is treated as gone afterwards.
        if (res == FileSystemOperationResult.AccessDenied ||
          res == FileSystemOperationResult.VolumeRead ||
          res == FileSystemOperationResult.InvalidFiles)
        {
          // In this cases if we don't want to retry - delete should just be ok - item will not be present after
          // unsuccessful delete
          return true;
        }
      }
      else if (type == OperationType.Move)
      {
        // Sametimes move operation reports same file while actually moving the file
        // (happens with native explorer too)
        if (res == FileSystemOperationResult.SameFile)
        {
          return true;
        }
      }
      // You can add custom cases to recognize operation that succeded on you own terms

      return false;
    }

    #endregion

    public byte[] ReadAllBytes(string argPath)
    {
      if (string.IsNullOrWhiteSpace(argPath))
      {
        throw new ArgumentException("Path cannot be null or whitespace", nameof(argPath));
      }
      return System.IO.File.ReadAllBytes(argPath);
    }

    #region Disposing

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
      this.CoreFileSystem?.Dispose();
      // The static locking manager is cleaned up even when this instance was built with an
      // injected manager through Create.
      LockingManager.CleanUp();
    }

    #endregion

    #region Operation results wrapper

    private class FileSystemOperationResultWrapper : IFileSystemOperationResult
    {
      public FileSystemOperationResultWrapper(FileSystemJob job, FileSystemOperationResult startResult = FileSystemOperationResult.Other)
      {
        this.Job = job;
        this.OverallOperationResult = startResult;
      }

      public FileSystemJob Job { get; private set; }

      public FileSystemOperationResult OverallOperationResult { get; set; }

      public IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> ExecutedOperations
      {
        get
        {
          if (this.Job == null)
          {
            yield break;
          }

          if (this.Job.ExecutedOperations == null)
          {
            yield break;
          }

          // This enumerates the job's executed operations lazily, so it reflects their state when
          // it is read, not when the result was created.
          foreach (KeyValuePair<IFileSystemAtomicOperation, bool> op in this.Job.ExecutedOperations)
          {
            yield return op;
          }
        }
      }
    }
    #endregion

    #region Async operation handler argument classes

    private class HandlerArgs : IAsyncOperationHandlerArgs
    {
      public HandlerArgs(object userToken)
      {
        this.UserToken = userToken;
      }

      public object UserToken { get; private set; }
    }

    private class HandlerArgsFailureGeneric : HandlerArgs, IAsyncOperationAffectedItemsDetails
    {
      public HandlerArgsFailureGeneric(string masterItemSource, string affectedSource, string affectedDestination, object userToken) : base(userToken)
      {
        this.TransactionMasterSourceItem = masterItemSource;
        this.AffectedItemDestination = affectedDestination;
        this.AffectedItemSource = affectedSource;
      }
      public string TransactionMasterSourceItem { get; private set; }

      public string AffectedItemSource { get; private set; }

      public string AffectedItemDestination { get; private set; }
    }

    private class HandlerArgsFailure : HandlerArgsFailureGeneric, IAsyncOperationFailureHandlerArgs
    {
      public HandlerArgsFailure(FileSystemOperationResult result, 
        string masterSourcePath, 
        string faliedSourcePath,
        string failedDestinationPath, 
        object userToken) : base(masterSourcePath, faliedSourcePath, failedDestinationPath, userToken)
      {
        this.Result = result;
      }

      /// <inheritdoc />
      public FileSystemOperationResult Result { get; private set; }
    }

    private class HandlerArgsNameConflict : HandlerArgsFailureGeneric, IAsyncOperationNameConflictHandlerArgs
    {
      private IFileSystemTransaction mReplacementTransaction;
      private NameConflictHandlerResult mNameConflictHandlerResult;
      private string mResolvedPath = string.Empty;

      public HandlerArgsNameConflict(
              string argMasterItemSource, 
              string argAffectedSource, 
              string argAffectedDestination, 
              NameConfilctItemType argItemType, 
              object argUserToken,
              bool argCanReplaceTransaction, 
              bool argSupportsAutoRename,
              bool argPerformSilent)
              : base(argMasterItemSource, argAffectedSource, argAffectedDestination, argUserToken)
      {
        this.HandlerResponse = NameConflictHandlerResult.BreakEverything;
        this.ConflictedItemType = argItemType;
        this.CanReplaceTransaction = argCanReplaceTransaction;
        this.SupportsAutoRename = argSupportsAutoRename;
        this.PerformSilent = argPerformSilent;
      }

      /// <inheritdoc />
      public NameConfilctItemType ConflictedItemType { get; private set; }

      /// <inheritdoc />
      public string ResolvedPath
      {
        get
        {
          return this.mResolvedPath;
        }
        set
        {
          if (!this.ValidateResolvedPath(value))
          {
            throw new ArgumentException("Invalid path given");
          }

          this.mResolvedPath = value;
        }
      }

      private bool ValidateResolvedPath(string value)
      {
        if (string.IsNullOrWhiteSpace(value))
        {
          return false;
        }

        return true;
      }

      /// <inheritdoc />
      public NameConflictHandlerResult HandlerResponse
      {
        get
        {
          return this.mNameConflictHandlerResult;
        }
        set
        {
          // Answers that this conflict does not allow throw in the handler's setter.
          if (!this.SupportsAutoRename && value == NameConflictHandlerResult.UseCustomNameAutoGenerated)
          {
            throw new InvalidOperationException("Name cannot be auto generated for this conflict");
          }

          if (!this.CanReplaceTransaction && value == NameConflictHandlerResult.UseAlternativeTransaction)
          {
            throw new InvalidOperationException("Entire transaction can't be replaced for this conflict");
          }

          this.mNameConflictHandlerResult = value;
        }
      }

      /// <inheritdoc />
      public bool CanReplaceTransaction { get; private set; }

      /// <inheritdoc />
      public bool SupportsAutoRename { get; private set; }

      /// <inheritdoc />
      public bool PerformSilent { get; private set; }

      /// <inheritdoc />
      public IFileSystemTransaction ReplacementTransaction
      {
        get
        {
          return this.mReplacementTransaction;
        }
        set
        {
          if (!this.CanReplaceTransaction && value != null)
          {
            throw new InvalidOperationException("Entire transaction can't be replaced for this conflict");
          }

          this.mReplacementTransaction = value;
        }
      }
    }

    /// <summary>
    /// Arguments class for progress
    /// </summary>
    private class HandlerArgsProgress : HandlerArgs, IAsyncOperationProgressHandlerArgs
    {
      public HandlerArgsProgress(int finishedTransactions, int totalTransactions, int progressValue, object userToken) : base(userToken)
      {
        this.FinishedTransactions = finishedTransactions;
        this.TotalTransactions = totalTransactions;
        this.ProgressValue = progressValue;
      }

      public int FinishedTransactions { get; private set; }
      public int TotalTransactions { get; private set; }

      public int ProgressValue { get; private set; }
    }

    /// <summary>
    /// Infromation about transaction restult
    /// </summary>
    private class HandlerArgsFinished : HandlerArgs, IAsyncOperationFinishedHandlerArgs
    {
      public HandlerArgsFinished(FileSystemOperationResultWrapper result, Exception exception, bool suceeded, object userToken) : base(userToken)
      {
        this.InternalResult = result;
        this.Exception = exception;
        this.OperationSuceeded = suceeded;
      }

      public FileSystemOperationResultWrapper InternalResult { get; private set; }

      /// <inheritdoc />
      public bool OperationSuceeded { get; private set; }

      /// <inheritdoc />
      public IFileSystemOperationResult Result { get { return this.InternalResult; } }

      /// <inheritdoc />
      public Exception Exception { get; private set; }
    }
    #endregion

    #region Arguments for handlers
    /// <summary>
    /// Arguments for transaction completed handler.
    /// </summary>
    private class HandlerArgsTransactionCompleted : HandlerArgs, IAsyncOperationTransactionCompletedHandlerArgs
    {
      private readonly object mTransactionTag = null;
      private readonly IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> mResults = null;
      private readonly FileSystemOperationResult mTransactionResult = FileSystemOperationResult.Other;

      public HandlerArgsTransactionCompleted(object userToken, 
        object transactionTag,
        IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> atomicResults,
        FileSystemOperationResult transactionresult) : base(userToken)
      {
        this.mTransactionTag = transactionTag;
        this.mTransactionResult = transactionresult;
        this.mResults = atomicResults;
      }
      public IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> AtomicResults
      {
        get
        {
          return mResults;
        }
      }

      public FileSystemOperationResult TransactionResult
      {
        get
        {
          return mTransactionResult;
        }
      }

      // ReSharper disable once ConvertToAutoProperty
      public object TransactionTag { get { return mTransactionTag; } }
    }
    #endregion
  }
}
