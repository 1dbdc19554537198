/*
 * Declares the members every core item exposes: shell attribute flags, names and paths in display,
 * parsing and file system forms, an icon, and flags for existence, validity and online state.
 * Changes are reported through the ItemChanged event. RegisterItemUsage and UnregisterItemUsage
 * take listeners of WPF's IWeakEventListener type. The alias S is used here to reach
 * System.Drawing's Bitmap.
 */
using ALLATO.FileSystem.ShellWrappers;
using System;
using System.Threading;
using S = System.Drawing;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem.Core
{
    internal delegate void CoreFileSystemEventsHandler(CoreFileSystemItemBase argSender, IFileSystemInfoNotificationEventArgs argS);

    internal interface ICoreFileSystemItem
    {
        bool AttributeCanCopy { get; }

        bool AttributeCanDelete { get; }

        bool AttributeCanMove { get; }

        bool AttributeCanRename { get; }

        bool AttributeDontExpose { get; }

        bool AttributeIsDirectory { get; }

        bool AttributeIsFileSystemObject { get; }

        bool AttributeIsReadOnly { get; }

        bool AttributeIsRemovable { get; }

        string DisplayName { get; }

        string DisplayPath { get; }

        bool Exists { get; }

        ICoreFileSystem FileSystem { get; }

        string FileSystemPath { get; }

        bool HaveLoadedAttributes { get; }

        S.Bitmap Image { get; }

        string ImageIdentifier { get; }

        bool IsOnline { get; }

        bool IsValid { get; }

        ICoreFileSystemDirectory Parent { get; }

        string ParsingName { get; }

        string ParsingPath { get; }

        event CoreFileSystemEventsHandler ItemChanged;

        /// <summary>
        /// Returns both the file system path and the parsing path from a single call.
        /// </summary>
        void GetPaths(out string argFileSystemPath, out string argParsingPath);

        void RegisterItemUsage(System.Windows.IWeakEventListener listener);

        void UnregisterItemUsage(System.Windows.IWeakEventListener listener);

        /// <summary>
        /// argRequestTime may be omitted and then is null.
        /// </summary>
        bool ValidateOfflineState(IntPtr argHwnd, CancellationToken argToken, DateTime? argRequestTime = null);
    }
}
