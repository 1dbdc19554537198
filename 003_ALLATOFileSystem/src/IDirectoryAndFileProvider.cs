/*
 * Looks up directories and files by path, a window handle and loading flags, and exposes the root
 * directory and special folders chosen by Environment.SpecialFolder.
 */
namespace ALLATO.FileSystem {
    using System;
    using FileSystem=ALLATO.FileSystem;

    public interface IDirectoryAndFileProvider
    {
        IDirectoryInfo GetDir(string path, IntPtr window, bool isFileSystemPath = true, bool useCachedValuesOnly = false, bool dontLoadNonExistingItems = false);

        IFileInfo GetFile(string path, IntPtr window, bool isFileSystemPath = true, bool useCachedValuesOnly = false, bool dontLoadNonExistingItems = false);

        IDirectoryInfo RootDirectory { get; }

        IDirectoryInfo GetSpecialDirectory(Environment.SpecialFolder folder, IntPtr hwnd);
    }
}
