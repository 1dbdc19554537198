/*
 * Groups file-system operations for one job into a transaction made of a single master item plus
 * an ordered list of side items, or marks it as an empty transaction that holds none. Callers add
 * items through AddItem and then enumerate them, with the master placed before or after the side
 * items depending on MasterItemOperationFirst. Progress comes from counting skipped or finished
 * items. Each executed operation is recorded both here and on the owning job. The state lock
 * guards the master item and the side list. Completion markers are increment-only counters that
 * are read as flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.FileSystem
{
    internal class FileSystemTransaction : IEnumerable<FileSystemAtomicOperation>
    {
        private object mStateLock = new object();
        private readonly object mTag;
        private bool m_performSilent;
        /// <summary>
        /// Set only by the two-argument constructor; once true, AddItem and the MasterItem setter
        /// throw instead of accepting items.
        /// </summary>
        private readonly bool m_isEmptyTransaciton;
        /// <summary>
        /// Only whether this is above zero is ever tested, so marking an empty transaction complete
        /// more than once has the same effect as marking it once.
        /// </summary>
        private int m_forceMarkedAsCompleteCount;
        private FileSystemAtomicOperation mMasterItem;
        /// <summary>
        /// Each entry pairs an operation with its success flag, kept in the order
        /// AddExecutedOperation was called.
        /// </summary>
        private readonly List<KeyValuePair<IFileSystemAtomicOperation, bool>> mExecutedOperations = new List<KeyValuePair<IFileSystemAtomicOperation, bool>>();

        public FileSystemTransaction(FileSystemJob owner, bool masterItemOperationFirst, object tag, bool argPerformSilent)
        {
            MasterItemOperationFirst = masterItemOperationFirst;
            m_performSilent = argPerformSilent;
            Job = owner;
            mTag = tag;
        }

        /// <summary>
        /// Empty-transaction constructor: MasterItemOperationFirst and the silent flag keep their
        /// default of false.
        /// </summary>
        public FileSystemTransaction(FileSystemJob owner, object tag)
        {
            Job = owner;
            m_isEmptyTransaciton = true;
            mTag = tag;
        }

        /// <summary>
        /// Once this has been called, OperationProgress reports 100 for an empty transaction
        /// instead of 0.
        /// </summary>
        public void MarkEmptyTransactionAsCompleted()
        {
            Interlocked.Increment(ref m_forceMarkedAsCompleteCount);
        }

        public bool IsEmptyTransaction
        {
            get
            {
                return m_isEmptyTransaciton;
            }
        }

        public bool PreformSilent
        {
            get
            {
                return m_performSilent;
            }
        }

        public FileSystemJob Job { get; private set; }

        public bool MasterItemOperationFirst { get; private set; }

        public FileSystemAtomicOperation MasterItem
        {
            get
            {
                lock (mStateLock)
                {
                    return mMasterItem;
                }
            }
            // Throws on an empty transaction before taking the lock. An existing master is still
            // replaced after the warning is logged.
            private set
            {
                if (IsEmptyTransaction)
                {
                    throw new InvalidOperationException("This is an EMPTY TRANSACTION!");
                }

                lock (mStateLock)
                {
                    if (mMasterItem != null)
                    {
                        FileSystemLog.LogLineAndDebugFail("WARNING: Replacing master item in the file system operation.");
                    }
                    mMasterItem = value;
                }
            }
        }

        public FileSystemAtomicOperation[] SideItems
        {
            get
            {
                lock (mStateLock)
                {
                    // Returns a copy so callers can iterate without holding the lock. Returns an
                    // empty array when no side item was ever added.
                    return SideItemsList != null ? SideItemsList.ToArray() : new FileSystemAtomicOperation[0];
                }
            }
        }

        private List<FileSystemAtomicOperation> SideItemsList { get; set; }

        public bool IsCancelled
        {
            get { return Job.IsCancelled; }
        }

        /// <summary>
        /// Never throws to the caller: a failure while building the operation, or the
        /// empty-transaction check, is logged and turned into a false return.
        /// </summary>
        public bool AddItem(OperationType operation, string sourceFullPath, string destinationFullPath, bool masterItem = false, bool ignoreOnFailure = false, int maxRetryCount = 2)
        {
            try
            {
                if (IsEmptyTransaction)
                {
                    throw new InvalidOperationException("This is an EMPTY TRANSACTION!");
                }

                var myItem = new FileSystemAtomicOperation(this, operation, sourceFullPath, destinationFullPath, ignoreOnFailure, maxRetryCount);
                lock (mStateLock)
                {
                    if (masterItem)
                    {
                        // The MasterItem setter takes mStateLock again; C# lock is reentrant on
                        // the same thread, so this does not block.
                        MasterItem = myItem;
                    }
                    else
                    {
                        if (SideItemsList == null)
                        {
                            SideItemsList = new List<FileSystemAtomicOperation>();
                        }
                        SideItemsList.Add(myItem);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                FileSystemLog.LogLine("ERROR: Failed to add new file system operation : {0} - {1}", ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Example: a finished master plus three side items, one of them skipped, gives totalCount
        /// 4 and completedCount 2, so the result is 50. With no items at all, the result is 100.
        /// </summary>
        public int OperationProgress
        {
            get
            {
                if (IsEmptyTransaction)
                {
                    if (m_forceMarkedAsCompleteCount > 0)
                    {
                        return 100;
                    }
                    return 0;
                }

                int totalCount = 0;
                int completedCount = 0;

                if (MasterItem != null)
                {
                    totalCount++;
                    if (MasterItem.Skip || MasterItem.Finished)
                    {
                        completedCount++;
                    }
                }

                if (SideItemsList != null)
                {
                    totalCount += SideItemsList.Count;
                    foreach (FileSystemAtomicOperation item in SideItemsList)
                    {
                        // Null entries were already counted in the total, so they are subtracted
                        // to leave them out of the percentage.
                        if (item == null)
                        {
                            totalCount--;
                            continue;
                        }
                        if (item.Skip || item.Finished)
                        {
                            completedCount++;
                        }
                    }
                }

                if (totalCount > 0)
                {
                    // Float division followed by Math.Round: 1 of 3 gives 33.3, which rounds to
                    // 33, and 2 of 3 gives 66.7, which rounds to 67.
                    return (int)Math.Round((float)completedCount / (float)totalCount * 100f);
                }

                return 100;
            }
        }

        public object Tag
        {
            get { return mTag; }
        }

        public IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> CompletedAtomicOperations { get { return mExecutedOperations; } }

        /// <summary>
        /// The job receives the entry first, and then the local list that CompletedAtomicOperations
        /// exposes.
        /// </summary>
        public void AddExecutedOperation(IFileSystemAtomicOperation operation, bool suceeded)
        {
            var item = new KeyValuePair<IFileSystemAtomicOperation, bool>(operation, suceeded);

            Job.AddExecutedOperation(item);
            mExecutedOperations.Add(item);
        }

        /// <summary>
        /// Side items come out in insertion order. MasterItemOperationFirst decides whether
        /// MasterItem is yielded before them or after them.
        /// </summary>
        public IEnumerator<FileSystemAtomicOperation> GetEnumerator()
        {
            if (MasterItemOperationFirst)
            {
                yield return MasterItem;
            }
            if (SideItemsList != null)
            {
                foreach (FileSystemAtomicOperation side in SideItemsList)
                {
                    yield return side;
                }
            }
            if (!MasterItemOperationFirst)
            {
                yield return MasterItem;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Same increment-only flag pattern as the empty-transaction counter;
        /// WasMarkedNotifyCompleted turns true after the first MarkNotifyCompleted call.
        /// </summary>
        private int m_completeNotificationSent;
        public bool WasMarkedNotifyCompleted
        {
            get
            {
                return (m_completeNotificationSent > 0);
            }
        }

        public IDisposable LockTag { get; set; }

        public void MarkNotifyCompleted()
        {
            Interlocked.Increment(ref m_completeNotificationSent);
        }
    }
}
