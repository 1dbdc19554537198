using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;
using ALLATO.Framework;

namespace ALLATO.Core.Database.FileLocking
{
    /// <summary>
    /// Holds an open, delete-on-close lock file; as long as an instance lives, no other process can
    /// create a file at the same path.
    /// </summary>
    internal class LockFile : IDisposable
    {
        private const int BufferSize = 1024;

        private readonly FileStream mLockFile;
        private readonly StreamWriter mStreamWriter;
        private readonly string mLockFileFilename;

        /// <summary>
        /// Throws when the file cannot be created; ObtainLock turns each exception type into a
        /// Result.
        /// </summary>
        private LockFile(string lockFileFilename, string lockFileContents)
        {
            // create dirs if required
            string targetDir = Path.GetDirectoryName(lockFileFilename);
            // A bare file name has an empty directory part, so nothing is created then.
            if( !string.IsNullOrWhiteSpace(targetDir) && !Directory.Exists(targetDir) )
            {
                Directory.CreateDirectory(targetDir);
            }

            // create lock file, write contents to it and flush it to disk. Leave file open (to keep lock).
            mLockFile = new FileStream(
                lockFileFilename,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.Read,
                BufferSize,
                FileOptions.WriteThrough | FileOptions.DeleteOnClose);

            // Flush is needed so that readers of the shared file see the contents at once, not
            // only when the writer is disposed.
            mStreamWriter = new StreamWriter(mLockFile);
            mStreamWriter.WriteLine(lockFileContents);
            mStreamWriter.Flush();

            // Set only after creation succeeded, so Dispose never waits on a path this instance
            // does not own.
            mLockFileFilename = lockFileFilename;
        }

        #region Lock Attempt result, Obtain Lock, Result

        /// <summary>
        /// A failed attempt leaves LockFile null and fills ContentsOfExistingLockFile; a successful
        /// one does the opposite.
        /// </summary>
        internal struct LockAttemptResult
        {
            public LockFile LockFile;
            public string ContentsOfExistingLockFile;
            public Result OperationResult;
            public string LockFileFullPathFilename;
        }

        public enum Result
        {
            // ReSharper disable UnusedMember.Global
            LockFileCreated = 0,

            // these are failure modes
            LockFileAlreadyExists = 1,
            PermissionsProblem = 2,
            OtherProblem = 3
            // ReSharper restore UnusedMember.Global
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposing the stream deletes the file through DeleteOnClose. The loop then waits at most
        /// 6 x 500 ms = 3 s for it to vanish, so a new lock taken right after Dispose does not hit
        /// the old file.
        /// </summary>
        public void Dispose()
        {
            // delete lock file
            mStreamWriter?.Dispose();
            mLockFile?.Dispose();

            try
            {
                if( !string.IsNullOrWhiteSpace(mLockFileFilename) )
                {
                    for( int attempts = 0; attempts < 6 && TestIfFileReallyExists(mLockFileFilename); attempts++ )
                    {
                        Thread.Sleep(500); // wait until file is deleted
                    }
                }
            }
            catch
            {
                // Failures here are only asserted in debug builds; Dispose never throws.
                Debug.Assert(false, "Something went wrong deleting the lock file.");
            }
        }

        #endregion

        /// <summary>
        /// Calls compile away unless LOCKFILE_LOG is defined, so the string concatenations in the
        /// arguments cost nothing otherwise.
        /// </summary>
        [Conditional("LOCKFILE_LOG")]
        private static void Log(string line)
        {
            Debug.WriteLine(line);
        }

        /// <summary>
        /// Never throws: every failure ends up as a Result, and the caller owns and must dispose
        /// the returned LockFile.
        /// </summary>
        internal static LockAttemptResult ObtainLock(string lockFileFilename, string newLockFileContent)
        {
            Log("ObtainLock");

            var retVal = new LockAttemptResult
                {
                    OperationResult = Result.LockFileCreated,
                    LockFileFullPathFilename = lockFileFilename,
                };

            // DirectoryNotFoundException derives from IOException, so its catch must stay first.
            // Otherwise a missing directory would be reported as LockFileAlreadyExists.
            try
            {
                retVal.LockFile = new LockFile(lockFileFilename, newLockFileContent);
            }
            catch (DirectoryNotFoundException x)
            {
                Log("ObtainLock: failed: OtherProblem: " + x);
                retVal.OperationResult = Result.OtherProblem;
            }
            catch (IOException iox)
            {
                // With FileMode.CreateNew, an existing file raises IOException, but so does any
                // other I/O error on this path.
                Log("ObtainLock: failed: LockFileAlreadyExists: " + iox);
                retVal.OperationResult = Result.LockFileAlreadyExists;
            }
            catch (UnauthorizedAccessException ux)
            {
                Log("ObtainLock: failed: PermissionsProblem: " + ux);
                retVal.OperationResult = Result.PermissionsProblem;
            }
            catch (Exception x)
            {
                Log("ObtainLock: failed: OtherProblem: " + x);
                retVal.OperationResult = Result.OtherProblem;
            }

            // The other holder's contents are read on every failure mode, not only on an existing
            // file, and may be empty.
            if( retVal.OperationResult != Result.LockFileCreated )
            {
                retVal.ContentsOfExistingLockFile = GetLockFileContents(lockFileFilename);
            }
            return retVal;
        }

        #region TestIfFileReallyExists

        /// <summary>
        /// File.Exists alone is not trusted. The file also has to open and read, with full sharing
        /// so that the holder's lock does not block the check.
        /// </summary>
        internal static bool TestIfFileReallyExists(string lockFileFilename)
        {
            if( !File.Exists(lockFileFilename) )
            {
                return false;
            }

            try
            {
                using (var fs = new FileStream(lockFileFilename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, BufferSize, FileOptions.SequentialScan))
                {
                    // ReSharper disable once UseObjectOrCollectionInitializer
                    using (var sr = new StreamReader(fs))
                    {
                        // The read result is discarded; only whether the read succeeds matters.
                        sr.ReadToEnd();
                    }
                }
                return true;
            }
            catch (DirectoryNotFoundException)
            {
                // The file (or may contain directory names) does not exist
                return false;
            }
            catch (FileNotFoundException)
            {
                // The file cannot be found (should never happen, FileMode.Open throws otherwise)
                return false;
            }
            catch (NotSupportedException)
            {
                // The file mode specified was invalid
                return false;
            }
            catch (ArgumentException)
            {
                // the specified file path is invalid
                return false;
            }
            catch (SecurityException)
            {
                // the caller does not have the required permission
                return true;
            }
            catch (Exception)
            {
                // Any other failure counts as gone, which ends Dispose's wait loop early.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns string.Empty on any error, which cannot be told apart from an empty lock file.
        /// </summary>
        internal static string GetLockFileContents(string lockFileFilename)
        {
            // unlike retrying to create a lock file, retrying to read its content until success would create an endless
            // loop under erroneous circumstances. Therefore, in case of an error, returning empty string is also fine.
            // the calling entity may decide to retry reading the file, or declare an error.
            try
            {
                using (var fs = new FileStream(lockFileFilename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, BufferSize, FileOptions.SequentialScan))
                {
                    // ReSharper disable once UseObjectOrCollectionInitializer
                    using (var sr = new StreamReader(fs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception x)
            {
                Log("GetLockFileContents failed: " + x);
                // Each failed read delays the caller by one second, which slows down callers that
                // retry in a loop.
                Thread.Sleep(1000);
            }

            return string.Empty;
        }
    }
}
