/*
 * Coordinates access to a database between processes and machines through marker files in the
 * database's folder: a single writelock file, numbered N.readlock files, and a shared file that
 * makes the catalog read-only. ObtainLock first tries for a write lock, unless the catalog is
 * shared or the folder is read-only, and falls back to a read lock only when that attempt ends in
 * plain Failed. Each lock file stores the owner's user name and an identity string built from the
 * user SID and the computer SID. A lock file whose contents match the current identity counts as
 * this user's own abandoned lock, so it may be deleted and the attempt repeated. After creating
 * its own file, each lock path checks again for the other kind of lock, to catch one made during
 * its attempt.
 */
using ALLATO.Common;
using ALLATO.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace ALLATO.Core.Database.FileLocking
{
    /// <summary>
    /// Handle to a lock that was obtained. Only the static methods create it, through the private
    /// constructor. It may wrap no lock file at all when a read lock is granted without one.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
    public class DatabaseFileLocking : IDisposable
    {
        /// <summary>
        /// Outcome of a lock attempt: the first three values are failures, and only WriteLock and
        /// ReadLock come with a non-null handle from ObtainLock.
        /// </summary>
        public enum LockType
        {
            Failed,
            FailedAlreadyWriteLocked,
            FailedAlreadyReadLocked,

            WriteLock,
            ReadLock,
        }

        /// <summary>
        /// File names inside the database folder: for a database in dir, the files are
        /// dir\writelock, dir\0.readlock to dir\999.readlock, and dir\shared.
        /// </summary>
        private const string ReadLockExtension = ".readlock";
        private const string WriteLockFile = "writelock";
        private const string CatalogSharedFile = "shared";

        /// <summary>
        /// Null when a read lock was granted without a file of its own, after a permissions problem
        /// or an undeletable own lock.
        /// </summary>
        private readonly LockFile mLockFile;

        /// <summary>
        /// What HandleExistingLockFile did with a lock file that already existed: Failed means it
        /// belongs to someone else or can't be parsed.
        /// </summary>
        private enum HandleExistingLockFileResult
        {
            Failed,
            LockRemoved,
            OurLockFileButNotDeletable,
        }

        [System.Reflection.Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
        public class LockFileContents
        {
            public string UserGUID;
            public string UserName;

            public static LockFileContents Create()
            {
                LockFileContents retval = new LockFileContents();

                // When no Windows identity is available, both fields stay null and Serialize
                // produces an empty string.
                var user = WindowsIdentity.GetCurrent();
                if (user != null)
                {
                    retval.UserName = user.Name;
                    retval.UserGUID = CreateUniqueStringRepresentingCurrentUserOnCurrentMachine();
                }

                return retval;
            }

            public static string CreateUniqueStringRepresentingCurrentUserOnCurrentMachine()
            {
                // The user SID bytes followed by the computer's domain SID bytes, in Base64. If
                // either lookup yields no bytes, that part adds nothing, so the string can then be
                // just the user SID.
                return Convert.ToBase64String(GetUserSid().Concat(GetComputerSid()).ToArray());
            }

            private static IEnumerable<byte> GetUserSid()
            {
                var user = WindowsIdentity.GetCurrent();
                if(user != null)
                {
                    return SIDtoByteArray(user.User);
                }
                return new byte[0];
            }

            private static IEnumerable<byte> GetComputerSid()
            {
                try
                {
                    // Queries the local machine through the WinNT directory provider. The SID of
                    // its first child account is reduced to AccountDomainSid, the part shared by
                    // all local accounts of that machine.
                    var entry = new System.DirectoryServices.DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer");
                    var sidObjectForThisComputer = entry.Children.Cast<System.DirectoryServices.DirectoryEntry>().First().InvokeGet("objectSID");
                    return SIDtoByteArray(new SecurityIdentifier((byte[])sidObjectForThisComputer, 0).AccountDomainSid);
                }
                catch(Exception e)
                {
                    // Any failure here leaves the identity without the machine part rather than
                    // stopping lock creation.
                    DatabaseFileLocking.Log($"Warning: Failed generating computer SID {e}");
                    return Array.Empty<byte>();
                }
            }

            private static IEnumerable<byte> SIDtoByteArray(SecurityIdentifier sid)
            {
                byte[] Retval = new byte[sid.BinaryLength];
                sid.GetBinaryForm(Retval, 0);
                return Retval;
            }

            /// <summary>
            /// Format is two lines, name then identity. Trim removes the trailing newline, and it
            /// also removes the leading newline when the name is null.
            /// </summary>
            public string Serialize()
            {
                StringBuilder sw = new StringBuilder();
                sw.AppendLine(this.UserName);
                sw.AppendLine(this.UserGUID);
                return sw.ToString().Trim();
            }

            /// <summary>
            /// Succeeds on any non-null text; missing lines just give null fields. A null input
            /// makes StringReader throw, which is caught and reported as false with empty contents.
            /// </summary>
            public static Boolean Deserialize(string contentsOfExistingLockFile, out LockFileContents contents)
            {
                try
                {
                    using (StringReader sr = new StringReader(contentsOfExistingLockFile))
                    {
                        contents = new LockFileContents() 
                        { 
                            UserName = sr.ReadLine(),
                            UserGUID = sr.ReadLine(),
                        };
                        return true;
                    }
                }
                catch
                {
                    contents = new LockFileContents();
                    return false;
                }
            }
        }

        private DatabaseFileLocking(LockFile lockFile)
        {
            mLockFile = lockFile;
        }

        /// <summary>
        /// Releases the held lock file if there is one; a handle without a file has nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            if(mLockFile != null)
            {
                mLockFile.Dispose();
            }   
        }

        /// <summary>
        /// Set only by ObtainLock, after a successful write attempt; read locks keep it false.
        /// </summary>
        public bool IsWriteLock { get; private set; }

        private static void Log(string line)
        {
        }

        /// <summary>
        /// Entry point. Returns the lock kind obtained, sets fileLock only on success, and sets
        /// theGuyWhoHasALock to the blocking owner's user name when a foreign lock was found.
        /// </summary>
        public static LockType ObtainLock(string databaseFileToProtect, out DatabaseFileLocking fileLock, out string theGuyWhoHasALock)
        {
            Log($"Obtaining Lock");

            fileLock = null;

            if (String.IsNullOrWhiteSpace(databaseFileToProtect))
            {
                Log($"ObtainLock: failed - databaseFileToProtect is empty");
                theGuyWhoHasALock = String.Empty;
                return LockType.Failed;
            }

            string dbDirectory = Path.GetDirectoryName(databaseFileToProtect);

            // A shared catalog, or a folder that can't be written, skips straight to the read
            // lock.
            if (!IsSharedCatalog(databaseFileToProtect))
            {
                if (!FileHelpers.IsFolderReadOnly(dbDirectory))
                {
                    // Only the three cases below end the call. A plain Failed from the write
                    // attempt drops through to a read lock.
                    switch(ObtainWriteLock(dbDirectory, out fileLock, out theGuyWhoHasALock))
                    {
                        case LockType.WriteLock:
                            fileLock.IsWriteLock = true;
                            Log($"ObtainLock: Success: WriteLock");
                            return LockType.WriteLock;
                        case LockType.FailedAlreadyReadLocked:
                            Log($"ObtainLock: FailedAlreadyReadLocked");
                            return LockType.FailedAlreadyReadLocked;
                        case LockType.FailedAlreadyWriteLocked:
                            Log($"ObtainLock: FailedAlreadyWriteLocked");
                            return LockType.FailedAlreadyWriteLocked;
                    }
                }
            }

            return ObtainReadLock(dbDirectory, out fileLock, out theGuyWhoHasALock);
        }

        /// <summary>
        /// Tries slots 0.readlock to 999.readlock in order until one can be created. It first
        /// refuses if a writelock file exists.
        /// </summary>
        private static LockType ObtainReadLock(string dbDirectory, out DatabaseFileLocking fileLock, out string theGuyWhoHasALock)
        {
            Log($"ObtainReadLock");

            fileLock = null;

            LockFileContents lockContents = LockFileContents.Create();

            string writelockFile = Path.Combine(dbDirectory, WriteLockFile);
            if (LockFile.TestIfFileReallyExists(writelockFile))
            {
                Log($"ObtainReadLock: failed - existing writelock");
                LockFileContents fi = GetLockFileContents(writelockFile);
                // The owner's name is read from the writelock file, whose contents may fail to
                // parse.
                theGuyWhoHasALock = fi.SafeGetChild(c => c.UserName);

                return LockType.FailedAlreadyWriteLocked;
            }

            string lockData = lockContents.Serialize();

            for (int i = 0; i < 1000; ++i)
            {
                string lockFilePath = Path.Combine(dbDirectory, i.ToString() + ReadLockExtension);
                LockFile.LockAttemptResult result = LockFile.ObtainLock(lockFilePath, lockData);

                switch(result.OperationResult)
                {
                    // Any other result moves on to the next slot number.
                    default:
                        {
                            Log($"ObtainReadLock: Failed - ObtainLock returned: {result.OperationResult}");
                            break;
                        }
                    // When lock files can't be created here, read access is still granted, without
                    // a lock file.
                    case LockFile.Result.PermissionsProblem:
                        {
                            fileLock = new DatabaseFileLocking(null);
                            theGuyWhoHasALock = String.Empty;
                            return LockType.ReadLock;
                        }
                    case LockFile.Result.LockFileAlreadyExists:
                        {
                            // A slot held by someone else returns Failed and moves on to the next
                            // slot. A slot holding our own stale lock is deleted and retried under
                            // the same number.
                            switch (HandleExistingLockFile(result, lockContents, out theGuyWhoHasALock))
                            {
                                case HandleExistingLockFileResult.LockRemoved:
                                    // Undoes the loop's ++i, so the same slot index is tried
                                    // again, now that the file is gone.
                                    --i; // Retry
                                    break;
                                case HandleExistingLockFileResult.OurLockFileButNotDeletable:
                                    Log($"ObtainReadLock: Success - The lock is ours but it is readonly");
                                    fileLock = new DatabaseFileLocking(null);
                                    theGuyWhoHasALock = String.Empty;
                                    return LockType.ReadLock;
                            }
                            break;
                        }
                    case LockFile.Result.LockFileCreated:
                        {
                            fileLock = new DatabaseFileLocking(result.LockFile);
                            // A writer may have created its writelock after the check at the top
                            // of this method. Checking again after our file exists catches that,
                            // and we give our slot back.
                            if(LockFile.TestIfFileReallyExists(writelockFile))
                            {
                                Log($"ObtainReadLock: Failed - someone created a writelock while I was in the process of creating the read lock");
                                fileLock.Dispose();
                                fileLock = null;

                                LockFileContents fi = GetLockFileContents(writelockFile);
                                theGuyWhoHasALock = fi.SafeGetChild(c => c.UserName);

                                return LockType.FailedAlreadyWriteLocked;
                            }
                            theGuyWhoHasALock = String.Empty;
                            return LockType.ReadLock;
                        }
                }
            }

            // Reached only when all 1000 slots were taken by others or failed.
            theGuyWhoHasALock = String.Empty;
            return LockType.Failed;
        }

        /// <summary>
        /// With ignoreMyOwnReadlocks set, our own readlocks are neither deleted nor counted as
        /// blocking. This lets a holder of a read lock change the shared state.
        /// </summary>
        private static LockType ObtainWriteLock(string dbDirectory, out DatabaseFileLocking fileLock, out string theGuyWhoHasALock, bool ignoreMyOwnReadlocks = false) // ignoreMyOwnReadlocks = use to make catalog writable i.e. remove shared file
        {
            Log($"ObtainWriteLock");

            fileLock = null;

            LockFileContents lockContents = LockFileContents.Create();

            if(!ignoreMyOwnReadlocks)
            {
                // Removes every readlock whose contents match our identity. That includes read
                // locks held by other processes of the same user on this machine.
                if (CleanUpMyOldAbandonedReadLocks(dbDirectory, lockContents) == false)
                {
                    Log($"ObtainWriteLock: failed - can't remove my old abandoned readlocks");
                    // Can't remove a readlock because of IO error. Maybe it is in progress.
                    theGuyWhoHasALock = string.Empty;
                    return LockType.FailedAlreadyReadLocked;
                }
            }

            // Unparseable readlock files are skipped here, so only readable foreign ones block the
            // write lock.
            if (IsThereReadlocksThatIsntMine(dbDirectory, lockContents, out theGuyWhoHasALock))
            {
                Log($"ObtainWriteLock: failed - found readlocks");
                return LockType.FailedAlreadyReadLocked;
            }

            string lockFile = Path.Combine(dbDirectory, WriteLockFile);
            string lockData = lockContents.Serialize();

            LockFile.LockAttemptResult res = LockFile.ObtainLock(lockFile, lockData);
            switch(res.OperationResult)
            {
                default:
                    Log($"ObtainWriteLock: Failed - ObtainLock returned: {res.OperationResult}");
                    return LockType.Failed;
                // A permissions problem is handled like an existing file: the contents of the
                // existing file decide whether it is ours.
                case LockFile.Result.LockFileAlreadyExists:
                case LockFile.Result.PermissionsProblem:
                    switch (HandleExistingLockFile(res, lockContents, out theGuyWhoHasALock))
                    {
                        // Covers both a foreign writelock and our own writelock that could not be
                        // deleted.
                        default:
                            Log($"ObtainWriteLock: failed - already writelocked by someone");
                            return LockType.FailedAlreadyWriteLocked;
                        case HandleExistingLockFileResult.LockRemoved:
                            Log($"ObtainWriteLock: there was an old lock but it was ours and have now been removed - so lets retry getting the lock");
                            // The retry omits ignoreMyOwnReadlocks, so it takes the default false
                            // and cleans up our own readlocks first.
                            return ObtainWriteLock(dbDirectory, out fileLock, out theGuyWhoHasALock);
                    }
                case LockFile.Result.LockFileCreated:
                    fileLock = new DatabaseFileLocking(res.LockFile);
                    // Mirrors the check ObtainReadLock makes after its own creation: a reader that
                    // passed its writelock check before our file appeared is caught here.
                    if (IsThereReadlocksThatIsntMine(dbDirectory, lockContents, out theGuyWhoHasALock))
                    {
                        fileLock.Dispose();
                        fileLock = null;
                        Log($"Failed: someone has created a readlock while I was in the process of creating the write lock");
                        return LockType.FailedAlreadyReadLocked;
                    }
                    Log($"ObtainWriteLock: Success");
                    return LockType.WriteLock;
            }
        }

        /// <summary>
        /// Creates the shared file
        /// Returns false if others have a lock
        /// </summary>
        public static bool MakeCatalogShared(string databaseFileToProtect, out string theGuyWhoHasALock)
        {
            Log($"MakeCatalogShared");
            string dbDirectory = Path.GetDirectoryName(databaseFileToProtect);
            string catalogSharedFile = Path.Combine(dbDirectory, CatalogSharedFile);

            if (LockFile.TestIfFileReallyExists(catalogSharedFile) == true)
            {
                Log($"MakeCatalogShared: Failed: share file exists");
                theGuyWhoHasALock = String.Empty;
                return true;
            }

            DatabaseFileLocking lk = null;

            // When the caller already holds the writelock, no temporary lock is taken. lk stays
            // null, so the caller's lock survives the finally block.
            if(DoIAlreadyHaveAWriteLock(dbDirectory, out theGuyWhoHasALock) == false)
            {
                // ignoreMyOwnReadlocks lets the current user make the catalog shared while holding
                // its own read lock.
                if(ObtainWriteLock(dbDirectory, out lk, out theGuyWhoHasALock, true) != LockType.WriteLock)
                {
                    // Someone has another lock (read or write)
                    Log($"MakeCatalogShared: Failed: Can't get writelock");
                    return false;
                }
            }

            try
            {
                if (LockFile.TestIfFileReallyExists(catalogSharedFile) == false)
                {
                    // WriteThrough asks for the file to reach the disk directly, so other machines
                    // watching the folder see the marker promptly.
                    using (FileStream sw = File.Create(catalogSharedFile, 1024, FileOptions.WriteThrough))
                    {
                        using (var writer = new StreamWriter(sw))
                        {
                            // The file stores the creator's identity. IsSharedCatalog only tests
                            // whether the file exists.
                            writer.WriteLine(LockFileContents.Create().Serialize());
                        }
                    }
                }

               Log($"MakeCatalogShared: Success");
                return true;
            }
            catch (Exception e)
            {
                Log($"MakeCatalogShared: {e.ToString()}");

                return false;
            }
            finally
            {
                if(lk != null)
                {
                    lk.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the shared file
        /// Returns false if others have a lock
        /// </summary>
        public static bool MakeCatalogWritable(string databaseFileToProtect, out string theGuyWhoHasALock)
        {
            string dbDirectory = Path.GetDirectoryName(databaseFileToProtect);
            string catalogSharedFile = Path.Combine(dbDirectory, CatalogSharedFile);
            // Already writable when no shared file exists.
            if (LockFile.TestIfFileReallyExists(catalogSharedFile) == false)
            {
                // It is already writable
                theGuyWhoHasALock = String.Empty;
                return true;
            }

            DatabaseFileLocking lk = null;

            // If we already hold the writelock, lk stays null and the caller's lock is left
            // untouched. Otherwise a temporary write lock is taken and released in finally.
            if(DoIAlreadyHaveAWriteLock(dbDirectory, out theGuyWhoHasALock) == false)
            {
                // ignoreMyOwnReadlocks lets the current user's own read locks stay in place while
                // the shared file is removed.
                if(ObtainWriteLock(dbDirectory, out lk, out theGuyWhoHasALock, true) != LockType.WriteLock)
                {
                    // Someone has another lock (read or write)
                    return false;
                }
            }

            try
            {
                if (LockFile.TestIfFileReallyExists(catalogSharedFile))
                {
                    File.Delete(catalogSharedFile);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (lk != null)
                {
                    lk.Dispose();
                }
            }
        }

        /// <summary>
        /// True only when a writelock file exists and its name and identity match ours. Read errors
        /// are swallowed and give false.
        /// </summary>
        private static bool DoIAlreadyHaveAWriteLock(string dbDirectory, out string theGuyWhoHasALock)
        {
            string lockFile = Path.Combine(dbDirectory, WriteLockFile);
            LockFileContents myContent = LockFileContents.Create();

            try
            {
                if (LockFile.TestIfFileReallyExists(lockFile) == true)
                {
                    return WasCreatedByMe(GetLockFileContents(lockFile), myContent, out theGuyWhoHasALock);
                }
            }
            catch
            {
                // Ignore
            }

            theGuyWhoHasALock = String.Empty;
            return false;
        }

        /// <summary>
        /// Returns null when the contents can't be parsed, and callers treat that null as "not
        /// ours".
        /// </summary>
        private static LockFileContents GetLockFileContents(string lockFilePath)
        {
            LockFileContents fi;
            if (LockFileContents.Deserialize(LockFile.GetLockFileContents(lockFilePath), out fi) == true)
            {
                return fi;
            }

            return null;
        }

        /// <summary>
        /// Returns at the first readable readlock owned by someone else and reports that owner's
        /// name. Our own readlocks and unreadable files are ignored.
        /// </summary>
        private static Boolean IsThereReadlocksThatIsntMine(string dbDirectory, LockFileContents myContent, out string theGuyWhoHasALock)
        {
            foreach (string file in GetExistingReadlocks(dbDirectory))
            {
                LockFileContents readLockContents = GetLockFileContents(file);
                if (readLockContents != null)
                {
                    if (!WasCreatedByMe(readLockContents, myContent, out theGuyWhoHasALock))
                    {
                        return true;
                    }
                }
            }

            theGuyWhoHasALock = String.Empty;
            return false;
        }

        /// <summary>
        /// Stops at the first delete that fails and returns false. Our readlocks that come later in
        /// the listing are then left in place.
        /// </summary>
        private static Boolean CleanUpMyOldAbandonedReadLocks(string dbDirectory, LockFileContents myContent)
        {
            foreach (string file in GetExistingReadlocks(dbDirectory))
            {
                LockFileContents fi = GetLockFileContents(file);
                string theGuyWhoHasALock;
                if (fi != null)
                {
                    if (WasCreatedByMe(fi, myContent, out theGuyWhoHasALock))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // This may happen if someone else has removed/is in the process of removing old locks
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private static IEnumerable<string> GetExistingReadlocks(string dbDirectory)
        {
            // Matches any file ending in .readlock in the database folder itself, not in
            // subfolders.
            return Directory.GetFiles(dbDirectory, "*" + ReadLockExtension, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns true if the catalog is shared by all users
        /// i.e. has no access restrictions
        /// </summary>
        public static bool IsSharedCatalog(string databaseFileToProtect)
        {
            string dbDirectory = Path.GetDirectoryName(databaseFileToProtect);
            try
            {
                return LockFile.TestIfFileReallyExists(Path.Combine(dbDirectory, CatalogSharedFile));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works on the contents that the lock attempt reported, not on a fresh read of the file. A
        /// lock that can't be parsed or belongs to someone else is never deleted.
        /// </summary>
        private static HandleExistingLockFileResult HandleExistingLockFile(LockFile.LockAttemptResult res, LockFileContents myContent, out string theGuyWhoHasTheLock)
        {
            LockFileContents fi;
            if (LockFileContents.Deserialize(res.ContentsOfExistingLockFile, out fi) == false)
            {
                theGuyWhoHasTheLock = String.Empty;
                // Someone else has locked
                return HandleExistingLockFileResult.Failed;
            }

            if (WasCreatedByMe(fi, myContent, out theGuyWhoHasTheLock) == false)
            {
                return HandleExistingLockFileResult.Failed;
            }

            // My old abandoned read lock, remove it
            try
            {
                File.Delete(res.LockFileFullPathFilename);
                theGuyWhoHasTheLock = String.Empty;
                return HandleExistingLockFileResult.LockRemoved;
            }
            catch
            {
                theGuyWhoHasTheLock = String.Empty;
                // Our own file could not be deleted. Callers accept it as a read lock held without
                // a file, or count it as already write-locked.
                return HandleExistingLockFileResult.OurLockFileButNotDeletable;
            }
        }

        /// <summary>
        /// Both the identity string and the user name must match exactly. Two processes of the same
        /// user on the same machine therefore produce identical contents and count as the same
        /// owner. A null input counts as not ours, with no name reported.
        /// </summary>
        private static bool WasCreatedByMe(LockFileContents contentsOfExistingLockFile, LockFileContents myContent, out string theGuyWhoHasTheLock)
        {
            if (contentsOfExistingLockFile == null)
            {
                theGuyWhoHasTheLock = String.Empty;
                return false;
            }

            if (myContent.UserGUID == contentsOfExistingLockFile.UserGUID &&
                myContent.UserName == contentsOfExistingLockFile.UserName)
            {
                theGuyWhoHasTheLock = String.Empty;
                return true;
            }

            // Reports the foreign owner's name, which may be null if the file had only blank
            // lines.
            theGuyWhoHasTheLock = contentsOfExistingLockFile.UserName;
            return false;
        }

    }
}
