/*
 * Static helpers for callers of the file-system layer, mostly thin wrappers that pass path
 * questions to Utilities or PathHelper. The helpers also test an operation result for success and
 * supply a fallback default folder name.
 */
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem
{
    public static class FileSystemUtilities
    {
        /// <summary>
        /// A null result counts as failure; only ResultOk counts as success.
        /// </summary>
        public static bool HasOperationSucceeded(IFileSystemOperationResult res)
        {
            if (res == null)
            {
                return false;
            }
            return (res.OverallOperationResult == FileSystemOperationResult.ResultOk);
        }

        public static bool IsParentTo(string argPath1, string argPath2, bool argImmediateChildOnly = false)
        {
            return Utilities.IsParentTo(argPath1, argPath2, argImmediateChildOnly);
        }

        public static bool ArePathsEqual(string argPath1, string argPath2)
        {
            return ALLATO.Framework.PathHelper.PathEquals(argPath1, argPath2);
        }

        /// <summary>
        /// Both checks must pass: the path must be a directory, and that directory must not be
        /// read-only.
        /// </summary>
        public static bool CanWriteToFolder(string argFolderPath)
        {
            return Utilities.IsDirectory(argFolderPath) && !Utilities.IsReadOnlyDirectory(argFolderPath);
        }

        public static bool IsValidFileSystemPath(this string argPath)
        {
            return Utilities.IsFileSystemPathValid(argPath);
        }

        public static string GetLastItemName(this string argPath)
        {
            return Utilities.GetLastItemNameFromPath(argPath);
        }

        /// <summary>
        /// Uses the configured CoreFileSystem name when it is non-empty, and otherwise falls back
        /// to the fixed "New Folder".
        /// </summary>
        public static string GetDefaultNameForNewDirectory()
        {
            string baseName = CoreFileSystem.NewDirectoryDefaultName;
            if (!string.IsNullOrEmpty(baseName))
            {
                return baseName;
            }
            return "New Folder";
        }
    }
}
