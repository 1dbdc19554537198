/*
 * Declares the file-specific view of a core item: name parts, length and an optional modification
 * date.
 */
using System;

namespace ALLATO.FileSystem.Core
{
    internal interface ICoreFileSystemFile : ICoreFileSystemItem
    {
        DateTime? DateModified { get; }

        String Extension { get; }

        String FileNameFull { get; }

        String FileNameWithoutExtension { get; }

        Int64 Length { get; }

    }
}
