/*
 * Describes one source-to-destination step and its flags, with an extension for XMP steps that can
 * keep a copy in the source directory.
 */
namespace ALLATO.FileSystem
{
    public interface IFileSystemAtomicOperation
    {
        string SourceFullPath { get; }
        string DestinationFullPath { get; }
        bool CanBeIgnored { get; }
        bool ForceReplaceOnNameConflict { get; }

        bool Skip { get; }
    }

    public interface IFileSystemXmpAtomicOperation : ALLATO.FileSystem.IFileSystemAtomicOperation
    {
        bool KeepCopyInSourceDirectory { get; }
    }
}
