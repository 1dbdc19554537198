using System;
using System.Drawing;
using System.IO;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework;

namespace ALLATO.Core.FileSystemExtensions;

/// <summary>
/// Wraps a file path and resolves the real file object only on first member access; equality and
/// hashing use the path alone, so these can be keyed without touching the file system.
/// </summary>
internal class LazyFileInfo : IFileInfo
{
    private readonly string m_path;
    private readonly IFileInfoProvider m_fileInfoProvider;
    private readonly Lazy<IFileInfo> m_file;
    public LazyFileInfo(string argPath, IFileInfoProvider argFileInfoProvider)
    {
        m_path = argPath;
        m_fileInfoProvider = argFileInfoProvider;
        // PublicationOnly lets racing threads each run the factory, but only the winning instance
        // is published; each run still subscribes its handlers, so a losing instance keeps routing
        // events here.
        m_file = new Lazy<IFileInfo>(() =>
        {
            var file = m_fileInfoProvider.GetFileInfo(m_path);
            if (file == null)
            {
                Log.LogLineApplication($"Warining: Unable to get FileInfo object for path - it is most likely too long or malformed: {m_path}");
                // A placeholder rather than null keeps every forwarding member below from
                // throwing.
                file = new DummyFileInfo(m_path);
            }

            // being that our dar is lazy, we must subscribe ourselves to the dar's events here - not in the dar itself
            // be sure to unsubscribe when cleaning up - and not before a potential use
            file.ItemChanged += OnFileItemChanged;
            file.LockStateChanged += OnLockStateChanged;

            return file;
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    #region IFileSystemInfo

    #region Events

    private event IFileSystemInfoNotificationHandler mItemChanged;

    public event IFileSystemInfoNotificationHandler ItemChanged
    {
        add
        {
            // Null handlers are ignored rather than combined into the delegate.
            if (value == null)
            {
                return;
            }

            mItemChanged += value;
        }
        remove => mItemChanged -= value;
    }

    /// <summary>
    /// Handles filed file changes - and routes the event for listeners
    /// </summary>
    /// <param name="argSender"></param>
    /// <param name="argArgs"></param>
    private void OnFileItemChanged(IFileSystemInfo argSender, IFileSystemInfoNotificationEventArgs argArgs)
    {
        // Re-raised with this wrapper as sender so listeners see the same object they subscribed
        // to.
        mItemChanged?.Invoke(this, argArgs);
    }

    private event IFileSystemInfoLockStateChangedHandler mLockStateChanged;

    public event IFileSystemInfoLockStateChangedHandler LockStateChanged
    {
        add
        {
            if (value == null)
            {
                return;
            }

            mLockStateChanged += value;
        }
        remove => mLockStateChanged -= value;
    }

    /// <summary>
    /// Handles filed lock state changes - and routes the event for listeners
    /// </summary>
    /// <param name="argSender"></param>
    /// <param name="argArgs"></param>
    private void OnLockStateChanged(IFileSystemInfo argSender, IFileSystemInfoLockStateChangedArgs argArgs)
    {
        mLockStateChanged?.Invoke(this, argArgs);
    }

    #endregion Events

    public IFileSystem FileSystem => m_file.Value.FileSystem;
    public IDirectoryInfo Parent => m_file.Value.Parent;
    public string ImageIdentifier => m_file.Value.ImageIdentifier;
    public Bitmap Image => m_file.Value.Image;
    public bool IsRoot => m_file.Value.IsRoot;
    public bool IsOnline => m_file.Value.IsOnline;
    public bool Exist => m_file.Value.Exist;
    public bool IsInvalid => m_file.Value.IsInvalid;
    public bool IsReadOnly => m_file.Value.IsReadOnly;
    public bool IsFileSystemItem => m_file.Value.IsFileSystemItem;
    public string FileSystemPath => m_file.Value.FileSystemPath;
    public string ParsingPath => m_file.Value.ParsingPath;
    public string DisplayPath => m_file.Value.DisplayPath;
    public string DisplayName => m_file.Value.DisplayName;
    public string ParsingName => m_file.Value.ParsingName;
    public string PathRoot => m_file.Value.PathRoot;
    public string RelativePath => m_file.Value.RelativePath;
    public bool IsLocked => m_file.Value.IsLocked;
    public ItemLockType Locks => m_file.Value.Locks;
    public IDisposable Lock(ItemLockType type)
    {
        return m_file.Value.Lock(type);
    }
    #endregion IFileSystemInfo

    #region IFileInfo

    public string FileName => m_file.Value.FileName;
    public string FileNameWithoutExtension => m_file.Value.FileNameWithoutExtension;
    public string Extension => m_file.Value.Extension;
    public long Length => m_file.Value.Length;
    public DateTime? DateModified => m_file.Value.DateModified;
    public bool Create()
    {
        return m_file.Value.Create();
    }
    public void ValidateOfflineState(IntPtr window, CancellationToken token)
    {
        m_file.Value.ValidateOfflineState(window, token);
    }
    public void Refresh(IntPtr window, CancellationToken cancellationToken)
    {
        m_file.Value.Refresh(window, cancellationToken);
    }
    public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
    {
        return m_file.Value.BeginRefresh(window, cancellationToken);
    }

    #endregion IFileInfo

    #region Object Overrides

    /// <summary>
    /// Pure function for determining if two LazyFileInfo objects are equal - based only on their full path
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
        if (obj is not LazyFileInfo other)
        {
            return false;
        }

        // Ordinal, case-sensitive comparison: paths differing only in letter case are different
        // objects.
        return m_path.Equals(other.m_path);
    }

    /// <summary>
    /// Returns a hashcode for the path of this object - guaranteeing that any string identical LazyFileInfo objects have an identical hashcode
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        return m_path.GetHashCode();
    }

    #endregion Object Overrides

    public void ReleaseResources()
    {
    }
}
