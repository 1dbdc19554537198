/*
 * Wraps ZipFile archive creation and extraction behind IZipServices, passing the paths on
 * unchanged, so callers can substitute another implementation.
 */
using System.IO.Compression;
using JetBrains.Annotations;

namespace ALLATO.Framework.IO;

public class ZipServices : IZipServices
{
    public void CreateFromDirectory(
        [NotNull] [PathReference] string argSourceDirectoryPath,
        [NotNull] [PathReference] string argDestinationArchiveFilePath )
    {
        // Fails if the archive file already exists.
        ZipFile.CreateFromDirectory(argSourceDirectoryPath, argDestinationArchiveFilePath);
    }

    public void ExtractToDirectory(
        [NotNull] [PathReference] string sourceArchiveFileName,
        [NotNull] [PathReference] string destinationDirectoryName )
    {
        ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
    }
}
