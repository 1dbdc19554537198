using System;

namespace ALLATO.Core
{
    /// <summary>
    /// The path type and file system path of a location before and after a change.
    /// </summary>
    public sealed class PathDataChangedEventArgs : EventArgs
    {
        public PathDataChangedEventArgs(PathType argOldPathType, PathType argNewPathType, string argOldFileSystemPath, string argNewFileSystemPath)
        {
            OldPathType = argOldPathType;
            NewPathType = argNewPathType;
            OldFileSystemPath = argOldFileSystemPath;
            NewFileSystemPath = argNewFileSystemPath;
        }

        public PathType OldPathType { get; }

        public PathType NewPathType { get; }

        public string OldFileSystemPath { get; }

        public string NewFileSystemPath { get; }
    }
}
