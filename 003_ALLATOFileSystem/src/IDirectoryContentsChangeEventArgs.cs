/*
 * Event data for a directory content change: the affected item, operation type and full
 * notification arguments.
 */
namespace ALLATO.FileSystem {
    using ALLATO.FileSystem.Enums;
    using FileSystem=ALLATO.FileSystem;

    public interface IDirectoryContentsChangeEventArgs
    {
        IFileSystemInfo AffectedItem { get; }

        FileSystemInfoOperationType Operation { get; }

        IFileSystemInfoNotificationEventArgs Args { get; }
    }
}
