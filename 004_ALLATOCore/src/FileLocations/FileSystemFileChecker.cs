using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.FileLocations;

/// <summary>
/// File checker that allows the user to pass in a lambda that is invoked
/// on a first-chance check.  If this lambda fails, the respective volume will
/// be enumerated and checked again.  This allows for the best possible scenario
/// when dealing with virtual file systems or slow network locations.
/// </summary>
public sealed class FileSystemFileChecker : IFileChecker
{
    [NotNull]
    private readonly IFileSystem m_fileSystem;

    [NotNull]
    private readonly FileChecker m_fileChecker;

    [NotNull]
    private readonly HashSet<string> m_checkedRoots;

    public FileSystemFileChecker(
        [NotNull] IFileSystem argFileSystem,
        [NotNull] FileChecker argFileChecker)
    {
        m_fileSystem = argFileSystem;
        m_fileChecker = argFileChecker;
        m_checkedRoots = [];
    }

    /// <summary>
    /// Fast check first; on a miss, enumerates the drive holding the path once per root to refresh
    /// the volume cache, then checks again.
    /// </summary>
    public bool FileExists(string argFilePath)
    {
        try
        {
            // attempt to see if the file exists based on the first chance future passed in
            if (m_fileChecker(argFilePath))
            {
                return true;
            }

            var absoluteRoot = Path.GetPathRoot(argFilePath);
            // Each root is rescanned at most once for the lifetime of this checker, so later
            // misses on the same drive return false straight away.
            if (!m_checkedRoots.Add(absoluteRoot))
            {
                return false;
            }

            // we don't want to use the main state of this file system ex class, so we create a dummy one
            var dummyFileSystem = m_fileSystem.GetSpecialDirectory(Environment.SpecialFolder.MyComputer, IntPtr.Zero);
            if (dummyFileSystem == null)
            {
                return false;
            }

            var drives = dummyFileSystem.GetDirectories(IntPtr.Zero, false);
            foreach (var iterDrive in drives)
            {
                // Drives are matched by exact string against the path root, e.g. "C:\\".
                if (iterDrive.FileSystemPath != absoluteRoot)
                {
                    continue;
                }

                // enumerate volume to refresh the OS volume cache
                var root = iterDrive.GetDirectories(IntPtr.Zero, false).FirstOrDefault();
                return m_fileChecker(argFilePath);
            }
        }
        catch (Exception e)
        {
            // Any failure, including an invalid path, is logged and reported as "does not exist".
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.File, $"Failed to check for file existence: {e.Message}");
        }

        return false;
    }

    /// <summary>
    /// Delegate for checking to see if a file exists
    /// </summary>
    /// <param name="argFilePath"></param>
    /// <returns></returns>
    public delegate bool FileChecker(string argFilePath);
}
