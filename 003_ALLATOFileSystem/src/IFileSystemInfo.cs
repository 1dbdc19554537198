/*
 * Declares the public face of a file or directory: names and paths in several forms, an image,
 * state flags, refresh and offline checks, and item locks. Two events report changes: ItemChanged
 * with the operation and name details, and LockStateChanged with the old and current ItemLockType.
 * The argument and delegate types for both events are declared alongside.
 */
using System;
using ALLATO.FileSystem;
using System.Drawing;
using System.Threading;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem
{
    public interface IFileSystemInfo
    {
        event IFileSystemInfoNotificationHandler ItemChanged;

        IFileSystem FileSystem { get; }

        IDirectoryInfo Parent { get; }

        string ImageIdentifier { get; }

        Bitmap Image { get; }

        bool IsRoot { get; }
        
        bool IsOnline { get; }

        bool Exist { get; }

        bool Create();

        bool IsInvalid { get; }

        void ValidateOfflineState(IntPtr window, CancellationToken token);

        /// <summary>
        /// Both parameters may be omitted here; BeginRefresh, the asynchronous form, requires them.
        /// </summary>
        void Refresh(IntPtr window = default, CancellationToken cancellationToken = default);

        void ReleaseResources();

        IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken);

        bool IsReadOnly { get; }

        bool IsFileSystemItem { get; }

        string FileSystemPath { get; }

        string ParsingPath { get; }

        string DisplayPath { get; }

        string DisplayName { get; }

        string ParsingName { get; }

        string PathRoot { get; }

        string RelativePath { get; }

        event IFileSystemInfoLockStateChangedHandler LockStateChanged;

        bool IsLocked { get; }

        ItemLockType Locks { get; }

        /// <summary>
        /// Takes one lock type and returns an IDisposable; Locks and IsLocked report the current
        /// lock state.
        /// </summary>
        IDisposable Lock(ItemLockType type);
    }

    /// <summary>
    /// Extends the name details with the item-level operation type.
    /// </summary>
    public interface IFileSystemInfoNotificationEventArgs : ALLATO.FileSystem.IFileSystemNameDetails
    {
        ALLATO.FileSystem.Enums.FileSystemInfoOperationType Operation { get; }
    }

    public delegate void IFileSystemInfoNotificationHandler(IFileSystemInfo sender, IFileSystemInfoNotificationEventArgs args);

    public interface IFileSystemInfoLockStateChangedArgs
    {
        ALLATO.FileSystem.Enums.ItemLockType OldLock { get; }

        ALLATO.FileSystem.Enums.ItemLockType CurrentLock { get; }
    }

    public delegate void IFileSystemInfoLockStateChangedHandler(IFileSystemInfo sender, IFileSystemInfoLockStateChangedArgs args);
}
