/*
 * Splits a path into directory, file name and extension. FileName + Extension adds no dot, so
 * Extension must include its own dot. The combined name and the full path are computed once, at
 * construction.
 */
using System.IO;
using JetBrains.Annotations;

namespace ALLATO.Framework.IO;

public sealed record FilePath( string Directory, string FileName, string Extension )
{
    [CanBeNull] public string Directory  { get; init; } = Directory;
    [CanBeNull] public string FileName   { get; init; } = FileName;
    [CanBeNull] public string Extension  { get; init; } = Extension;
    [CanBeNull] public string FullFileName { get; } = FileName + Extension;
    [CanBeNull] public string FullFilePath { get; } = Path.Combine(Directory, FileName + Extension);

    public override string ToString() => FullFilePath;
}
