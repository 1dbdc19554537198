/*
 * Declares the internal contract of the core file system: looking up files and directories by
 * path, loading item attributes and names, enumerating directories, checking offline state, and
 * copy, delete, move and directory creation. Most lookups come both as a synchronous call and as a
 * Begin call that returns an IExtendedAsyncResult. GetDir, GetFile and ValidateItemOfflineState
 * also have an End call that takes that result back. Change notices go out through the
 * FileSystemNotification event, and PauseAllNotifications and ResumeAllNotifications cover all of
 * them. The InternalUseOnly members tie the core to the shell wrapper types for notification
 * registration and item conversion.
 */
using System;
using System.Threading;
using ALLATO.FileSystem.ShellWrappers;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem.Core
{
    /// <summary>
    /// Receives the concrete CoreFileSystem as sender, the kind of operation, the directory it
    /// concerns, and the old and new names and paths through IFileSystemNameDetails.
    /// </summary>
    internal delegate void CoreFileSystemNotificationHandler(CoreFileSystem sender, FileSystemNotificationOperationType notification, CoreFileSystemDirectory affectedDirectory, IFileSystemNameDetails nameDetails);

    internal interface ICoreFileSystem : IDisposable
    {
        event CoreFileSystemNotificationHandler FileSystemNotification;

        Boolean ValidateItemOfflineState(CoreFileSystemItemBase item, IntPtr hwnd, CancellationToken token, DateTime? requestTime);

        /// <summary>
        /// Paired with ResumeAllNotifications below, which is its counterpart.
        /// </summary>
        void PauseAllNotifications();

        void ResumeAllNotifications();

        void LoadItemAttributes(ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime);

        /// <summary>
        /// forceDirectoryLoadOnly is a nullable Boolean, so callers have a null state besides true
        /// and false; BeginLoadItemByName takes the same arguments in the same order.
        /// </summary>
        void LoadItemByName(CoreFileSystemDirectory directory, IntPtr hwnd, String parseName, CancellationToken token, Boolean dontLoadSimpleItems, Boolean? forceDirectoryLoadOnly);

        void LoadItemNames(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime);

        /// <summary>
        /// Matches the RefreshItem flag of Core.OperationType, which is LoadAttributes combined
        /// with LoadNames (1 | 2 = 3); requestTime may be omitted here but not in BeginRefreshItem.
        /// </summary>
        void RefreshItem(ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime = null);

        /// <summary>
        /// Two overloads: this one resolves an absolute path and says whether it is a file system
        /// path, while the next one looks a name up under a known parent directory.
        /// </summary>
        ICoreFileSystemFile GetFile(String pathAbsolute, IntPtr hwnd, Boolean cachedOnly, Boolean loadOnlyExistingItems, Boolean isFileSystemPath, CancellationToken cancelToken);

        ICoreFileSystemFile GetFile(ICoreFileSystemDirectory parent, String name, IntPtr hwnd, Boolean cachedOnly, Boolean loadOnlyExistingItems, CancellationToken cancelToken);

        FileSystemOperationResult Copy(String itemPath, String destination, FileSystemJobFlags flags, IntPtr uiParentWindowHandle, String customProgressWindowTitle);

        /// <summary>
        /// Unlike Copy and Move, Delete has no destination, and its window handle and progress
        /// title may be omitted.
        /// </summary>
        FileSystemOperationResult Delete(String itemPath, FileSystemJobFlags flags, IntPtr uiParentWindowHandle = default, String customProgressWindowTitle = null);

        FileSystemOperationResult Move(String itemPath, String destination, FileSystemJobFlags flags, IntPtr uiParentWindowHandle, String customProgressWindowTitle);

        Boolean CreateDirectory(String fullFileSystemPath, IntPtr hwnd, out Boolean alreadyExists);

        /// <summary>
        /// includeDirectories and includeFiles select the two halves that Core.OperationType names
        /// EnumerateDirectorySubDirs and EnumerateDirectoryFiles.
        /// </summary>
        void EnumerateDirectory(ICoreFileSystemDirectory directory, Boolean includeDirectories, Boolean includeFiles, IntPtr hwnd, CancellationToken cancelToken, DateTime? requestTime = null);

        ICoreFileSystemDirectory GetDir(String pathAbsolute, IntPtr hwnd, Boolean cachedOnly, Boolean loadOnlyExistingItems, Boolean isFileSystemPath, CancellationToken token);

        ICoreFileSystemDirectory GetRootDirectory();

        ICoreFileSystemDirectory GetSpecialDirectory(Environment.SpecialFolder folder, IntPtr hwnd);
        
        IExtendedAsyncResult BeginEnumerateDirectory(ICoreFileSystemDirectory directory, Boolean includeDirectories, Boolean includeFiles, IntPtr hwnd, CancellationToken cancelToken, DateTime? requestTime);

        IExtendedAsyncResult BeginGetDir(String absoluteFileSystemPath, IntPtr hwnd, Boolean cachedOnly, Boolean loadOnlyExistingItems, CancellationToken token);

        IExtendedAsyncResult BeginGetFile(String absouluteFileSystemPath, IntPtr hwnd, Boolean cachedOnly, Boolean loadOnlyExistingItems, CancellationToken token);
        
        IExtendedAsyncResult BeginLoadItemAttributes(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime);

        IExtendedAsyncResult BeginLoadItemByName(CoreFileSystemDirectory directory, IntPtr hwnd, String parseName, CancellationToken token, Boolean dontLoadSimpleItems, Boolean? forceDirectoryLoadOnly);

        IExtendedAsyncResult BeginLoadItemNames(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime);

        IExtendedAsyncResult BeginRefreshItem(ICoreFileSystemItem item, CancellationToken cancelToken, DateTime? requestTime);

        IExtendedAsyncResult BeginValidateItemOfflineState(ICoreFileSystemItem item, IntPtr hwnd, CancellationToken token, DateTime? requestTime);
        
        /// <summary>
        /// Hands back the concrete CoreFileSystemDirectory rather than the interface that GetDir
        /// returns; timeout defaults to Timeout.Infinite.
        /// </summary>
        Boolean EndGetDir(IExtendedAsyncResult res, out CoreFileSystemDirectory dir, Int32 timeout = Timeout.Infinite);

        Boolean EndGetFile(IExtendedAsyncResult res, out CoreFileSystemFile file, Int32 timeout = Timeout.Infinite);
        
        Boolean? EndValidateItemOfflineState(IExtendedAsyncResult result, int timeout = Timeout.Infinite);

        /// <summary>
        /// The object returned here is the registrationId that
        /// InternalUseOnlyUnregisterDirectoryNotifications takes back.
        /// </summary>
        object InternalUseonlyRegisterForDirectoryNotificatons(ShellDirectory dir, SHCNE filter, ShellNotificationsManager.RecursiveMode recursiveMode, ShellFileSystem.NotificationsCallbackHandler callback);

        bool InternalUseOnlyUnregisterDirectoryNotifications(object registrationId);

        ShellFile InternalUseOnlyUnknownToFile(ShellItemUnknown item);

        ShellDirectory InternalUseOnlyUnknownToDirectory(ShellItemUnknown item);

        void InternalUseOnlyReportItemChange(CoreFileSystemItemBase item, IFileSystemInfoNotificationEventArgs args);

        /// <summary>
        /// Its argument order differs from BeginEnumerateDirectory: token comes before hwnd, and an
        /// extra tag object is passed through.
        /// </summary>
        IExtendedAsyncResult BeginDirectoryContentsRefreshInternal(CoreFileSystemDirectory directory, Boolean includeDirectories, Boolean inludeFiles, CancellationToken token, IntPtr hwnd, object tag, DateTime? requestTime);

        void InternalUseOnlyDispatchNotification(NotificationTask notification);
    }
}
