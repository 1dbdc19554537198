/*
 * Converts CrossPlatformPath objects to and from one compact string of three pipe-separated
 * fields: Windows root, Mac root, and a forward-slash path with the file name appended. Compact
 * reads the path's persistency data and composes the string. CrossPlatformPathFromCompact splits
 * it back, treats it as relative when both roots are empty or the path starts with ./, and for
 * files separates the directory from the file name. The document path is not stored in the compact
 * string, so it is supplied again when decoding, and base folder and base catalog come back empty.
 */
using System;
using System.IO;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
namespace ALLATO.Core.ModelEntities.Persistency
{
    internal static class CrossPlatformPathUtilities
    {
        public static string Compact(CrossPlatformPath path)
        {
            if (path == null)
                return null;
            string windowsRoot, macRoot, subPath, fileName, documentPath;
            bool isRelative;
            string baseFolder, baseCatalog;
            path.GetPersistencyData(out windowsRoot, out macRoot, out subPath, out fileName, out documentPath, out isRelative, out baseFolder, out baseCatalog);
            return ComposeCompactPath(macRoot, windowsRoot, subPath, fileName, isRelative);
        }
        public static CrossPlatformPath CrossPlatformPathFromCompact(string compactPath, bool file, IBriviVelDocument document)
        {
            // document must not be null; only its FolderPath is used.
            return CrossPlatformPathFromCompact(compactPath, file, document.FolderPath);
        }
        public static CrossPlatformPath CrossPlatformPathFromCompact(string compactPath, bool file, string documentPath)
        {
            string mac, windows, path, fileName;
            bool isRelative;
            if (!DecomposeCompactPath(compactPath, file, out mac, out windows, out path, out fileName, out isRelative))
                return null;
            // Base folder and base catalog are not part of the compact form, so they are restored
            // as empty strings.
            return new CrossPlatformPath(windows, mac, path, fileName, documentPath, isRelative, string.Empty, string.Empty);
        }
        /// <summary>
        /// Example on Windows: path Shoots\Day1\ and file a.jpg with roots C: and /Volumes/X give
        /// C:|/Volumes/X|Shoots/Day1/a.jpg. A relative path gives ||./Shoots/Day1/a.jpg, with both
        /// roots dropped.
        /// </summary>
        private static string ComposeCompactPath(string macRoot, string winRoot, string path, string fileName, bool isRelative)
        {
            // path must not be null, because Replace is called on it.
            string rel = path.Replace(Path.DirectorySeparatorChar, '/').TrimEnd(new[] { '/', ' ' });
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                rel += '/' + fileName;
            }
            if (isRelative)
                return "||./" + rel;
            return string.Format("{0}|{1}|{2}", winRoot, macRoot, rel);
        }
        /// <summary>
        /// Returns false for blank input, and logs and returns false for input that does not split
        /// into exactly three fields. Example on Windows: ||./Shoots/Day1/a.jpg yields the third
        /// field .\Shoots\Day1\a.jpg, which is marked relative and has leading dots and backslashes
        /// stripped to Shoots\Day1\a.jpg.
        /// </summary>
        private static bool DecomposeCompactPath(string compact, bool isFile, out string macRoot, out string winRoot, out string path, out string fileName, out bool isRelative)
        {
            winRoot = macRoot = path = fileName = string.Empty;
            isRelative = false;
            if (string.IsNullOrWhiteSpace(compact))
                return false;
            string[] decomp = compact.Split('|');
            if (decomp.Length != 3)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Persistency, @"Path [" + compact + "] is not a correctly formatted compact path");
                return false;
            }
            winRoot = decomp[0];
            macRoot = decomp[1];
            string pathAndFileName = decomp[2].Replace('/', Path.DirectorySeparatorChar).TrimEnd();
            if (pathAndFileName.StartsWith(".\\") || (string.IsNullOrEmpty(macRoot) && string.IsNullOrEmpty(winRoot)))
            {
                pathAndFileName = pathAndFileName.TrimStart(new[] { '.', Path.DirectorySeparatorChar });
                isRelative = true;
            }
            if (isFile)
            {
                // For files, nothing left after trimming means failure. For example, ||./ trims to
                // an empty string and returns false.
                return SplitIntoDirectoryAndFileName(pathAndFileName, out path, out fileName);
            }
            path = pathAndFileName;
            return true;
        }
        /// <summary>
        /// Trims trailing separators and spaces, then cuts at the last separator. For example,
        /// Shoots\Day1\a.jpg gives dir Shoots\Day1\ with its trailing separator and fileName a.jpg.
        /// </summary>
        private static bool SplitIntoDirectoryAndFileName(string path, out string dir, out string fileName)
        {
            dir = fileName = string.Empty;
            if (string.IsNullOrWhiteSpace(path))
                return false;
            string toSplit = path.Replace('/', Path.DirectorySeparatorChar).TrimEnd(new[] { Path.DirectorySeparatorChar, ' ' });
            int fileNamePos = toSplit.LastIndexOf(Path.DirectorySeparatorChar);
            // A bare file name with no directory part lies directly in the base folder.
            if (fileNamePos == -1)
            {
                fileName = toSplit;
                return true;
            }
            fileName = toSplit.Substring(fileNamePos + 1);
            dir = path.Substring(0, fileNamePos + 1);
            return true;
        }
    }
}
