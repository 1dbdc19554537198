/*
 * Carries the favorite paths that a session change touched and answers whether a given path is
 * among them. The constructor keeps only non-null, valid paths. The string and directory overloads
 * convert their argument to a path provider and defer to the IPathProvider overload, which
 * compares entries with UtilitiesIPathProvider.ArePathsEqual.
 */
using ALLATO.Core.Utilities;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ALLATO.Core.ModelEntities
{
    public class SessionFavoritesChangedEventArgs : EventArgs
    {
        private readonly IPathProvider[] m_affectedPaths;
        /// <summary>
        /// A null list, or one with no valid entries, leaves m_affectedPaths null rather than
        /// empty, so every IsPathAffected call then returns false.
        /// </summary>
        internal SessionFavoritesChangedEventArgs(IEnumerable<IPathProvider> argAffectedPaths)
        {
            if (argAffectedPaths == null)
            {
                return;
            }
            var pathsInvalidRemoved = new List<IPathProvider>();
            foreach (var path in argAffectedPaths.Where(pp => pp != null && pp.IsValidPath))
            {
                pathsInvalidRemoved.Add(path);
            }
            if (pathsInvalidRemoved.Count > 0)
            {
                m_affectedPaths = pathsInvalidRemoved.ToArray();
            }
        }
        public bool IsPathAffected(IPathProvider argPath)
        {
            if (m_affectedPaths == null || m_affectedPaths.Length == 0)
            {
                return false;
            }
            if (argPath == null || !argPath.IsValidPath)
            {
                return false;
            }
            return m_affectedPaths.Any(pp => UtilitiesIPathProvider.ArePathsEqual(pp, argPath));
        }
        public bool IsPathAffected(string argPath)
        {
            if (m_affectedPaths == null)
            {
                return false;
            }
            if (!FileSystemUtilities.IsValidFileSystemPath(argPath))
            {
                return false;
            }
            // The string is converted with PathType.Windows before comparison.
            return IsPathAffected(UtilitiesIPathProvider.ToIPathProvider(argPath, true, PathType.Windows));
        }
        public bool IsPathAffected(IDirectoryInfo argDirectory)
        {
            if (m_affectedPaths == null)
            {
                return false;
            }
            if (argDirectory == null || argDirectory.IsInvalid)
            {
                return false;
            }
            return IsPathAffected(UtilitiesIPathProvider.ToIObservablePathProvider(argDirectory));
        }
    }
}
