using System;
using System.Diagnostics;
using System.IO;

using ALLATO.Framework;

namespace ALLATO.FileSystem
{
    /// <summary>General utilities</summary>
    internal static class Utilities
    {
        #region Constants

        /// <summary>The relative path directive for up</summary>
        public const string RelativePathUpString = @"..";

        /// <summary>The beginning of a UNC path</summary>
        public const string UNC_PATH_BEGINNING = @"\\";

        /// <summary>
        /// This is the shell's root parsing name; SplitPath compares the first path item against
        /// it, ignoring case.
        /// </summary>
        private const string ExplorerRootString = "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";

        #endregion

        #region Conditional Code

        /// <summary>
        /// The attribute removes every call to this method from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void ValidateThreadingModel()
        {
        }

        #endregion

        /// <summary> Determines whether one file system path represents the parent of the other
        /// (i.e. check's if path1 is the parent of path2).</summary>
        /// <param name="argPath1">The first file system item, evaluated as the potential parent.</param>
        /// <param name="argPath2">The second file system item, evaluated as the potential child.</param>
        /// <param name="argImmediateChildOnly">if set to <c>true</c> only the first level below will be checked for a parent.</param>
        /// <returns>True - path1 is a parent to path2.</returns>
        public static bool IsParentTo(string argPath1, string argPath2, bool argImmediateChildOnly = false)
        {
            // A null or empty path is never a parent and never a child.
            if (string.IsNullOrEmpty(argPath1) ||
                string.IsNullOrEmpty(argPath2))
                return false;

            // Identical strings are not in a parent relationship; the normalized fallback below
            // also returns false for equal paths.
            if (argPath1 == argPath2)
                return false;

            // Fast path: an ordinal prefix followed by a separator, with no ".." in either path.
            // For example, C:\a is a parent of C:\a\b. The separator check stops C:\a matching
            // C:\ab.
            if (argPath1.Length <= argPath2.Length &&
                argPath2.StartsWith(argPath1, StringComparison.Ordinal) &&
                argPath2[argPath1.Length] == Path.DirectorySeparatorChar &&
                !argPath1.Contains(RelativePathUpString) &&
                !argPath2.Contains(RelativePathUpString))
            {
                // In immediate mode, the last separator in the child (trailing ones removed) must
                // sit right after the parent. For example, C:\a and C:\a\b gives index 4, which
                // equals the parent's length.
                return (argImmediateChildOnly == false ||
                        argPath2.TrimEnd(Path.DirectorySeparatorChar).LastIndexOf(Path.DirectorySeparatorChar) == argPath1.Length);
            }

            // fall back to comparing the normalized, upper-cased paths
            string normalizeArgPath1 = NormalizePath(argPath1, false);
            // The fallback expands both paths to full, upper-cased form, so differences in case,
            // separator style and ".." are resolved before comparing.
            string normalizeArgPath2 = NormalizePath(argPath2, false);

            // A parent must be strictly shorter than the child, which also keeps the index used
            // two lines below inside the string.
            if (normalizeArgPath1.Length >= normalizeArgPath2.Length) return false;
            if (normalizeArgPath2.StartsWith(normalizeArgPath1, StringComparison.Ordinal) == false) return false;
            if (normalizeArgPath2[normalizeArgPath1.Length] != Path.DirectorySeparatorChar) return false;

            // Trailing separators are already gone after NormalizePath, so the last separator
            // marks the immediate child boundary.
            return (argImmediateChildOnly == false ||
                     normalizeArgPath2.LastIndexOf(Path.DirectorySeparatorChar) == normalizeArgPath1.Length);
        }


        /// <summary> Gets the parent path of the given path.</summary>
        public static bool GetParentTo(string argPath1, out string argParentPath)
        {
            // The out value is null on every failure path.
            argParentPath = null;
            if (string.IsNullOrEmpty(argPath1) ) return false;

            string normalizeArgPath1 = NormalizePath(argPath1);
            // For C:\a\b the last separator is at index 4, so the parent becomes C:\a\ and keeps
            // its trailing separator.
            int max_indexof = normalizeArgPath1.LastIndexOf(Utilities.DirectorySeparatorChar);

            // if it is UNC path we keep the root
            if (normalizeArgPath1.StartsWith(UNC_PATH_BEGINNING) && max_indexof <= 1) return false;

            // the path has no separator
            if (max_indexof == -1) return false;

            // The separator is kept in the result, so a root such as C:\ stays valid.
            argParentPath = normalizeArgPath1.Substring(0, max_indexof + 1);

            return !string.IsNullOrEmpty(argParentPath);
        }

        /// <summary>Checks if the path represents a directory on the filesystem</summary>
        public static bool IsDirectory(string argPath)
        {
            return new DirectoryInfo(argPath).Exists;
        }

        /// <summary>Checks if the path represents a read-only directory on the filesystem</summary>
        public static bool IsReadOnlyDirectory(string argPath)
        {
            DirectoryInfo di = new DirectoryInfo(argPath);
            return di.Exists && di.Attributes.HasFlag(FileAttributes.ReadOnly);
        }

        /// <summary>
        /// The separator is cached as a string so the normalizing code can append it without
        /// converting the char each time.
        /// </summary>
        private static readonly string s_directorySeparatorCharBoxed = Path.DirectorySeparatorChar.ToString();

        private static char[] m_invalidPathChars = Path.GetInvalidPathChars();

        private static readonly char[] s_pathSplitCharArray = new char[] { Path.DirectorySeparatorChar };

        private static string NormalizePath(string argPath, bool argPreserveCasing = true)
        {
            // Alternate separators become the primary one. Trailing separators and spaces are
            // removed, so C:/a/ becomes C:\a.
            string normalized = argPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
                .TrimEnd(Path.DirectorySeparatorChar, ' ');

            // a bare UNC beginning is left as it is
            if (normalized.StartsWith(UNC_PATH_BEGINNING) == false ||
                 normalized.LastIndexOf(Path.DirectorySeparatorChar) > 1)
            {
                // A separator is appended before GetFullPath and then trimmed, so a drive letter
                // resolves to its root (C: gives C:\, then C:) and not to the drive's current
                // directory.
                normalized = Path.GetFullPath(normalized + s_directorySeparatorCharBoxed)
                    .TrimEnd(Path.DirectorySeparatorChar);
            }
                
            
            // Upper-casing is used only for comparisons; callers that need the real name keep the
            // default casing.
            return argPreserveCasing ? normalized : normalized.ToUpperInvariant();
        }

        /// <summary>Determines the next item after the given root in the given location.</summary>
        /// <param name="argRootAbsolutePath">The first item to evaluate.</param>
        /// <param name="argPathAbsolute">The second item to evaluate.</param>
        internal static string GetNextDirectoryName(string argRootAbsolutePath, string argPathAbsolute)
        {
            // A path made only of separators or whitespace has no next item.
            if (string.IsNullOrWhiteSpace(argPathAbsolute.Trim(Path.DirectorySeparatorChar)))
                return null;

            // An exact prefix is tried first; the second test ignores case and surrounding spaces.
            if (!argPathAbsolute.StartsWith(argRootAbsolutePath) &&
                !argPathAbsolute.Trim().ToUpperInvariant().StartsWith(argRootAbsolutePath.Trim().ToUpperInvariant()))
                return null;

            string path = argPathAbsolute.Trim(' ', Path.DirectorySeparatorChar);

            // for the beginning of a file system path we can not return the next item in the path 
            // because the path is empty! So when the root path is empty we can get the first path item 
            // that is a root drive or UNC directory name!
            if (string.IsNullOrWhiteSpace(argRootAbsolutePath.Trim(Path.DirectorySeparatorChar)))
            {
                // UNC path
                if (argPathAbsolute.StartsWith(UNC_PATH_BEGINNING))
                    return UNC_PATH_BEGINNING + GetFirstItem(argPathAbsolute, Path.DirectorySeparatorChar);
                // A root that is the separator alone ("/") has no drive item: the next is the
                // first path item.
                else if (argRootAbsolutePath.Trim() == s_directorySeparatorCharBoxed)
                    return GetFirstItem(argPathAbsolute, Path.DirectorySeparatorChar);
                else
                    return Path.GetPathRoot(argPathAbsolute);
            }

            // For root C:\a and path C:\a\b\c: the root has 2 items and the path has 3, so the
            // item at index 2 is returned, which is "b".
            int numberOfItemsFromRoot = CountNumberOfItems(argRootAbsolutePath.Trim(' ', Path.DirectorySeparatorChar), Path.DirectorySeparatorChar);

            // If the path is no deeper than the root, there is no next item and null is returned.
            return (CountNumberOfItems(path, Path.DirectorySeparatorChar) <= numberOfItemsFromRoot)
                ? null
                : GetItemAt(path, numberOfItemsFromRoot, Path.DirectorySeparatorChar);
        }

        /// <summary>Gets the  item at the specified index</summary>
        /// <param name="argPath">The path.</param>
        /// <param name="argIndex">The item index to return</param>
        /// <param name="argSeparator">The separator to use to determine items</param>
        /// <returns>the target item or empty if there are less than argIndex items in the argPath</returns>
        internal static string GetItemAt(string argPath, int argIndex, char argSeparator)
        {
            // A null path gives empty, the same as an index past the end.
            if (argPath == null) return string.Empty;

            // the start index
            int start = 0;

            // Each pass skips one separator. For a\b\c with index 2, start ends at 4, which gives
            // "c".
            for (int i = 0; i < argIndex; i++)
            {
                start = argPath.IndexOf(argSeparator, start);

                if (start == -1)
                    return string.Empty;

                start++;
            }

            // A trailing separator leaves start past the end, so there is no item there.
            if (start > argPath.Length - 1)
                return string.Empty;

            // the separator is not found that the end index is the argPath.Length
            int end = argPath.IndexOf(argSeparator, start);

            if (end == -1)
                end = argPath.Length;

            string retVal = argPath.Substring(start, end - start);
            return retVal;
        }


        /// <summary>Returns the first item of the path divided by the items with argSeparator</summary>
        /// <param name="argPath">The path.</param>
        /// <param name="argSeparator">The separator to use to determine items</param>
        /// <returns>the target item or empty if there are less than 1 items in the argPath</returns>
        public static string GetFirstItem(string argPath, char argSeparator)
        {
            // the start index
            int start = 0;
            // When no item is found, start and end are both set to -1 as a sentinel, and the
            // method returns empty.
            int end;

            // The loop skips leading separators, so \\srv\x gives "srv"; GetNextDirectoryName
            // depends on this to rebuild the UNC root.
            while (true)
            {
                // empty argPath
                if (start >= argPath.Length)
                {
                    start = -1; end = -1; break;
                }

                // the separator is not found that the end index is the argPath.Length
                end = argPath.IndexOf(argSeparator, start);

                // With no further separator, the item runs to the end of the string.
                if (end < 0)
                {
                    end = argPath.Length;

                    // the end equal to start e.g. part = ':' or start = -1
                    if (end - start < 1)
                    {
                        start = -1; end = -1; break;
                    }


                    break;
                }

                // if the beginning of the file path is argSeparator++;
                if (end == start)
                {
                    // A separator at the current start is an empty item; the loop moves one
                    // character forward and searches again.
                    start = end + 1;
                    continue;
                }

                break;
            }

            if (end >= 0)
            {
                string retVal = argPath.Substring(start, end - start);
                return retVal;
            }

            return string.Empty;
        }

        /// <summary> Counts the number of items within a given path using the supplied separator. </summary>
        private static int CountNumberOfItems(string argPath, char argSeparator)
        {
            int numberOfItems = 0;

            string path = argPath;
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int index = 0; index < path.Length; index++)
            {
                if (path[index] == argSeparator)
                {
                    ++numberOfItems;
                }
            }

            // The count is separators plus one, so an empty string counts as 1 and a\b counts as
            // 2.
            return numberOfItems + 1;
        }

        /// <summary> Gets the last item path for given path. </summary>
        internal static string GetFileName(string argPathAbsolute)
        {
            return Path.GetFileName(argPathAbsolute);
        }

        /// <summary> Checks if the string contains forbidden symbols for file system item names. </summary>
        internal static bool IsFileSystemPathValid(string argPath)
        {
            // Null, empty or whitespace-only input is reported as invalid rather than throwing.
            if (string.IsNullOrWhiteSpace(argPath)) return false;

            // Only the characters that Path.GetInvalidPathChars lists are checked here.
            if (argPath.IndexOfAny(m_invalidPathChars) > -1) return false;

            return true;
        }

        /// <summary> Determines whether [is file system path absolute] [the specified item path]. </summary>
        /// <param name="argPath">Item path to check for being a relative value.</param>
        /// <returns> True, if path is absolute. </returns>
        internal static bool IsFileSystemPathAbsolute(string argPath)
        {
            return Path.IsPathRooted(argPath);
        }

        /// <summary> Gets the last item path. </summary>
        /// <param name="argPath">Full path.</param>
        /// <returns> Last item path </returns>
        internal static string GetLastItemNameFromPath(string argPath)
        {
            if(argPath==null) return null;

            // Empty entries are dropped, so doubled separators do not produce blank names.
            string[] items = argPath.Trim(Path.DirectorySeparatorChar).Split(s_pathSplitCharArray, StringSplitOptions.RemoveEmptyEntries);
            // A single-item UNC path keeps its \\ prefix, so \\srv returns \\srv and not srv.
            if (items.Length > 0)
                if (items.Length == 1 && argPath.StartsWith(UNC_PATH_BEGINNING))
                    return UNC_PATH_BEGINNING + items[0];
                else
                    return items[items.Length-1];
            return string.Empty;
        }

        /// <summary> Splits path into path items. </summary>
        /// <param name="argPath">Path to be split.</param>
        /// <returns> Array of path items. </returns>
        /// <remarks>
        /// If path is empty string, result is an empty array.
        /// If path begins with the explorer root ("::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}"), the item after it is treated as a UNC name.
        /// </remarks>
        internal static string[] SplitPath(string argPath)
        {
            // This throws on null input; an input made only of separators or spaces gives an empty
            // array.
            string[] items = argPath.Trim(' ', Path.DirectorySeparatorChar).Split(s_pathSplitCharArray, StringSplitOptions.RemoveEmptyEntries);

            // A fresh empty array is returned rather than the result of Split.
            if (items.Length == 0)
                return new string[0];

            // UNC path
            if (argPath.StartsWith(UNC_PATH_BEGINNING))
                items[0] = UNC_PATH_BEGINNING + items[0];
            else
                // explorer item
                if (items.Length > 1 &&
                    string.Compare(Utilities.ExplorerRootString, items[0], StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    argPath.Length > Utilities.ExplorerRootString.Length &&
                    argPath[items[0].Length] == Path.DirectorySeparatorChar)
                        items[1] = UNC_PATH_BEGINNING + items[1];


            // For \\srv\share the result is ["\\srv", "share"]. For a path that starts with the
            // explorer root, the second item gets the UNC prefix instead.
            return items;
        }

        /// <summary> Gets the platform specific directory separator character. </summary>
        internal static char DirectorySeparatorChar => Path.DirectorySeparatorChar;

        /// <summary>
        /// The whitespace character is exposed alongside the separator so callers can use both.
        /// </summary>
        internal static char WhiteSpaceChar => ' ';
    }
}
