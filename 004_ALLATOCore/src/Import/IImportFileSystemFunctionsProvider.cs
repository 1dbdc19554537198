using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;

namespace ALLATO.Core.Import
{
    /// <summary>
    /// Provides tools to work with files and folders
    /// </summary>
    public interface IImportFileSystemFunctionsProvider
    {
        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="argAbsoluteFileSystemPath">The absolute file system path.</param>
        /// <returns></returns>
        IFileInfo GetFile(string argAbsoluteFileSystemPath);

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="argParent">The parent.</param>
        /// <param name="argFile">The file.</param>
        /// <param name="argWindow">The window handle.</param>
        /// <param name="argUseCachedValuesOnly">if set to <c>true</c> [argument use cached values only].</param>
        /// <param name="argDontLoadNonExistingItems">if set to <c>true</c> [argument dont load non existing items].</param>
        /// <returns></returns>
        IFileInfo GetFile(IDirectoryInfo argParent, string argFile, System.IntPtr argWindow, bool argUseCachedValuesOnly = false, bool argDontLoadNonExistingItems = false);

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="argPath">The path.</param>
        /// <param name="argWindow">The window handle.</param>
        /// <param name="argIsFileSystemPath">if set to <c>true</c> incoming path is an absolute file system path, otherwise it's a VFS path.
        /// Default value: <strong>true</strong></param>
        /// <param name="argUseCachedValuesOnly">if set to <c>true</c> [argument use cached values only].</param>
        /// <param name="argDontLoadNonExistingItems">if set to <c>true</c> [argument dont load non existing items].</param>
        /// <returns></returns>
        IFileInfo GetFile(string argPath, System.IntPtr argWindow, bool argIsFileSystemPath = true, bool argUseCachedValuesOnly = false, bool argDontLoadNonExistingItems = false);

        /// <summary>
        /// Locks the paths until dispose is called.
        /// </summary>
        /// <param name="argLockType">Type of the lock.</param>
        /// <param name="argPaths">The paths.</param>
        /// <returns></returns>
        System.IDisposable LockPaths(ItemLockType argLockType, params string[] argPaths);

        /// <summary>
        /// Gets the dir.
        /// </summary>
        /// <param name="argPath">The path.</param>
        /// <param name="argWindow">The window handle.</param>
        /// <param name="argIsFileSystemPath">if set to <c>true</c> incoming path is an absolute file system path, otherwise it's a VFS path.
        /// Default value: <strong>true</strong></param>
        /// <param name="argUseCachedValuesOnly">if set to <c>true</c> [argument use cached values only].</param>
        /// <param name="argDontLoadNonExistingItems">if set to <c>true</c> [argument dont load non existing items].</param>
        /// <returns></returns>
        IDirectoryInfo GetDir(string argPath, System.IntPtr argWindow, bool argIsFileSystemPath = true, bool argUseCachedValuesOnly = false, bool argDontLoadNonExistingItems = false);
    }
}
