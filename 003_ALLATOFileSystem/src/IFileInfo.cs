/*
 * File view adding name parts, extension, size and an optional modification time.
 */
namespace ALLATO.FileSystem {
    using System;
    using FileSystem=ALLATO.FileSystem;

    public interface IFileInfo : IFileSystemInfo
    {
        string FileName { get; }

        string FileNameWithoutExtension { get; }

        string Extension { get; }

        long Length { get; }

        DateTime? DateModified { get; }
    }
}
