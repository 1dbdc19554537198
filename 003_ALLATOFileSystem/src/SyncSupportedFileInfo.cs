#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;

using ALLATO.FileSystem.Enums;

#endregion

namespace ALLATO.FileSystem
{
    /// <summary>Provides a specialized <see cref="IFileInfo" /> which, at any given time, either internally
    /// encapsulates a local <see cref="IFileInfo" /> or a shared one, with the selection based on whether
    /// or not sync is currently active in the "parent" calling code.</summary>
    [SuppressMessage("ReSharper", "InconsistentNaming",
        Justification =
            "The 'm_' prefix is being used to construct member fields names which is internal pattern for this and other projects.")]
    public class SyncSupportedFileInfo : IFileInfo
    {
        #region Private Fields

        /// <summary>
        /// Both wrapped infos are held for the object's lifetime; every forwarded member picks one
        /// of them at call time, so neither may be null after construction.
        /// </summary>
        private IFileInfo                  m_localFileInfo;
        private IFileInfo                  m_sharedFileInfo;
        private Func<bool>                 m_isSyncSupportedGetter;

        #endregion

        #region Construction

        /// <summary>Initializes the file info</summary>
        /// <param name="argLocal">The local file info.</param>
        /// <param name="argShared">The shared file info.</param>
        /// <param name="argIsSyncSupportedGetter">The function to get the sync state.</param>
        public SyncSupportedFileInfo(IFileInfo argLocal, IFileInfo argShared,
                                     Func<bool> argIsSyncSupportedGetter)
        {
            // No null check is made here; a null local or shared info fails a few lines below when
            // its events are subscribed.
            m_localFileInfo         = argLocal;
            m_sharedFileInfo        = argShared;
            // A null getter is replaced by one that always returns false, so the wrapper then
            // always forwards to the local info.
            m_isSyncSupportedGetter = argIsSyncSupportedGetter ?? (() => false);

            // Subscribe to the notifications
            m_localFileInfo.ItemChanged  += OnLocalFileItemChanged;
            // Both sources are subscribed, not only the active one, because sync can switch on or
            // off at any time; each handler re-checks the getter when an event arrives.
            m_sharedFileInfo.ItemChanged += OnSharedFileItemChanged;

            // These subscriptions keep this wrapper reachable from the wrapped infos until
            // ReleaseResources removes them.
            m_localFileInfo.LockStateChanged  += OnLocalLockStateChanged;
            m_sharedFileInfo.LockStateChanged += OnSharedLockStateChanged;
        }

        #endregion

        #region Forwarded Properties

        /// <summary>The active <see cref="IFileInfo"/>, based off of whether or not sync is currently active.</summary>
        private IFileInfo fileInfo => m_isSyncSupportedGetter() ? m_sharedFileInfo : m_localFileInfo;

        /// <summary> Gets the file name. </summary>
        public string FileName => fileInfo.FileName;

        /// <summary> Gets the file name without the extension. </summary>
        public string FileNameWithoutExtension => fileInfo.FileNameWithoutExtension;

        /// <summary> Gets the file extension. </summary>
        public string Extension => fileInfo.Extension;

        /// <summary> Gets the file length. </summary>
        public long Length => fileInfo.Length;

        /// <summary> Gets the file modified date. </summary>
        public DateTime? DateModified => fileInfo.DateModified;

        /// <summary> Gets the item's <see cref="IFileSystem" />. </summary>
        public IFileSystem FileSystem => fileInfo.FileSystem;

        /// <summary> Gets the parent directory info. </summary>
        public IDirectoryInfo Parent => fileInfo.Parent;

        /// <summary> Gets the item's image identifier (extension or guid). </summary>
        public string ImageIdentifier => fileInfo.ImageIdentifier;

        /// <summary> Gets the item's image. </summary>
        public Bitmap Image => fileInfo.Image;

        /// <summary> Gets the item's root state (root = drive or share). </summary>
        public bool IsRoot => fileInfo.IsRoot;

        /// <summary> Gets the item's online state (offline files can be opened). </summary>
        public bool IsOnline => fileInfo.IsOnline;

        /// <summary> Gets the item's existence state. </summary>
        public bool Exist => fileInfo.Exist;

        /// <summary> Gets the item's validation state. </summary>
        public bool IsInvalid => fileInfo.IsInvalid;

        /// <summary> Gets the item's read only state. </summary>
        public bool IsReadOnly => fileInfo.IsReadOnly;

        /// <summary> Gets the item's file system read state. </summary>
        public bool IsFileSystemItem => fileInfo.IsFileSystemItem;

        /// <summary> Gets the item's file system path. </summary>
        public string FileSystemPath => fileInfo.FileSystemPath;

        /// <summary> Gets the item's parsing path. </summary>
        public string ParsingPath => fileInfo.ParsingPath;

        /// <summary> Gets the item's display path. </summary>
        public string DisplayPath => fileInfo.DisplayPath;

        /// <summary> Gets the item's display name. </summary>
        public string DisplayName => fileInfo.DisplayName;

        /// <summary> Gets the item's parsing name. </summary>
        public string ParsingName => fileInfo.ParsingName;

        /// <summary> Gets the item's path root (drive or share). </summary>
        public string PathRoot => fileInfo.PathRoot;

        /// <summary> Gets the item's relative path. </summary>
        public string RelativePath => fileInfo.RelativePath;

        /// <summary> Gets if this item has been locked. </summary>
        public bool IsLocked => fileInfo.IsLocked;

        /// <summary> Gets a description of the locks applied to this item. </summary>
        public ItemLockType Locks => fileInfo.Locks;

        #endregion

        #region Forwarded Events

        /// <summary> Raised when the active item has changed. </summary>
        public event IFileSystemInfoNotificationHandler ItemChanged
        {
            // Null handlers are ignored so the private event only ever holds real delegates.
            add
            {
                // ReSharper disable once DelegateSubtraction
                if (value == null) return;

                m_itemChanged += value;
            }
            remove => m_itemChanged -= value;
        }

        /// <summary>
        /// A local change is passed on only while sync is off, so subscribers hear about the active
        /// item alone. The sender is replaced by this wrapper.
        /// </summary>
        private void OnLocalFileItemChanged(IFileSystemInfo argSender, IFileSystemInfoNotificationEventArgs argArgs)
        {
            // ReSharper disable once UseNullPropagation
            if (m_itemChanged != null && m_isSyncSupportedGetter() == false)
                m_itemChanged(this, argArgs);
        }
        /// <summary>
        /// A shared change is passed on only while sync is on, mirroring the local handler.
        /// </summary>
        private void OnSharedFileItemChanged(IFileSystemInfo argSender, IFileSystemInfoNotificationEventArgs argArgs)
        {
            // ReSharper disable once UseNullPropagation
            if (m_itemChanged != null && m_isSyncSupportedGetter())
                m_itemChanged(this, argArgs);
        }

        /// <summary>
        /// This backing event collects the outside subscribers; the public accessors add to and
        /// remove from it.
        /// </summary>
        private event IFileSystemInfoNotificationHandler m_itemChanged;


        /// <summary>Raised when the lock state of the active item has changed.</summary>
        public event IFileSystemInfoLockStateChangedHandler LockStateChanged
        {
            add
            {
                // ReSharper disable once DelegateSubtraction
                if (value == null) return;

                m_lockStateChanged += value;
            }

            remove => m_lockStateChanged -= value;
        }

        /// <summary>
        /// A local lock change is raised only while sync is off; the getter is evaluated when the
        /// event arrives, not when it was subscribed.
        /// </summary>
        private void OnLocalLockStateChanged(IFileSystemInfo argSender, IFileSystemInfoLockStateChangedArgs argArgs)
        {
            // ReSharper disable once UseNullPropagation
            if (m_lockStateChanged != null && m_isSyncSupportedGetter() == false)
                m_lockStateChanged(this, argArgs);
        }
        /// <summary>
        /// A shared lock change is raised only while sync is on.
        /// </summary>
        private void OnSharedLockStateChanged(IFileSystemInfo argSender, IFileSystemInfoLockStateChangedArgs argArgs)
        {
            // ReSharper disable once UseNullPropagation
            if (m_lockStateChanged != null && m_isSyncSupportedGetter())
                m_lockStateChanged(this, argArgs);
        }

        private event IFileSystemInfoLockStateChangedHandler m_lockStateChanged;


        #endregion

        #region Forwarded Methods

        /// <summary>Performs a refresh of this item's <see cref="IFileSystemMetadata" />.</summary>
        /// <param name="window">The calling window's handle.</param>
        /// <param name="cancellationToken">The mechanism used to cancel any in-progress work.</param>
        public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
        {
            // The active info is chosen when this call is made; if sync flips while the refresh
            // runs, the result still belongs to the info that was active at the start.
            return this.fileInfo.BeginRefresh(window, cancellationToken);
        }

        /// <summary>Creates the item on disk.</summary>
        public bool Create()
        {
            return this.fileInfo.Create();
        }

        /// <summary>Prevents other processes writing to the lock object.</summary>
        /// <param name="type">The lock operation to perform.</param>
        public IDisposable Lock(ItemLockType type)
        {
            // The lock is taken on whichever info is active now; disposing it later releases that
            // same info even if sync has since switched.
            return this.fileInfo.Lock(type);
        }

        /// <summary>Performs a refresh of this item's <see cref="IFileSystemMetadata" />.</summary>
        /// <param name="window">The calling window's handle.</param>
        /// <param name="cancellationToken">The mechanism used to cancel any in-progress work.</param>
        public void Refresh(IntPtr window, CancellationToken cancellationToken)
        {
            this.fileInfo.Refresh(window, cancellationToken);
        }

        /// <summary>Refreshes the offline state of the network item represented by this object.</summary>
        /// <param name="window">Handle to the window that is calling this method.</param>
        /// <param name="token">An object identifying the refresh operation.</param>
        public void ValidateOfflineState(IntPtr window, CancellationToken token)
        {
           this.fileInfo.ValidateOfflineState(window, token);
        }

        /// <summary>Releases any resources pinned by this instance.</summary>
        public void ReleaseResources()
        {
            // This undoes the four subscriptions made in the constructor; it must run on the same
            // two infos so the wrapped items stop pointing at this wrapper.
            m_localFileInfo.ItemChanged  -= OnLocalFileItemChanged;
            m_sharedFileInfo.ItemChanged -= OnSharedFileItemChanged;

            m_localFileInfo.LockStateChanged  -= OnLocalLockStateChanged;
            m_sharedFileInfo.LockStateChanged -= OnSharedLockStateChanged;
        }

        #endregion

    }
}
