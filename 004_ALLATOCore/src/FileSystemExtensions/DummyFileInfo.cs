/*
 * Stands in for a file whose info object could not be obtained. It keeps the name, stem and
 * extension parsed from the given path, but reports an invalid, missing, read-only, offline item
 * with zero length, no modified date and no file system. Its parent is a DummyDirectoryInfo, so
 * walking upward ends at a dummy root. Event subscriptions are discarded and operations do nothing
 * or return null or false.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;

namespace ALLATO.Core.FileSystemExtensions;

/// <summary>
/// Dummy file info for in case a file is called that is not supposed to be there
/// </summary>
[DebuggerDisplay("{" + nameof(DisplayName) + "}")]
internal class DummyFileInfo : IFileInfo
{
    #region IFileInfo

    /// <summary>
    /// These empty defaults remain whenever parsing the path throws.
    /// </summary>
    public string FileName { get; } = string.Empty;
    public string FileNameWithoutExtension { get; } = string.Empty;
    public string Extension { get; } = string.Empty;

    /// <summary>
    /// Each part is parsed in its own try, so a failure in one leaves the others set. For example,
    /// "C:\photos\a.jpg" gives "a.jpg", "a" and ".jpg".
    /// </summary>
    public DummyFileInfo(string argPath)
    {
        try
        {
            FileName = Path.GetFileName(argPath);
        }
        catch
        {
        }

        try
        {
            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(argPath);
        }
        catch
        {
        }

        try
        {
            Extension = Path.GetExtension(argPath);
        }
        catch
        {
        }
    }

    public long Length => 0;
    public DateTime? DateModified => null;

    #endregion IFileInfo

    #region IFileSystemInfo

    public IFileSystem FileSystem => null;
    /// <summary>
    /// Each dummy file creates its own dummy parent.
    /// </summary>
    public IDirectoryInfo Parent { get; } = new DummyDirectoryInfo();
    public string ImageIdentifier => null;
    public Bitmap Image => null;
    public bool IsRoot => false;
    public bool IsOnline => false;
    public bool Exist => false;
    public bool IsInvalid => true;
    public bool IsReadOnly => true;
    /// <summary>
    /// IsFileSystemItem is true here, unlike the directory dummy.
    /// </summary>
    public bool IsFileSystemItem => true;
    /// <summary>
    /// Only this initializer sets FileSystemPath, so it stays empty. The parsing, display and name
    /// properties all return it, so the debugger display shows an empty name.
    /// </summary>
    public string FileSystemPath { get; } = string.Empty;
    public string ParsingPath => FileSystemPath;
    public string DisplayPath => FileSystemPath;
    public string DisplayName => FileSystemPath;
    public string ParsingName => FileSystemPath;
    public string PathRoot => string.Empty;
    public string RelativePath => string.Empty;
    public bool IsLocked => true;

    /// <summary>
    /// Handlers are discarded, so no change notification ever comes from a dummy.
    /// </summary>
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

    public ItemLockType Locks => ItemLockType.None;

    /// <summary>
    /// Gives back null rather than an async result.
    /// </summary>
    public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
    {
        return null;
    }

    public bool Create()
    {
        return false;
    }

    public IDisposable Lock(ItemLockType type)
    {
        return null;
    }

    public void Refresh(IntPtr window, CancellationToken cancellationToken)
    {
    }

    public void ValidateOfflineState(IntPtr window, CancellationToken token)
    {
    }

    public void ReleaseResources()
    {
    }
    #endregion IFileSystemInfo
}
