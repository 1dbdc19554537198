/*
 * Stands in for a directory that cannot be resolved. It reports an invalid, missing, read-only,
 * offline root with no parent, no file system and empty path and name strings. It takes event
 * subscriptions without keeping them, so it never raises anything. Its operations do no work and
 * return null, false or empty sequences, so callers need no special case beyond handling those
 * null results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;

namespace ALLATO.Core.FileSystemExtensions;

/// <summary>
/// Dummy directory info for in case a directory is called that is not supposed to be there
/// </summary>
[DebuggerDisplay("{" + nameof(DisplayName) + "}")]
internal class DummyDirectoryInfo : IDirectoryInfo
{
    #region IFileSystemInfo

    public bool IsFileSystemDirectory => false;
    public bool IsMyComputerNode => false;
    public bool HasSubDirectories => false;
    /// <summary>
    /// Both FileSystem and Parent are null, so code that follows either one from this object must
    /// check for null first.
    /// </summary>
    public IFileSystem FileSystem => null;
    public IDirectoryInfo Parent => null;
    public string ImageIdentifier => null;
    public Bitmap Image => null;
    /// <summary>
    /// IsRoot is true and Parent is null, so a walk up the parent chain ends here.
    /// </summary>
    public bool IsRoot => true;
    public bool IsOnline => false;
    public bool Exist => false;
    public bool IsInvalid => true;
    public bool IsReadOnly => true;
    public bool IsFileSystemItem => false;
    /// <summary>
    /// Every path and name string is empty rather than null, so string comparisons and display code
    /// get a value that matches no real path.
    /// </summary>
    public string FileSystemPath => string.Empty;
    public string ParsingPath => string.Empty;
    public string DisplayPath => string.Empty;
    public string DisplayName => string.Empty;
    public string ParsingName => string.Empty;
    public string PathRoot => string.Empty;
    public string RelativePath => string.Empty;
    public bool IsLocked => false;
    public ItemLockType Locks => ItemLockType.None;

    /// <summary>
    /// The accessors throw handlers away. Nothing stays referenced and no notification is ever
    /// delivered, so there is nothing to unsubscribe.
    /// </summary>
    public event IDirectoryInfoContentsChangedHandler ContentChanged
    {
        add
        {
            /* do nothing */
        }
        remove
        {
            /* do nothing */
        }
    }

    public event IFileSystemInfoNotificationHandler ItemChanged
    {
        add
        {
            /* do nothing */
        }
        remove
        {
            /* do nothing */
        }
    }

    public event IFileSystemInfoLockStateChangedHandler LockStateChanged
    {
        add
        {
            /* do nothing */
        }
        remove
        {
            /* do nothing */
        }
    }

    /// <summary>
    /// Gives back null rather than an async result, so a caller must not wait on the return value.
    /// </summary>
    public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
    {
        return null;
    }

    public bool Create()
    {
        return false;
    }

    public IDirectoryInfo CreateNewDirectory(IntPtr hwnd)
    {
        return null;
    }

    /// <summary>
    /// Gives back an empty array whatever cachedOnly is. Enumerating it yields nothing instead of
    /// failing.
    /// </summary>
    public IEnumerable<IDirectoryInfo> GetDirectories(IntPtr communicationParentWindow, bool cachedOnly = true)
    {
        return Array.Empty<IDirectoryInfo>();
    }

    public IEnumerable<IFileInfo> GetFiles(IntPtr communicationParentWindow, bool cachedOnly = true)
    {
        return Array.Empty<IFileInfo>();
    }

    /// <summary>
    /// Gives false even when compared with the same instance, so a dummy never counts as equal to
    /// any directory.
    /// </summary>
    public bool IsEqualTo(IDirectoryInfo other, bool detailedComparison)
    {
        return false;
    }

    public bool IsParentTo(IFileSystemInfo other, bool detailedComparison = false)
    {
        return false;
    }

    /// <summary>
    /// The null result is harmless in a C# using statement, which skips Dispose on a null resource.
    /// </summary>
    public IDisposable Lock(ItemLockType type)
    {
        return null;
    }

    public void Refresh(IntPtr window, CancellationToken cancellationToken)
    {
        /* do nothing */
    }

    public IExtendedAsyncResult RequestContentRefresh(
        IntPtr communicationParentWindow,
        CancellationToken cancelToken,
        bool filesLoad,
        bool dirsLoad)
    {
        return null;
    }

    public void ValidateOfflineState(IntPtr window, CancellationToken token)
    {
        /* do nothing */
    }

    public void ReleaseResources()
    {
        /* do nothing */
    }
    #endregion IFileSystemInfo
}
