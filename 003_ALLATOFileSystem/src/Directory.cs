/*
 * Wraps a core directory record as the public directory item. It creates the directory on disk,
 * lists cached or freshly loaded children, and compares paths for equality and parenthood. Each
 * child it hands out is a new Directory or File wrapper around the core child, sharing this
 * wrapper's FileSystem. Content-change notifications are forwarded lazily: this wrapper subscribes
 * to the core directory's event only while it has subscribers of its own, and rewraps each core
 * notification around wrapper objects. Contents are refreshed either synchronously, through
 * GetDirectories or GetFiles with cachedOnly false, or asynchronously through
 * RequestContentRefresh.
 */
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.Enums;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.FileSystem
{
    internal class Directory : FileSystemInfoItem<ICoreFileSystemDirectory>, IDirectoryInfo
    {
        /// <summary>
        /// Guards the ContentChanged accessors, so the "was empty" or "is now empty" check and the
        /// delegate change happen together; the core subscription itself is changed after the lock
        /// is released.
        /// </summary>
        private readonly object mEventLock = new object();

        public Directory(ICoreFileSystemDirectory dir, FileSystem fileSystem)
            : base(dir, fileSystem)
        {
        }

        protected override IFileSystemInfoNotificationEventArgs GetComparisonArgs(ICoreFileSystemDirectory oldItem, ICoreFileSystemDirectory newItem)
        {
            return CoreFileSystemDirectory.GetComparisonArgs(oldItem, newItem);
        }
        public override bool IsRoot
        {
            get
            {
                // A wrapper with no core item reports false instead of throwing.
                return CoreItem != null && CoreItem.IsRoot;
            }
        }
        /// <summary>
        /// Returns false when the item is invalid or has no file system path. Otherwise it creates
        /// the directory and refreshes the core record, so the returned Exists matches the disk.
        /// Exceptions from CreateDirectory propagate to the caller.
        /// </summary>
        public override bool Create()
        {
            if (!IsInvalid && !string.IsNullOrWhiteSpace(FileSystemPath))
            {
                System.IO.Directory.CreateDirectory(FileSystemPath);
                // Update record so we know its details
                if (CoreItem.IsOnline)
                {
                    // The refresh must come before reading Exists below, because Exists is read
                    // from the core record, not from the disk.
                    CoreItem.FileSystem.LoadItemAttributes(CoreItem, CancellationToken.None, DateTime.Now);
                }
                else
                {
                    CoreItem.ValidateOfflineState(IntPtr.Zero, CancellationToken.None, DateTime.Now);
                }

                return CoreItem.Exists;
            }
            return false;
        }

        public event IDirectoryInfoContentsChangedHandler ContentChanged
        {
            add
            {
                // Only the change from zero subscribers to one subscribes to the core event, so
                // the core item holds one handler from this wrapper however many outside handlers
                // are added.
                bool doAdd = false;

                lock (mEventLock)
                {
                    if (mContentChanged == null || mContentChanged.GetInvocationList().Length == 0)
                    {
                        doAdd = true;
                    }

                    mContentChanged += value;
                }

                if (doAdd)
                {
                    CoreItem.ContentChanged += CoreDirectory_ContentChanged;
                }
            }
            remove
            {
                bool doRemove = false;

                lock (mEventLock)
                {
                    // Removing a handler that was never added leaves the list unchanged; the core
                    // subscription is dropped once no handlers remain.
                    mContentChanged -= value;

                    if (mContentChanged == null || mContentChanged.GetInvocationList().Length == 0)
                    {
                        doRemove = true;
                    }
                }

                if (doRemove)
                {
                    CoreItem.ContentChanged -= CoreDirectory_ContentChanged;
                }
            }
        }

        /// <summary>
        /// Backing delegate for outside subscribers, raised only from CoreDirectory_ContentChanged.
        /// </summary>
        private event IDirectoryInfoContentsChangedHandler mContentChanged;

        #region private class ContentsChangeArgsWrapper : IDirectoryContentsChangeEventArgs

        /// <summary>
        /// Pairs the wrapped affected item with the core arguments unchanged; Operation falls back
        /// to Unknown when the arguments are null.
        /// </summary>
        private class ContentsChangeArgsWrapper : IDirectoryContentsChangeEventArgs
        {
            public ContentsChangeArgsWrapper(IFileSystemInfo affectedItem, IFileSystemInfoNotificationEventArgs args)
            {
                this.AffectedItem = affectedItem;
                this.Args = args;
            }
            public IFileSystemInfo AffectedItem { get; private set; }
            public IFileSystemInfoNotificationEventArgs Args { get; private set; }
            public FileSystemInfoOperationType Operation
            {
                get
                {
                    if (this.Args != null)
                    {
                        return Args.Operation;
                    }
                    else
                    {
                        return FileSystemInfoOperationType.Unknown;
                    }
                }
            }
            
        }

        #endregion

        /// <summary>
        /// Drops the notification when there are no subscribers, when the sender is not this
        /// wrapper's core item, when the item or arguments are null, or when the item is neither a
        /// directory nor a file. Each notification builds a fresh wrapper for the affected item.
        /// </summary>
        private void CoreDirectory_ContentChanged(CoreFileSystemDirectory sender, CoreFileSystemItemBase affectedItem, IFileSystemInfoNotificationEventArgs args)
        {
            if (mContentChanged == null) { return; }

            if (sender == null || sender != CoreItem || affectedItem == null || args == null) { return; }

            IFileSystemInfo wrapper = null;
                      
            if (affectedItem is CoreFileSystemDirectory)
            {
                wrapper = new Directory(affectedItem as CoreFileSystemDirectory, base.FileSystem);
            }
            else if (affectedItem is CoreFileSystemFile)
            {
                wrapper = new File(affectedItem as CoreFileSystemFile, base.FileSystem);
            }
            else
            {
                return;
            }

            // Copied to a local so that a removal between the null check and the call cannot leave
            // a null delegate to invoke.
            IDirectoryInfoContentsChangedHandler handler = this.mContentChanged;
            if (handler != null)
            {
                handler(this, new ContentsChangeArgsWrapper(wrapper, args));
            }            
        }

        /// <summary>
        /// Asks the core directory to create a folder, which reports the new path through its out
        /// parameter. The path is then resolved back to a core directory, and its attributes are
        /// loaded if the record does not yet show it as existing. Returns null when there is no
        /// core item or creation fails; a failed lookup after a successful creation is also logged.
        /// </summary>
        public IDirectoryInfo CreateNewDirectory(IntPtr hwnd)
        {
            if (CoreItem == null) { return null; }

            string newFolderPath;
            if (CoreItem.CreateNewDirectory(hwnd, out newFolderPath))
            {
                CoreFileSystemDirectory newFolder = (CoreFileSystemDirectory)CoreItem.GetDirectoryByParsingName(newFolderPath, hwnd, true, false, CancellationToken.None);
                if (newFolder != null)
                {
                    if (!newFolder.Exists)
                    {
                        newFolder.FileSystem.LoadItemAttributes(newFolder, CancellationToken.None, DateTime.Now);
                    }
                    return new Directory(newFolder, base.FileSystem);
                }
                else
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR: Unexpected state: Unable to retrieve directory after successful creation");
                }
            }

            return null;
        }

        /// <summary>
        /// This is an iterator, so nothing runs, not even the reload, until the caller starts
        /// enumerating. With cachedOnly false, only directories are enumerated synchronously, and
        /// then cached subdirectories whose record exists are yielded.
        /// </summary>
        public IEnumerable<IDirectoryInfo> GetDirectories(IntPtr communicationParentWindow, bool cachedOnly = true)
        {
            if (base.CoreItem == null)
            {
                yield break;
            }
            if (!cachedOnly)
            {
                base.CoreItem.FileSystem.EnumerateDirectory(base.CoreItem, true, false, communicationParentWindow, CancellationToken.None);
            }
            foreach (CoreFileSystemDirectory item in base.CoreItem.Directories)
            {
                if (item != null && item.Exists)
                {
                    yield return new Directory(item, base.FileSystem);
                }
            }
        }
        /// <summary>
        /// Same pattern as GetDirectories, but it also yields nothing for an invalid core item and
        /// reloads files only. Each cached entry must be a CoreFileSystemFile, or the cast throws.
        /// </summary>
        public IEnumerable<IFileInfo> GetFiles(IntPtr communicationParentWindow, bool cachedOnly = true)
        {
            if (base.CoreItem == null || !base.CoreItem.IsValid)
            {
                yield break;
            }
            if (!cachedOnly)
            {
                base.CoreItem.FileSystem.EnumerateDirectory(base.CoreItem, false, true, communicationParentWindow, CancellationToken.None);
            }
            foreach (ICoreFileSystemFile file in base.CoreItem.Files)
            {
                if (file != null && file.Exists)
                {
                    yield return new File((CoreFileSystemFile)file, base.FileSystem);
                }
            }
        }

        public bool IsFileSystemDirectory
        {
            get
            {
                return CoreItem != null && CoreItem.AttributeIsFileSystemObject;
            }
        }
        public bool IsMyComputerNode
        {
            get
            {
                ICoreFileSystemDirectory myComp = CoreItem;
                if (myComp == null) { return false; }
                // Uses the core item's Equals against the My Computer special directory taken from
                // the same file system.
                return myComp.Equals(myComp.FileSystem.GetSpecialDirectory(Environment.SpecialFolder.MyComputer, IntPtr.Zero));
            }
        }
        /// <summary>
        /// Returns null for a missing or invalid core item. The core call takes directories before
        /// files, the reverse of this method's parameter order.
        /// </summary>
        public IExtendedAsyncResult RequestContentRefresh(IntPtr communicationParentWindow, CancellationToken cancelToken, bool filesLoad, bool dirsLoad)
        {
            if (CoreItem == null || !CoreItem.IsValid)
            {
                return null;
            }
            return CoreItem.FileSystem.BeginEnumerateDirectory(CoreItem, dirsLoad, filesLoad, communicationParentWindow, cancelToken, DateTime.Now);
        }
        public bool HasSubDirectories
        {
            get
            {
                // Can be true before any enumeration, because the subfolder attribute alone is
                // enough.
                return CoreItem != null && (CoreItem.Directories.Length > 0 || CoreItem.AttributeHasSubFolder);
            }
        }
        /// <summary>
        /// Another Directory wrapper is compared through the core records; the inverted flag means
        /// a non-detailed comparison passes true. For other implementations, equal parsing paths
        /// (ignoring case) are enough. Equal normal paths count only when detailedComparison is
        /// false. For example, if the parsing paths differ but the normal paths are "C:\Data" and
        /// "c:\data", the result is true only for a non-detailed comparison.
        /// </summary>
        public bool IsEqualTo(IDirectoryInfo other, bool detailedComparison)
        {
            if (other == null || CoreItem == null) { return false; }

            Directory otherDir = other as Directory;
            if (otherDir != null)
            {
                return CoreItem.IsEqualTo(otherDir.CoreItem, !detailedComparison);
            }
            else
            {

                string pathNormal, pathParsing;
                CoreItem.GetPaths(out pathNormal, out pathParsing);

                string otherPathNormal = other.FileSystemPath;
                string otherPathParsing = other.ParsingPath;

                if (string.Compare(pathParsing, otherPathParsing, true) == 0)
                {
                    return true;
                }

                return detailedComparison == false && string.Compare(pathNormal, otherPathNormal, true) == 0;
            }
        }


        public bool IsParentTo(IFileSystemInfo other, bool detailedComparison)
        {
            if (other == null || CoreItem == null) { return false; }

            string pathNormal, pathParsing;
            CoreItem.GetPaths(out pathNormal, out pathParsing);

            string otherPathNormal = other.FileSystemPath;
            string otherPathParsing = other.ParsingPath;

            // The separator is appended before the prefix test so that sibling names do not match.
            // With separator '\', this "C:\Data" becomes "C:\Data\", which matches "C:\Data\a.txt"
            // but not "C:\Database". The second clause compares this normal path with the other's
            // parsing path.
            if (otherPathParsing.StartsWith(AppendDirSeparatorCharIfNecessary(pathParsing), StringComparison.InvariantCultureIgnoreCase) || string.Compare(pathNormal, otherPathParsing, true) == 0)
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(otherPathNormal)) { return false; }
            // Normal paths that are equal after trailing separators are normalized count as well.
            // For example, "C:\Data" against "C:\Data\" gives true, so a directory is reported as
            // parent to itself here.
            return string.Compare(AppendDirSeparatorCharIfNecessary(pathNormal), AppendDirSeparatorCharIfNecessary(otherPathNormal), true) == 0;
        }

        private static string AppendDirSeparatorCharIfNecessary(string path)
        {
            // Null or whitespace paths are returned as they are, and a path already ending in the
            // separator is left unchanged.
            return string.IsNullOrWhiteSpace(path) || path.EndsWith(Utilities.DirectorySeparatorChar.ToString()) ? path : path + Utilities.DirectorySeparatorChar;
        }
    }
}
