/*
 * Forwards single-file operations to System.IO.File behind IFileServices, so callers such as
 * FileUtilities can swap in another implementation.
 */
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;

namespace ALLATO.Framework.IO;

public class FileServices : IFileServices
{
    [Pure]
    public bool Exists( [NotNull] [PathReference] string argPath ) =>
        File.Exists( argPath );

    public void Copy(
        [NotNull] [PathReference] string argSourceFileName,
        [NotNull] [PathReference] string argDestFileName )
    {
        // Throws if the destination already exists, because this overload does not overwrite.
        File.Copy( argSourceFileName, argDestFileName );
    }

    public void Move(
        [NotNull] [PathReference] string argSourceFileName,
        [NotNull] [PathReference] string argDestFileName )
    {
        File.Move( argSourceFileName, argDestFileName );
    }

    public void Delete( [NotNull] [PathReference] string argPath )
    {
        File.Delete( argPath );
    }

    public void WriteAllLines(
        [NotNull]                      string          argPath,
        [NotNull]                      IEnumerable<string> argContents )
    {
        // Creates the file or replaces its contents, writing each item followed by a line break.
        File.WriteAllLines( argPath, argContents );
    }
}
