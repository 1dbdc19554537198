/*
 * Describes a rename or move in terms of names and paths: a changed flag for each form, plus its
 * old and new values. The parsing name is the only form with CurrentParsingName instead of a New
 * value.
 */
using ALLATO.FileSystem.Enums;
using System;

namespace ALLATO.FileSystem
{
    public interface IFileSystemNameDetails
    {
        Boolean HasDisplayNameChanged { get; }

        Boolean HasDisplayPathChanged { get; }

        Boolean HasParsingNameChanged { get; }

        Boolean HasFileSystemPathChanged { get; }

        Boolean HasParsingPathChanged { get; }

        String OldParsingPath { get; }

        String NewParsingPath { get; }

        String OldFileSystemPath { get; }

        String NewFileSystemPath { get; }

        String CurrentParsingName { get; }

        String OldParsingName { get; }

        String OldDisplayPath { get; }

        String NewDisplayPath { get; }

        String OldDisplayName { get; }

        String NewDisplayName { get; }
    }

    /// <summary>
    /// Adds the target directory and the file-system-level operation type.
    /// </summary>
    public interface IFileSystemNotificationEventArgs : IFileSystemNameDetails
    {
        IDirectoryInfo Target { get; }

        ALLATO.FileSystem.Enums.FileSystemNotificationOperationType Operation { get; }
    }
}
