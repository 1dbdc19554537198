/*
 * Compares path providers by path and wraps plain strings or file system items as path providers.
 * ArePathsEqual is the single equality rule: it backs the IsPathEqualTo extension and the shared
 * PathProviderEqualityComparer, whose hash codes are chosen to agree with it. Both private
 * wrappers derive IsPathResolved from IsValidPath, so for them equality comes down to comparing
 * absolute file system paths.
 */
using System;
using System.Collections.Generic;
using ALLATO.FileSystem;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Utilities
{
    public static class UtilitiesIPathProvider
    {
        public static readonly IEqualityComparer<IPathProvider> PathProviderEqualityComparer = new ComparerIPathProvider();

        /// <summary>
        /// Comparer which isn't unique for each object but also equal if the paths are equal.
        /// </summary>
        private class ComparerIPathProvider : IEqualityComparer<IPathProvider>
        {
            public bool Equals(IPathProvider argX, IPathProvider argY) => ArePathsEqual(argX, argY);

            /// <summary>
            /// Hash follows path equality: invalid or blank paths use object identity, resolved paths share
            /// one hash because their comparison is decided by the file system utilities, and unresolved
            /// paths hash their display text ignoring case.
            /// </summary>
            public int GetHashCode(IPathProvider argObj)
            {
                if (argObj == null)
                {
                    return 0;
                }

                // An invalid provider equals only itself in ArePathsEqual, so an identity hash
                // keeps Equals and GetHashCode consistent.
                if (!argObj.IsValidPath)
                {
                    return argObj.GetHashCode();
                }

                if (argObj.IsPathResolved)
                {
                    // A constant hash agrees with any path comparison FileSystemUtilities may
                    // make, but it puts every resolved provider in one bucket.
                    return 1;
                }

                // Blank display paths never compare equal, so they also hash by identity; C:\A and
                // c:\a get the same hash.
                return string.IsNullOrWhiteSpace(argObj.DisplayPath) ? argObj.GetHashCode() : StringComparer.InvariantCultureIgnoreCase.GetHashCode(argObj.DisplayPath);
            }
        }

        /// <summary>
        /// The checks run in order. The same reference, or both null, gives true; then one null,
        /// either side invalid, or a mismatch in resolved state gives false. Resolved pairs defer
        /// to FileSystemUtilities on their absolute paths, while unresolved pairs need a non-blank
        /// DisplayPath that matches case-insensitively, e.g. C:\Photos equals c:\photos.
        /// </summary>
        public static bool ArePathsEqual(this IPathProvider argPathA, IPathProvider argPathB)
        {
            if (argPathA == argPathB)
            {
                return true;
            }

            if (argPathA == null || argPathB == null)
            {
                return false;
            }

            if (!argPathA.IsValidPath || !argPathB.IsValidPath)
            {
                return false;
            }

            if (argPathA.IsPathResolved != argPathB.IsPathResolved)
            {
                return false;
            }

            if (argPathA.IsPathResolved)
            {
                return FileSystemUtilities.ArePathsEqual(argPathA.AbsoluteFileSystemPath, argPathB.AbsoluteFileSystemPath);
            }

            return !string.IsNullOrWhiteSpace(argPathA.DisplayPath) && string.Equals(argPathA.DisplayPath, argPathB.DisplayPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Applies the same rule as ArePathsEqual under another name.
        /// </summary>
        public static bool IsPathEqualTo(this IPathProvider argThis, IPathProvider argOther)
        {
            return ArePathsEqual(argThis, argOther);
        }


        /// <summary>
        /// Blank input gives null. Any other string gives a wrapper, which is still invalid when
        /// IsValidFileSystemPath rejects the string.
        /// </summary>
        public static IPathProvider GetPathProvierForPath(string argAbsoluteFileSystemPath, bool argIsFolder, PathType argPathType)
        {
            if (string.IsNullOrWhiteSpace(argAbsoluteFileSystemPath))
            {
                return null;
            }

            return new StringPathIPathProviderWrapper(argAbsoluteFileSystemPath, argIsFolder, argPathType);
        }

        public static IPathProvider ToIPathProvider(this string argAbsoluteFileSystemPath, bool argIsFolder, PathType argPathType = PathType.Unmodified)
        {
            return GetPathProvierForPath(argAbsoluteFileSystemPath, argIsFolder, argPathType);
        }

        public static IObservablePathProvider GetIObservablePathProviderForFileSystemInfoItem(IFileSystemInfo argItem, bool argNullIfInvalid)
        {
            // With argNullIfInvalid false, even a null item is wrapped; such a wrapper reports
            // empty paths, is not online and is read-only.
            if (argNullIfInvalid)
            {
                if (argItem == null || argItem.IsInvalid)
                {
                    return null;
                }
            }

            return new FileSystemInfoIObservablePathProviderWrapper(argItem);
        }

        /// <summary>
        /// Returns null for a null or invalid item.
        /// </summary>
        public static IObservablePathProvider ToIObservablePathProvider(this IFileSystemInfo argItem)
        {
            return GetIObservablePathProviderForFileSystemInfoItem(argItem, true);
        }

        /// <summary>
        /// Reads every value from the wrapped item on each access, so validity and paths follow the
        /// item's current state. Only the folder flag is fixed at construction, from the item's
        /// type.
        /// </summary>
        private class FileSystemInfoIObservablePathProviderWrapper : IObservablePathProvider
        {
            private readonly bool m_isFolder;
            private readonly IFileSystemInfo m_wrappedItem;

            public FileSystemInfoIObservablePathProviderWrapper(IFileSystemInfo argItem)
            {
                m_wrappedItem = argItem;
                // A null item is not an IDirectoryInfo, so it gives false.
                m_isFolder = argItem is IDirectoryInfo;
            }

            public bool IsFolder => m_isFolder;

            /// <inheritdoc />
            public string DisplayPath => !IsValidPath ? string.Empty : m_wrappedItem.DisplayPath;

            /// <inheritdoc />
            public string DisplayName => !IsValidPath ? string.Empty : m_wrappedItem.DisplayName;

            /// <inheritdoc />
            public bool IsPathResolved => IsValidPath;

            /// <inheritdoc />
            public string AbsoluteFileSystemPath => !IsValidPath ? string.Empty : m_wrappedItem.FileSystemPath;

            /// <inheritdoc />
            public string RelativePath => !IsValidPath ? string.Empty : m_wrappedItem.RelativePath;

            /// <inheritdoc />
            public PathType PathType => PathType.Unmodified;

            /// <inheritdoc />
            public bool IsValidPath => m_wrappedItem != null && !m_wrappedItem.IsInvalid && m_wrappedItem.IsFileSystemItem;

            /// <inheritdoc />
            public bool IsOnline => IsValidPath && m_wrappedItem.IsOnline;

            /// <inheritdoc />
            public bool IsReadOnly => !IsValidPath || m_wrappedItem.IsReadOnly;
        }

        /// <summary>
        /// A fixed string path provider: RelativePath is always empty, and PathType is whatever the
        /// caller passed in.
        /// </summary>
        private class StringPathIPathProviderWrapper : IPathProvider
        {
            private readonly string m_fileSystemPath;
            private readonly bool m_isFolder;
            private readonly PathType m_pathType;

            public StringPathIPathProviderWrapper(string argPath, bool argIsFolder, PathType argPathType)
            {
                // An invalid path is stored as null. That makes IsValidPath, and therefore
                // IsPathResolved, false and leaves every path property empty.
                m_fileSystemPath = FileSystemUtilities.IsValidFileSystemPath(argPath) ? argPath : null;
                m_isFolder = argIsFolder;
                m_pathType = argPathType;
            }

            public bool IsFolder => m_isFolder;

            /// <inheritdoc />
            public string DisplayPath => m_fileSystemPath ?? string.Empty;

            /// <inheritdoc />
            public string DisplayName => m_fileSystemPath == null ? string.Empty : m_fileSystemPath.GetLastItemName();

            /// <inheritdoc />
            public bool IsPathResolved => IsValidPath;

            /// <inheritdoc />
            public string AbsoluteFileSystemPath => m_fileSystemPath ?? string.Empty;

            /// <inheritdoc />
            public string RelativePath => string.Empty;

            /// <inheritdoc />
            public PathType PathType => m_pathType;

            /// <inheritdoc />
            public bool IsValidPath => m_fileSystemPath != null;
        }
    }
}
