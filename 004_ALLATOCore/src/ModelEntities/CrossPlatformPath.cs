using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A folder (or file) path as documents store it: the root it has on Windows and on the Mac, the
    /// path below that root, and whether it is relative to the document folder instead. The root of
    /// the running platform resolves it; a relative path resolves against the document folder.
    /// Instances made with createAsCopy false share their data with the source.
    /// </summary>
    public class CrossPlatformPath : INotifyPropertyChanged, ALLATO.Core.Interfaces.IPathProvider
    {
        private static readonly bool s_isWindows = Path.DirectorySeparatorChar == '\\';
        private static readonly char[] s_separators = { '\\', '/' };

        private sealed class Data
        {
            public string WindowsRoot = string.Empty;
            public string MacRoot = string.Empty;
            public string SubPath = string.Empty;
            public string FileName = string.Empty;
            public string DocumentPath = string.Empty;
            public bool IsRelative;
            public string BaseFolder = string.Empty;
            public string BaseCatalog = string.Empty;

            public Data Clone() => (Data)MemberwiseClone();
        }

        private readonly Data m_data;

        public CrossPlatformPath()
        {
            m_data = new Data();
        }

        /// <summary>
        /// With argCreateAsRelative the text is kept as a path relative to a document folder that
        /// is not known yet, so the path stays unresolved.
        /// </summary>
        public CrossPlatformPath(string argAbsoluteFileSystemPath, bool argCreateAsRelative = false) : this()
        {
            if (argCreateAsRelative)
            {
                m_data.IsRelative = true;
                m_data.SubPath = Normalize(argAbsoluteFileSystemPath ?? string.Empty).Trim(s_separators);
            }
            else
            {
                SetAbsolute(m_data, argAbsoluteFileSystemPath);
            }
        }

        /// <summary>
        /// With isPlatformIndependentPath the copy keeps the folder only: the file name is dropped
        /// and the separators become those of the running platform.
        /// </summary>
        public CrossPlatformPath(CrossPlatformPath argPath, bool createAsCopy = true, bool isPlatformIndependentPath = false)
        {
            if (argPath == null)
            {
                throw new ArgumentNullException(nameof(argPath));
            }

            m_data = createAsCopy || isPlatformIndependentPath ? argPath.m_data.Clone() : argPath.m_data;
            if (isPlatformIndependentPath)
            {
                m_data.SubPath = Normalize(m_data.SubPath);
                m_data.FileName = string.Empty;
            }
        }

        /// <summary>
        /// The file argFileName in the folder argLocation.
        /// </summary>
        public CrossPlatformPath(CrossPlatformPath argLocation, string argFileName) : this(argLocation)
        {
            m_data.FileName = argFileName ?? string.Empty;
        }

        public CrossPlatformPath(string argWindowsRoot, string argMacRoot, string argSubPath, string argFileName, string argDocumentPath,
            bool argIsRelative, string argBaseFolder, string argBaseCatalog) : this()
        {
            m_data.WindowsRoot = argWindowsRoot ?? string.Empty;
            m_data.MacRoot = argMacRoot ?? string.Empty;
            m_data.SubPath = Normalize(argSubPath ?? string.Empty);
            m_data.FileName = argFileName ?? string.Empty;
            m_data.DocumentPath = argDocumentPath ?? string.Empty;
            m_data.IsRelative = argIsRelative;
            m_data.BaseFolder = argBaseFolder ?? string.Empty;
            m_data.BaseCatalog = argBaseCatalog ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal event PathChangedHandler IdentificationNormalizedPathChanged;

        internal event PathDataChangedHandler PathDataChanged;

        public string FileName => m_data.FileName;

        public bool IsRelative => m_data.IsRelative;

        /// <summary>
        /// The folder of this location: the same location without its file name.
        /// </summary>
        public CrossPlatformPath Parent
        {
            get
            {
                var parent = new CrossPlatformPath(this);
                parent.m_data.FileName = string.Empty;
                return parent;
            }
        }

        /// <summary>
        /// A location without a file name is a folder.
        /// </summary>
        public bool IsFolder => m_data.FileName.Length == 0;

        public PathType PathType => m_data.IsRelative ? PathType.RelativeToDocument : PathType.AbsoluteFileSystemPath;

        private string PlatformRoot => s_isWindows ? m_data.WindowsRoot : m_data.MacRoot;

        private string OtherPlatformRoot => s_isWindows ? m_data.MacRoot : m_data.WindowsRoot;

        public bool IsPathResolved => m_data.IsRelative ? !string.IsNullOrEmpty(m_data.DocumentPath) : !string.IsNullOrEmpty(PlatformRoot);

        public bool IsValidPath => IsPathResolved && AbsoluteFileSystemPath.IndexOfAny(Path.GetInvalidPathChars()) < 0;

        public bool IsRoot => !m_data.IsRelative && m_data.SubPath.Trim(s_separators).Length == 0 && m_data.FileName.Length == 0;

        /// <summary>
        /// Empty while the path is not resolved.
        /// </summary>
        public string AbsoluteFileSystemPath
        {
            get
            {
                if (!IsPathResolved)
                {
                    return string.Empty;
                }

                string path = Combine(m_data.IsRelative ? m_data.DocumentPath : PlatformRoot, RelativePath);
                return m_data.IsRelative && Split(RelativePath).Contains("..") ? Path.GetFullPath(path) : path;
            }
        }

        /// <summary>
        /// The path below the root, or below the document folder for a relative path.
        /// </summary>
        public string RelativePath => Combine(m_data.SubPath, m_data.FileName);

        public string DisplayPath
        {
            get
            {
                if (IsPathResolved)
                {
                    return AbsoluteFileSystemPath;
                }

                return m_data.IsRelative ? RelativePath : Combine(OtherPlatformRoot, RelativePath);
            }
        }

        public string DisplayName
        {
            get
            {
                string path = DisplayPath.TrimEnd(s_separators);
                string name = Path.GetFileName(path);
                return string.IsNullOrEmpty(name) ? DisplayPath : name;
            }
        }

        /// <summary>
        /// The key that identifies the location: the absolute path in upper case without a
        /// trailing separator, or the stored roots and path while unresolved.
        /// </summary>
        public string IdentificationNormalizedPath
        {
            get
            {
                string path = IsPathResolved
                    ? AbsoluteFileSystemPath
                    : m_data.WindowsRoot + "|" + m_data.MacRoot + "|" + (m_data.IsRelative ? "." + Path.DirectorySeparatorChar : string.Empty) + RelativePath;
                return path.ToUpperInvariant().TrimEnd(s_separators);
            }
        }

        public void GetPersistencyData(out string argWindowsRoot, out string argMacRoot, out string argSubPath, out string argFileName,
            out string argDocumentPath, out bool argIsRelative, out string argBaseFolder, out string argBaseCatalog)
        {
            argWindowsRoot = m_data.WindowsRoot;
            argMacRoot = m_data.MacRoot;
            argSubPath = m_data.SubPath;
            argFileName = m_data.FileName;
            argDocumentPath = m_data.DocumentPath;
            argIsRelative = m_data.IsRelative;
            argBaseFolder = m_data.BaseFolder;
            argBaseCatalog = m_data.BaseCatalog;
        }

        /// <summary>
        /// A path usable on this platform: when the root of this platform is unknown but the path
        /// exists under the root of the other one, that root is taken; otherwise a plain copy.
        /// </summary>
        public CrossPlatformPath getCorrectedPath()
        {
            var corrected = new CrossPlatformPath(this);
            if (!IsPathResolved && !m_data.IsRelative && !string.IsNullOrEmpty(OtherPlatformRoot)
                && Directory.Exists(Combine(OtherPlatformRoot, m_data.SubPath)))
            {
                if (s_isWindows)
                {
                    corrected.m_data.WindowsRoot = m_data.MacRoot;
                }
                else
                {
                    corrected.m_data.MacRoot = m_data.WindowsRoot;
                }
            }

            return corrected;
        }

        /// <summary>
        /// Points the path at argAbsoluteFileSystemPath; a relative path stays relative while the
        /// new path is inside its document folder.
        /// </summary>
        public void SetFileSystemPath(string argAbsoluteFileSystemPath)
        {
            Change(data =>
            {
                string documentPath = data.DocumentPath;
                bool keepRelative = data.IsRelative && IsInside(argAbsoluteFileSystemPath, documentPath);
                SetAbsolute(data, argAbsoluteFileSystemPath);
                if (keepRelative)
                {
                    MakeRelative(data, documentPath);
                }
            });
        }

        public bool CanMakeRelative(string argDocumentFolder)
        {
            return !m_data.IsRelative && IsPathResolved && !string.IsNullOrEmpty(argDocumentFolder)
                   && string.Equals(Path.GetPathRoot(argDocumentFolder), PlatformRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the path relative to argDocumentFolder when both are on the same root, going up
        /// with ".." where needed.
        /// </summary>
        public bool MakeRelativeIfPossible(string argDocumentFolder)
        {
            if (!CanMakeRelative(argDocumentFolder))
            {
                return false;
            }

            Change(data => MakeRelative(data, argDocumentFolder));
            return true;
        }

        /// <summary>
        /// Makes the path relative only when it lies inside argDirectory.
        /// </summary>
        public bool MakeRelativeIfInsideDirectory(string argDirectory)
        {
            if (!CanMakeRelative(argDirectory) || !IsInside(AbsoluteFileSystemPath, argDirectory))
            {
                return false;
            }

            Change(data => MakeRelative(data, argDirectory));
            return true;
        }

        public bool CanMakeAbsolute()
        {
            return m_data.IsRelative && IsPathResolved;
        }

        public bool MakeAbsolute()
        {
            if (!CanMakeAbsolute())
            {
                return false;
            }

            Change(data =>
            {
                string fileName = data.FileName;
                SetAbsolute(data, Path.GetFullPath(Combine(data.DocumentPath, data.SubPath)));
                data.FileName = fileName;
            });
            return true;
        }

        /// <summary>
        /// True when argOther lies below this path.
        /// </summary>
        public bool IsParentTo(CrossPlatformPath argOther)
        {
            if (argOther == null || !IsPathResolved || !argOther.IsPathResolved)
            {
                return false;
            }

            string parent = IdentificationNormalizedPath;
            return argOther.IdentificationNormalizedPath.StartsWith(parent + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                   || (IsRoot && argOther.IdentificationNormalizedPath.StartsWith(parent, StringComparison.Ordinal) && !argOther.ArePathsEqual(this));
        }

        /// <summary>
        /// True when argParentToSubstitute is this path or one of its parents and
        /// argSubstitutingParent can take its place.
        /// </summary>
        public bool CanSetParentPath(CrossPlatformPath argParentToSubstitute, CrossPlatformPath argSubstitutingParent)
        {
            return argParentToSubstitute != null && argSubstitutingParent != null && argSubstitutingParent.IsPathResolved
                   && (argParentToSubstitute.ArePathsEqual(this) || argParentToSubstitute.IsParentTo(this));
        }

        /// <summary>
        /// Moves the path from under argParentToSubstitute to under argSubstitutingParent (the part
        /// below the parent stays); false when that cannot be done.
        /// </summary>
        public bool SetParentPath(CrossPlatformPath argParentToSubstitute, CrossPlatformPath argSubstitutingParent)
        {
            if (!CanSetParentPath(argParentToSubstitute, argSubstitutingParent))
            {
                return false;
            }

            string oldParent = argParentToSubstitute.AbsoluteFileSystemPath.TrimEnd(s_separators);
            string below = AbsoluteFileSystemPath.Substring(Math.Min(oldParent.Length, AbsoluteFileSystemPath.Length)).TrimStart(s_separators);
            SetFileSystemPath(string.IsNullOrEmpty(below)
                ? argSubstitutingParent.AbsoluteFileSystemPath
                : Path.Combine(argSubstitutingParent.AbsoluteFileSystemPath, below));
            return true;
        }

        public bool ArePathsEqual(CrossPlatformPath argOther)
        {
            return argOther != null && argOther.IdentificationNormalizedPath == IdentificationNormalizedPath;
        }

        public override bool Equals(object argObj)
        {
            return argObj is CrossPlatformPath other && other.PathType == PathType && ArePathsEqual(other);
        }

        public override int GetHashCode()
        {
            return IdentificationNormalizedPath.GetHashCode() ^ (int)PathType;
        }

        public override string ToString()
        {
            return DisplayPath;
        }

        private void Change(Action<Data> argChange)
        {
            string oldPath = AbsoluteFileSystemPath;
            PathType oldType = PathType;
            bool oldResolved = IsPathResolved;
            bool oldRoot = IsRoot;
            string oldIdentification = IdentificationNormalizedPath;

            argChange(m_data);

            if (oldIdentification != IdentificationNormalizedPath)
            {
                IdentificationNormalizedPathChanged?.Invoke(this, oldIdentification, IdentificationNormalizedPath);
            }

            if (oldPath != AbsoluteFileSystemPath || oldType != PathType)
            {
                PathDataChanged?.Invoke(this, new PathDataChangedEventArgs(oldType, PathType, oldPath, AbsoluteFileSystemPath));
            }

            RaiseIfChanged(oldPath != AbsoluteFileSystemPath, nameof(AbsoluteFileSystemPath));
            RaiseIfChanged(oldType != PathType, nameof(PathType));
            RaiseIfChanged(oldResolved != IsPathResolved, nameof(IsPathResolved));
            RaiseIfChanged(oldRoot != IsRoot, nameof(IsRoot));
        }

        private void RaiseIfChanged(bool argChanged, string argPropertyName)
        {
            if (argChanged)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
            }
        }

        private static void SetAbsolute(Data argData, string argAbsolutePath)
        {
            string path = Normalize(argAbsolutePath ?? string.Empty);
            string root = path.Length == 0 ? string.Empty : Path.GetPathRoot(path) ?? string.Empty;
            if (s_isWindows)
            {
                argData.WindowsRoot = root;
            }
            else
            {
                argData.MacRoot = root;
            }

            argData.SubPath = path.Substring(root.Length).Trim(s_separators);
            argData.FileName = string.Empty;
            argData.IsRelative = false;
        }

        private static void MakeRelative(Data argData, string argDocumentFolder)
        {
            string absolute = Combine(s_isWindows ? argData.WindowsRoot : argData.MacRoot, argData.SubPath);
            List<string> from = Split(argDocumentFolder);
            List<string> to = Split(absolute);
            int common = 0;
            while (common < from.Count && common < to.Count && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
            {
                common++;
            }

            IEnumerable<string> parts = Enumerable.Repeat("..", from.Count - common).Concat(to.Skip(common));
            argData.SubPath = string.Join(Path.DirectorySeparatorChar.ToString(), parts);
            argData.DocumentPath = argDocumentFolder;
            argData.IsRelative = true;
        }

        private static bool IsInside(string argPath, string argDirectory)
        {
            if (string.IsNullOrEmpty(argPath) || string.IsNullOrEmpty(argDirectory))
            {
                return false;
            }

            string directory = Normalize(argDirectory).TrimEnd(s_separators) + Path.DirectorySeparatorChar;
            return Normalize(argPath).TrimEnd(s_separators).StartsWith(directory, StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> Split(string argPath)
        {
            return Normalize(argPath ?? string.Empty).Split(s_separators, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static string Normalize(string argPath)
        {
            return argPath.Replace(Path.DirectorySeparatorChar == '\\' ? '/' : '\\', Path.DirectorySeparatorChar);
        }

        private static string Combine(string argFirst, string argSecond)
        {
            if (string.IsNullOrEmpty(argSecond))
            {
                return argFirst ?? string.Empty;
            }

            return string.IsNullOrEmpty(argFirst) ? argSecond : Path.Combine(argFirst, argSecond);
        }
    }
}
