/*
 * Exposes System.IO.Directory queries and directory creation through IDirectoryServices, so code
 * such as FileUtilities can run against a substitute instead of the real disk. Each member passes
 * its arguments on unchanged. By default a search matches every name in the top directory only.
 */
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;

namespace ALLATO.Framework.IO;

[PublicAPI]
public sealed class DirectoryServices : IDirectoryServices
{
    [NotNull]
    [ItemNotNull]
    public string[] GetFiles(
        [NotNull] string argPath,
        [NotNull] string argSearchPattern   = "*",
        SearchOption     argSearchOptions = SearchOption.TopDirectoryOnly ) =>
            Directory.GetFiles( argPath, argSearchPattern, argSearchOptions );

    /// <summary>
    /// Unlike GetFiles, the results are produced lazily as the caller enumerates them, so errors
    /// can surface during iteration rather than at the call.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public IEnumerable<string> EnumerateFiles(
        [NotNull] string argPath,
        [NotNull] string argSearchPattern   = "*",
        SearchOption     argSearchOptions = SearchOption.TopDirectoryOnly ) =>
            Directory.EnumerateFiles( argPath, argSearchPattern, argSearchOptions );

    [NotNull]
    [ItemNotNull]
    public string[] GetDirectories(
        [NotNull] string argPath,
        [NotNull] string argSearchPattern   = "*",
        SearchOption     argSearchOptions = SearchOption.TopDirectoryOnly ) =>
            Directory.GetDirectories( argPath, argSearchPattern, argSearchOptions );

    [NotNull]
    [ItemNotNull]
    public IEnumerable<string> EnumerateDirectories(
        [NotNull] string argPath,
        [NotNull] string argSearchPattern   = "*",
        SearchOption     argSearchOptions = SearchOption.TopDirectoryOnly ) =>
            Directory.EnumerateDirectories( argPath, argSearchPattern, argSearchOptions );

    [NotNull]
    public DirectoryInfo CreateDirectory( string argPath ) => Directory.CreateDirectory( argPath );

    /// <summary>
    /// Returns false instead of throwing when the directory is missing or when the path names a
    /// file.
    /// </summary>
    [Pure]
    public bool Exists( [NotNull] [PathReference] [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string argPath ) =>
        Directory.Exists( argPath );
}
