/*
 * Directory view over the file system: a content-changed event, cached or loaded listings of
 * subdirectories and files, an asynchronous refresh, directory creation and comparisons.
 */
namespace ALLATO.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using FileSystem=ALLATO.FileSystem;

    public interface IDirectoryInfo: IFileSystemInfo
    {
        event IDirectoryInfoContentsChangedHandler ContentChanged;

        IEnumerable<IDirectoryInfo> GetDirectories(IntPtr communicationParentWindow, bool cachedOnly = true);

        IEnumerable<IFileInfo> GetFiles(IntPtr communicationParentWindow, bool cachedOnly = true);

        /// <summary>
        /// Returns an IExtendedAsyncResult, a handle that can be waited on or watched through its
        /// events.
        /// </summary>
        IExtendedAsyncResult RequestContentRefresh(IntPtr communicationParentWindow, CancellationToken cancelToken, bool filesLoad, bool dirsLoad);

        bool IsFileSystemDirectory { get; }

        bool IsMyComputerNode { get; }

        bool HasSubDirectories { get; }

        IDirectoryInfo CreateNewDirectory(IntPtr hwnd);

        bool IsEqualTo(IDirectoryInfo other, bool detailedComparison);

        bool IsParentTo(IFileSystemInfo other, bool detailedComparison = false);
    }

    /// <summary>
    /// Handler signature for ContentChanged: the directory raising it and the change details.
    /// </summary>
    public delegate void IDirectoryInfoContentsChangedHandler(IDirectoryInfo sender, IDirectoryContentsChangeEventArgs args);
}
