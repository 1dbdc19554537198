/*
 * Represents one file in the core file system tree by wrapping a ShellFile and its parent
 * directory through the generic base item, and caches the file's length and last-write time.
 * LoadAdditionalAttributes reads these values from disk under the base read state lock, stores
 * them under a private data lock, and reports whether either value changed. GetComparisonArgs
 * compares the cached values of two items to decide whether extra attributes changed, then hands
 * off to the base overload. The internal wrappers give other code access to protected base
 * operations and take their state arguments as object, casting them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ALLATO.FileSystem.ShellWrappers;

namespace ALLATO.FileSystem.Core;

[System.Diagnostics.DebuggerDisplay("{DisplayName} ({IsOnline}/{Exists}) - {FileSystemPath}")]
internal class CoreFileSystemFile(ShellFile argShellFile, CoreFileSystemDirectory argParent) :
    CoreFileSystemItem<ShellFile>(argShellFile, argParent),
    ICoreFileSystemFile
{
    public string FileNameFull => Path.GetFileName(FileSystemPath);

    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FileSystemPath);

    public string Extension => Path.GetExtension(FileSystemPath);

    public long Length
    {
        get
        {
            lock (m_dataLock)
            {
                return m_length;
            }
        }
    }

    public DateTime? DateModified
    {
        get
        {
            lock (m_dataLock)
            {
                return m_dateModified;
            }
        }
    }

    /// <summary>
    /// Guards m_length and m_dateModified so the pair is read and written together; the public
    /// getters, LoadAdditionalAttributes and GetComparisonArgs all take this lock.
    /// </summary>
    private readonly object m_dataLock = new();

    private long m_length;

    private DateTime? m_dateModified;

    protected override ItemUsageItemInvalidatedEventArgs GetInvalidationArgs(CoreFileSystemItem<ShellFile> argReplacement, HashSet<StateChangedEventArgs> argSToIgnore)
    {
        // Only a CoreFileSystemFile replacement is accepted; null or any other type is logged and
        // yields null event args.
        if (argReplacement == null || argReplacement is not CoreFileSystemFile)
        {
            FileSystemLog.LogLineAndDebugFail("ERROR : Invalid replacement item given for invalidation args...");
            return null;
        }

        return new ItemUsageItemInvalidatedEventArgsImpl((CoreFileSystemFile)argReplacement, argSToIgnore);
    }

    protected override bool LoadAdditionalAttributes(bool argItemExists)
    {
        using (CreateDisposableStateLockRead())
        {
            // An invalid item keeps its cached values and reports no change.
            if (!IsValid)
            {
                return false;
            }

            long length = 0;
            DateTime? dateModified = null;

            try
            {
                // A missing item ends with length 0 and a null date, so a deleted 100-byte file
                // reports a change from 100 to 0.
                if (argItemExists)
                {
                    var fileInfo = new FileInfo(FileSystemPath);

                    try
                    {
                        dateModified = fileInfo.LastWriteTime;
                    }
                    catch
                    {
                        // An unreadable timestamp is replaced with the current time, so the file
                        // still has a date.
                        FileSystemLog.LogLine(
                            "WARNING : Failed to get file date modified parameter, replacing with current time ({0})",
                            FileSystemPath);
                        dateModified = DateTime.Now;
                    }

                    try
                    {
                        length = fileInfo.Length;
                    }
                    catch (FileNotFoundException)
                    {
                        // Only FileNotFoundException is handled here; other failures reach the
                        // outer catch, which logs the error and keeps whatever values were set so
                        // far, with length left at 0.
                        FileSystemLog.LogLine(
                            "WARNING : Failed to get file length parameter, replacing with 0 ({0})",
                            FileSystemPath);
                        length = 0;
                    }
                }
                else
                {
                    length = 0;
                }
            }
            catch (Exception ex)
            {
                FileSystemLog.LogLineAndDebugFail(
                    "ERROR: Failed to load file attributes for {0} ({1}) - {2} : {3}",
                    FileSystemPath,
                    DisplayName,
                    ex,
                    ex.Message);
            }

            bool hitchanged;
            lock (m_dataLock)
            {
                // Comparing and storing both values inside one lock means readers never see a new
                // length paired with an old date. For example, an unchanged length with a new
                // write time still returns true.
                hitchanged = length != m_length;
                m_length = length;
                hitchanged |= dateModified != m_dateModified;
                m_dateModified = dateModified;
            }

            return hitchanged;
        }
    }

    internal void InternalUseOnlyExposedUpdateShellItem(ShellFile argNewItem, bool argExpectedRename, bool argExpectedPathChange)
    {
        UpdateShellItem(argNewItem, argExpectedRename, argExpectedPathChange);
    }

    internal object InternalUseOnlyExposedRefreshCore(bool argLoadNames, bool argLoadAttributes, DateTime? argRequestTime, bool suppressNotifications)
    {
        // Runs the base refresh with no cancellation and passes its result back as it is.
        return RefreshItemCore(
            argLoadNames,
            argLoadAttributes,
            CancellationToken.None,
            argRequestTime,
            suppressNotifications);
    }

    internal void InternalUseOnlyExposedInvalidate(CoreFileSystemFile argReplacement, object argSToIgnore)
    {
        // The state set arrives as object and is cast back; a non-null value of another type
        // throws InvalidCastException.
        Invalidate(argReplacement, (HashSet<StateChangedEventArgs>)argSToIgnore);
    }

    internal void InternalUseOnlyExposedFireItemChanged(object argS)
    {
        FireItemChanged((StateChangedEventArgs)argS);
    }

    public static IFileSystemInfoNotificationEventArgs GetComparisonArgs(CoreFileSystemFile argOldItem, CoreFileSystemFile argNewItem)
    {
        var additionalChanged = false;
        // When both items are null nothing has changed, and when exactly one is null that counts
        // as a change.
        if (argOldItem != null || argNewItem != null)
        {
            if (argOldItem == null || argNewItem == null)
            {
                additionalChanged = true;
            }
            else
            {
                DateTime? lastDateModified;
                long lastLength;
                // The old item's values are copied and its lock released before the new item's
                // lock is taken, so the two locks are never held at the same time.
                lock (argOldItem.m_dataLock)
                {
                    lastDateModified = argOldItem.m_dateModified;
                    lastLength = argOldItem.m_length;
                }

                lock (argNewItem.m_dataLock)
                {
                    // For example, an old length of 100 and a new length of 120 makes this true
                    // even when the dates match.
                    additionalChanged = argNewItem.m_dateModified != lastDateModified ||
                                        argNewItem.m_length != lastLength;
                }
            }
        }

        return GetComparisonArgs(argOldItem, argNewItem, additionalChanged);
    }
}
