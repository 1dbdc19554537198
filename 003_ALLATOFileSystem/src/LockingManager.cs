/*
 * Tracks item locks per path in an in-memory tree and answers queries about the combined lock
 * state of an item, its ancestors and its descendants. LockItems normalizes each path, finds or
 * builds its tree entry while holding the outer monitor and the write lock, and adds per-flag
 * reference counts. It returns a token whose Dispose subtracts exactly those counts and prunes
 * entries left empty. Queries take only the read lock and either walk the tree from the root or
 * jump to an entry through the path lookup table. Changes to an entry's visible flags bump a
 * counter and signal a background thread, which raises LocksChanged outside all locks.
 */
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Threading;
using ALLATO.Framework.UserAnalytics;
using ALLATO.FileSystem.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ALLATO.FileSystem
{
    /// <summary>
    /// Owns the lock tree, its lookup table and the notification thread; Instance supplies one
    /// shared object and Create makes independent ones.
    /// </summary>
    internal class LockingManager
    {
        #region Singleton instance

        // Protect singleton instance initialization with object lock
        private static readonly object mInstanceLock = new object();
        /// <summary>
        /// Created lazily by Instance under mInstanceLock; CleanUp stops its thread but leaves the
        /// reference in place.
        /// </summary>
        private static LockingManager mInstance = null;
        /// <summary>
        /// Set once by CleanUp and never cleared; afterwards Instance logs an error and fails a
        /// debug check on every access, and if no instance exists yet it creates one without a
        /// notification thread.
        /// </summary>
        private static bool m_isInstanceTerminated = false;

        #endregion


        #region Private implementation fields

        /// <summary>
        /// Maps a normalized full path (see PrepareId) to its tree entry. Every non-root entry
        /// registers itself here on creation, including intermediate folders created only to reach
        /// a locked item, and is removed when pruned, so lookups also find unlocked ancestors.
        /// </summary>
        private readonly Dictionary<string, LockCacheEntry> DirectLockEntryLUT = new Dictionary<string, LockCacheEntry>();
        /// <summary>
        /// Has a null path, is never locked or registered in the lookup table, and stops both
        /// pruning and the upward cascade of RemoveChild.
        /// </summary>
        private readonly LockCacheEntry m_rootEntry;
        /// <summary>
        /// The read lock guards queries and the write lock guards every change to entries and
        /// counters. The same object is also the monitor behind CacheStateWriteLockOuter, which
        /// serializes whole lock and release batches.
        /// </summary>
        private readonly IReadWriteLockable CacheStateLockRWInner = LockFactory.DefaultInstance.CreateReadWriteLock();

        private readonly Thread m_lockChangedNotificationThread = null;
        /// <summary>
        /// Set by NotifyStateChanged, then waited on and reset by the dispatcher thread; it only
        /// wakes the thread, while m_sendNotificationRequestCount says whether there is anything to
        /// send.
        /// </summary>
        private readonly ManualResetEventSlim m_lockNotificationSendEvent = new ManualResetEventSlim(false);
        private readonly CancellationTokenSource m_terminateThreadCancellationToken = new CancellationTokenSource();
        private readonly bool m_threadingInitialized;

        /// <summary>
        /// Counts NotifyStateChanged calls since the dispatcher last checked; it is touched only
        /// through Interlocked because callers run on arbitrary threads.
        /// </summary>
        private int m_sendNotificationRequestCount = 0;

        #endregion

        #region C'tor

        /// <summary>
        /// The root entry needs this instance as its owner. Without threading no dispatcher exists,
        /// so NotifyStateChanged still sets the event but LocksChanged is never raised, and
        /// Terminate does nothing.
        /// </summary>
        private LockingManager(bool initializeThreading)
        {
            m_rootEntry = new LockCacheEntry(this);

            m_threadingInitialized = initializeThreading;
            
            // Start worker threads only if we want threading
            if (initializeThreading)
            {
                // A background thread does not keep the process alive, so an instance that is
                // never cleaned up cannot block shutdown.
                m_lockChangedNotificationThread = new Thread(SendNotificationsThreadFunction)
                {
                    Name = "[File System] Locking Manager Dispatcher",
                    IsBackground = true
                };
                m_lockChangedNotificationThread.Start();
            }
        }

        #endregion

        /// <summary>
        /// Returns a new instance outside the singleton, with its own tree and optional dispatcher;
        /// CleanUp only terminates the shared instance, so it does not touch these.
        /// </summary>
        public static LockingManager Create(bool initializeThreading)
        {
            return new LockingManager(initializeThreading);
        }

        public static LockingManager Instance
        {
            // Creation happens under mInstanceLock, so concurrent first accesses build a single
            // instance. The threading argument is the negated termination flag, so an instance
            // first created after CleanUp has no dispatcher thread.
            get
            {
                lock (mInstanceLock)
                {
                    if (m_isInstanceTerminated)
                    {
                        FileSystemLog.LogLineAndDebugFail("ERROR : Accessing locking manager instance after termination.");
                    }
                    if (mInstance == null)
                    {
                        mInstance = new LockingManager(!m_isInstanceTerminated);
                    }
                }
                return mInstance;
            }
        }

        #region ILockable

        /// <summary>
        /// Returns the read-write lock object itself for use with the C# lock statement, so batches
        /// hold a plain Monitor on it in addition to the read-write lock. Monitor is reentrant,
        /// which lets AcquireLock and ReleaseLocks lock it again while LockItems already holds it.
        /// </summary>
        private object CacheStateWriteLockOuter
        {
            get { return CacheStateLockRWInner; }
        }

        #endregion

        #region ILockChangedNotifier implementation

        /// <summary>
        /// Raised only on the dispatcher thread, never on the thread that changed the locks, and
        /// several quick changes can produce a single event.
        /// </summary>
        public event EventHandler LocksChanged;

        #endregion

        /// <summary>
        /// Its body runs at most once because the flag is checked and set under mInstanceLock; the
        /// flag is set even when the shared instance was never created.
        /// </summary>
        public static void CleanUp()
        {
            lock (mInstanceLock)
            {
                if (m_isInstanceTerminated) return;

                m_isInstanceTerminated = true;

                var instance = mInstance;
                if (instance == null)
                {
                    return;
                }

                instance.Terminate();
            }
        }

        /// <summary>
        /// Cancelling the token makes the dispatcher's Wait throw and end its loop; Join then
        /// blocks until that thread exits, so no LocksChanged event fires after this returns.
        /// </summary>
        private void Terminate()
        {
            if (!m_threadingInitialized) return;

            m_terminateThreadCancellationToken.Cancel();

            m_lockChangedNotificationThread.Join();
        }

        /// <summary>
        /// Dispatcher loop: sleep until signalled, clear the signal, then raise LocksChanged only
        /// if at least one request arrived. Example: three NotifyStateChanged calls before the
        /// thread wakes leave the count at 3; the thread swaps it to 0 and raises the event once.
        /// </summary>
        private void SendNotificationsThreadFunction()
        {
            FileSystemLog.LogLine("INFO : Starting thread : {0}", Thread.CurrentThread.Name);

            try
            {
                while (true)
                {
                    // Throws OperationCanceledException once Terminate cancels the token, and the
                    // outer catch swallows it to leave the loop.
                    m_lockNotificationSendEvent.Wait(m_terminateThreadCancellationToken.Token);
                    // Resetting before the swap means a request that arrives after the swap sets
                    // the event again and is handled on the next pass; one that arrives between
                    // Reset and the swap is consumed now, and its later Set only causes an empty
                    // wake-up.
                    m_lockNotificationSendEvent.Reset();

                    // Exchange sendNotificationRequestCount with 0, if it was more than one send notification. We do this to make sure to not repeatedly raise event too often.
                    if (Interlocked.Exchange(ref m_sendNotificationRequestCount, 0) > 0)
                    {
                        // A handler exception is logged and tracked instead of propagating, so a
                        // failing subscriber cannot end the dispatcher thread.
                        try
                        {
                            LocksChanged.RaiseEvent(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            FileSystemLog.LogLine("ERROR : Exception while dispatching Locking state changed notification. {0} : {1}", ex, ex.Message);
                            UserAnalyticsMonitor.TrackException(false, ex, "Dispatching Locking State changed notification");
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            FileSystemLog.LogLine("INFO : Terminating thread : {0}", Thread.CurrentThread.Name);
        }

        #region Lock handling

        /// <summary>
        /// Returned by LockItems; records exactly which flags were added to which entries, so
        /// Dispose subtracts those counts and nothing else.
        /// </summary>
        private class ItemsLockToken : IDisposable
        {
            /// <summary>
            /// A default value has IsInitialized false, which ReleaseLocks uses to skip slots that
            /// were already released or never filled.
            /// </summary>
            public struct LockDetails
            {
                public readonly bool IsInitialized;
                public readonly LockCacheEntry Entry;
                public readonly ItemLockType LockType;

                public LockDetails(ItemLockType lockType, LockCacheEntry entry)
                {
                    LockType = lockType;
                    Entry = entry;
                    IsInitialized = true;
                }
            }


            private readonly LockDetails[] m_locks = null;
            private readonly LockingManager m_owner = null;

            /// <summary>
            /// Dispose increments this atomically, so only the first of any number of repeated or
            /// concurrent Dispose calls releases the locks.
            /// </summary>
            private int m_disposedCount = 0;

            public ItemsLockToken(LockingManager owner, LockDetails[] lockDetails)
            {
                m_owner = owner;
                m_locks = lockDetails;
            }
            ~ItemsLockToken()
            {
            }

            public void Dispose()
            {
                if (Interlocked.Increment(ref m_disposedCount) > 1) return;

                GC.SuppressFinalize(this);
                m_owner.ReleaseLocks(m_locks);
            }
        }

        /// <summary>
        /// Use this method to add one or more locks for a given set of items which are retrieved from <paramref name="locksToAdd"/>.
        /// <para>If locks are released later automatically or explicitly after invocation of this method is up to the user of this method.</para>
        /// </summary>
        /// <param name="locksToAdd"></param>
        /// <returns></returns>
        public IDisposable LockItems(IEnumerable<KeyValuePair<ItemLockType, IEnumerable<string>>> locksToAdd)
        {
            bool changed = false;
            List<ItemsLockToken.LockDetails> affectedEntries = null;
            // Holding the monitor for the whole batch stops other lock or release batches from
            // interleaving; readers can still run between items because AcquireLock takes the
            // write lock per item.
            lock (CacheStateWriteLockOuter)
            {
                foreach (var lockData in locksToAdd)
                {
                    // changed and affectedEntries accumulate across all groups, so one token
                    // releases every group; if a group throws, AcquireLock undoes every entry
                    // gathered so far, including those from earlier groups.
                    AcquireLock(lockData.Value, lockData.Key, ref changed, ref affectedEntries);
                }
            }

            // Signalled after the monitor is released, and only when some entry gained a flag it
            // lacked before.
            if (changed)
                NotifyStateChanged();

            // Null is returned when nothing was locked, for example when every group's type is
            // None apart from the User bit; a using statement accepts null, but callers that call
            // Dispose directly must check for it.
            if (affectedEntries != null && affectedEntries.Count > 0)
            {
                return new ItemsLockToken(this, affectedEntries.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Use this method to add a lock for a given set of items.
        /// <para>If locks are released later automatically or explicitly after invocation of this method is up to the user of this method.</para>
        /// </summary>
        /// <param name="type"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public IDisposable LockItems(ItemLockType type, params string[] items)
        {
            bool changed = false;
            List<ItemsLockToken.LockDetails> affectedEntries = null;
            // Same sequence as the batch overload, but for a single lock type; an empty items
            // array yields null.
            lock (CacheStateWriteLockOuter)
            {
                AcquireLock(items, type, ref changed, ref affectedEntries);
            }

            if (changed)
                NotifyStateChanged();

            if (affectedEntries != null && affectedEntries.Count > 0)
            {
                return new ItemsLockToken(this, affectedEntries.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Releases locks gotten from LockItems method. This is usually done by calling Dispose on the result of LockItems.
        /// </summary>
        /// <param name="locks"></param>
        private void ReleaseLocks(ItemsLockToken.LockDetails[] locks)
        {
            // Null or empty arrays return before taking any lock.
            if(locks == null || locks.Length == 0) return;

            bool changed = false;

            lock (CacheStateWriteLockOuter)
            {
                for (var i = 0; i < locks.Length; i++)
                {
			        // If lock was not initialized because we didn't acquire any locks to some entries then entry can be NULL
                    if (!locks[i].IsInitialized || locks[i].Entry == null) continue;

                    // Flags are sampled before removal only until the first change is found; after
                    // that the comparison is skipped because the result is already decided.
                    var lockTypeBefore = ItemLockType.None;
                    if (!changed)
                    {
                        lockTypeBefore = locks[i].Entry.LockType;
                    }
                    // The write lock is taken per entry, so queries may see a partly released
                    // batch. RemoveLock may prune the entry and its empty ancestors from the tree.
                    using (CacheStateLockRWInner.LockDisposable(LockType.Write))
                    {
                        locks[i].Entry.RemoveLock(locks[i].LockType);
                    }
                    if (!changed && lockTypeBefore != locks[i].Entry.LockType) changed = true;
                    // Clearing the slot to default makes a repeated release of the same array skip
                    // it.
                    locks[i] = default(ItemsLockToken.LockDetails);
                }
            }
            if (changed)
                NotifyStateChanged();
        }

        #region Cache Handling

        /// <summary>
        /// Node of the lock tree. Path holds the full normalized prefix up to this level, not a
        /// single name, and children are keyed by that full prefix. A node stays in the tree while
        /// it holds a lock or has any child.
        /// </summary>
        private class LockCacheEntry
        {
            private readonly LockingManager m_owner = null;
            private readonly LockCacheEntry m_parent = null;
            private readonly string m_path = null;
            /// <summary>
            /// Keyed by the child's full path; with a backslash separator, entry C:\A holds child
            /// C:\A\B under the key C:\A\B.
            /// </summary>
            private readonly Dictionary<string, LockCacheEntry> m_children = new Dictionary<string, LockCacheEntry>();
            /// <summary>
            /// Null until the first lock, and set back to null by RemoveLock once no flag other
            /// than User remains.
            /// </summary>
            private LockCounter m_lockCounter = null;

            /// <summary>
            /// Registering in the owner's lookup table here makes every created node, intermediate
            /// or not, findable by its path at once; the caller must hold the write lock.
            /// </summary>
            private LockCacheEntry(LockingManager owner, LockCacheEntry parent, string path) : this(owner)
            {
                m_path = path;
                m_parent = parent;
                if (m_path != null)
                {
                    m_owner.DirectLockEntryLUT[m_path] = this;
                }
            }

            /// <summary>
            /// Used directly only for the root: path and parent stay null and nothing is
            /// registered.
            /// </summary>
            public LockCacheEntry(LockingManager owner)
            {
                m_owner = owner;
                m_parent = null;
            }

            /// <summary>
            /// None when no counter exists, which covers the root and unlocked intermediate nodes.
            /// </summary>
            public ItemLockType LockType => m_lockCounter?.CurrentLockType ?? ItemLockType.None;
            public LockCacheEntry Parent => m_parent;
            public string Path => m_path;

            /// <summary>
            /// The caller must hold the write lock, as asserted; a combined type such as Read|Write
            /// adds one count to each flag.
            /// </summary>
            public void AddLock(ItemLockType type)
            {
                // Don't add lock for root entry - there is no actual item with such path
                if (m_path == null) return;

                m_lockCounter = m_lockCounter ?? new LockCounter();

                System.Diagnostics.Debug.Assert(m_owner.CacheStateLockRWInner.HasWriteLock);

                m_lockCounter.AddLock(type);
            }

            /// <summary>
            /// Removes one count for each flag in type. If nothing but the User bit remains, the
            /// counter is dropped and a childless node is unregistered and detached, which may
            /// cascade upward through RemoveChild.
            /// </summary>
            public void RemoveLock(ItemLockType type)
            {
                System.Diagnostics.Debug.Assert(m_owner.CacheStateLockRWInner.HasWriteLock);

                if (m_lockCounter != null)
                {
                    m_lockCounter.RemoveLock(type);
                    // Any flag that remains keeps both the counter and the node.
                    if (!LockingManager.AreLockFlagsEquivalent(m_lockCounter.CurrentLockType, ItemLockType.None)) return;
                }
                m_lockCounter = null;

                // Only remove entries which have no children (leaves) since there is no need to keep cache entries with no locks and no children
                if (m_children.Count > 0 || m_path == null) return;

                m_owner.DirectLockEntryLUT.Remove(m_path);

                if (m_parent != null)
                {
                    // The parent then decides for itself whether it is now empty and should go
                    // too.
                    m_parent.RemoveChild(this);
                }
            }

            /// <summary>
            /// Called by a child that pruned itself; walks upward removing every ancestor that now
            /// has no children and no locks, stopping at the root or at the first ancestor still
            /// needed.
            /// </summary>
            private void RemoveChild(LockCacheEntry entry)
            {
                System.Diagnostics.Debug.Assert(m_owner.CacheStateLockRWInner.HasWriteLock);

                m_children.Remove(entry.Path);

                // The root is never removed.
                if (m_path == null && m_parent == null) return;

                if (m_children.Count > 0) return;
                
                if (m_lockCounter != null &&
                    !LockingManager.AreLockFlagsEquivalent(m_lockCounter.CurrentLockType, ItemLockType.None)
                    )
                    return;

                m_owner.DirectLockEntryLUT.Remove(m_path);
                if (m_parent != null)
                {
                    m_parent.RemoveChild(this);
                }
            }

            /// <summary>
            /// With createNewIfNotFound false this is a pure read, which queries rely on under the
            /// read lock; creating needs the write lock because it changes the children and the
            /// lookup table.
            /// </summary>
            public LockCacheEntry GetChild(string path, bool createNewIfNotFound)
            {
                LockCacheEntry result;
                if (m_children.TryGetValue(path, out result))
                {
                    return result;
                }
                if(!createNewIfNotFound) return null;

                result = new LockCacheEntry(m_owner, this, path);
                m_children[path] = result;

                return result;
            }

            /// <summary>
            /// OR of the flags of every descendant at any depth, gathered by recursion; None for a
            /// leaf.
            /// </summary>
            public ItemLockType GetChildrenLocks()
            {
                ItemLockType result = ItemLockType.None;
                foreach (var child in this.m_children.Values)
                {
                    result |= child.LockType;
                    result |= child.GetChildrenLocks();
                }

                return result;
            }

            /// <summary>
            /// Depth-first search that returns at the first descendant sharing any flag with type,
            /// so it can stop well before GetChildrenLocks would finish.
            /// </summary>
            public bool HasAnyChildOneOrMoreLocksOfType(ItemLockType type)
            {
                foreach (var child in this.m_children.Values)
                {
                    if ((child.LockType & type) != 0) return true;
                    if (child.HasAnyChildOneOrMoreLocksOfType(type)) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Keeps user-requested and internal locks in separate counters, so releasing one kind
        /// cannot cancel counts of the other.
        /// </summary>
        private class LockCounter
        {
            public LockCounter()
            {
                UserLocks = new LockReferenceCount();
                InternalLocks = new LockReferenceCount();
            }

            private LockReferenceCount UserLocks { get; set; }
            private LockReferenceCount InternalLocks { get; set; }

            /// <summary>
            /// Example: an internal Write plus a user Read (requested as Read|User) gives
            /// Write|Read|User; with only internal locks held, the User bit never appears.
            /// </summary>
            public ItemLockType CurrentLockType
            {
                get
                {
                    var internalLocks = InternalLocks.CurrentLockType;
                    var userLocks = UserLocks.CurrentLockType;

                    if (userLocks != ItemLockType.None)
                    {
                        internalLocks |= userLocks | ItemLockType.User;
                    }

                    return internalLocks;
                }
            }

            /// <summary>
            /// A type containing the User bit goes entirely to the user counter; the User bit
            /// itself is not counted because LockReferenceCount has no field for it.
            /// </summary>
            public void AddLock(ItemLockType lockType)
            {
                if ((lockType & ItemLockType.User) == ItemLockType.User)
                {
                    UserLocks.AddLock(lockType);
                }
                else
                {
                    InternalLocks.AddLock(lockType);
                }
            }

            /// <summary>
            /// Routed by the same User-bit rule as AddLock, so a release must carry the same User
            /// bit as the acquire it matches.
            /// </summary>
            public void RemoveLock(ItemLockType lockType)
            {
                if ((lockType & ItemLockType.User) == ItemLockType.User)
                {
                    UserLocks.RemoveLock(lockType);
                }
                else
                {
                    InternalLocks.RemoveLock(lockType);
                }
            }

            /// <summary>
            /// One reference count per lock flag; a flag is reported as held while its count is
            /// above zero.
            /// </summary>
            private class LockReferenceCount
            {
                private ushort mDelete;
                private ushort mMoveSource;
                private ushort mMoveDestination;
                private ushort mCopySource;
                private ushort mCopyDestination;
                private ushort mRenameSource;
                private ushort mRenameDestination;
                private ushort mCompositing;
                private ushort mWrite;
                private ushort mRead;

                public ItemLockType CurrentLockType
                {
                    get
                    {
                        ItemLockType flags = ItemLockType.None;
                        if (mDelete > 0) flags |= ItemLockType.Delete;
                        if (mMoveSource > 0) flags |= ItemLockType.MoveSource;
                        if (mMoveDestination > 0) flags |= ItemLockType.MoveDestination;
                        if (mCopySource > 0) flags |= ItemLockType.CopySource;
                        if (mCopyDestination > 0) flags |= ItemLockType.CopyDestination;
                        if (mRenameSource > 0) flags |= ItemLockType.RenameSource;
                        if (mRenameDestination > 0) flags |= ItemLockType.RenameDestination;
                        if (mCompositing > 0) flags |= ItemLockType.Compositing;
                        if (mWrite > 0) flags |= ItemLockType.Write;
                        if (mRead > 0) flags |= ItemLockType.Read;
                        return flags;
                    }
                }

                /// <summary>
                /// Each flag in a composite type is counted separately, so taking Read|Write twice
                /// gives mRead 2 and mWrite 2.
                /// </summary>
                public void AddLock(ItemLockType lockType)
                {
                    if ((lockType & ItemLockType.Delete) == ItemLockType.Delete) mDelete++;
                    if ((lockType & ItemLockType.MoveSource) == ItemLockType.MoveSource) mMoveSource++;
                    if ((lockType & ItemLockType.MoveDestination) == ItemLockType.MoveDestination) mMoveDestination++;
                    if ((lockType & ItemLockType.CopySource) == ItemLockType.CopySource) mCopySource++;
                    if ((lockType & ItemLockType.CopyDestination) == ItemLockType.CopyDestination) mCopyDestination++;
                    if ((lockType & ItemLockType.RenameSource) == ItemLockType.RenameSource) mRenameSource++;
                    if ((lockType & ItemLockType.RenameDestination) == ItemLockType.RenameDestination) mRenameDestination++;
                    if ((lockType & ItemLockType.Compositing) == ItemLockType.Compositing) mCompositing++;
                    if ((lockType & ItemLockType.Write) == ItemLockType.Write) mWrite++;
                    if ((lockType & ItemLockType.Read) == ItemLockType.Read) mRead++;
                }

                /// <summary>
                /// Counts already at zero stay at zero, so releasing a flag that was never added
                /// has no effect.
                /// </summary>
                public void RemoveLock(ItemLockType lockType)
                {
                    if (mDelete > 0 && (lockType & ItemLockType.Delete) == ItemLockType.Delete)
                        mDelete--;
                    if (mMoveSource > 0 && (lockType & ItemLockType.MoveSource) == ItemLockType.MoveSource)
                        mMoveSource--;
                    if (mMoveDestination > 0 && (lockType & ItemLockType.MoveDestination) == ItemLockType.MoveDestination)
                        mMoveDestination--;
                    if (mCopySource > 0 && (lockType & ItemLockType.CopySource) == ItemLockType.CopySource)
                        mCopySource--;
                    if (mCopyDestination > 0 && (lockType & ItemLockType.CopyDestination) == ItemLockType.CopyDestination)
                        mCopyDestination--;
                    if (mRenameSource > 0 && (lockType & ItemLockType.RenameSource) == ItemLockType.RenameSource)
                        mRenameSource--;
                    if (mRenameDestination > 0 && (lockType & ItemLockType.RenameDestination) == ItemLockType.RenameDestination)
                        mRenameDestination--;
                    if (mCompositing > 0 && (lockType & ItemLockType.Compositing) == ItemLockType.Compositing)
                        mCompositing--;
                    if (mWrite > 0 && (lockType & ItemLockType.Write) == ItemLockType.Write)
                        mWrite--;
                    if (mRead > 0 && (lockType & ItemLockType.Read) == ItemLockType.Read)
                        mRead--;
                }
            }
        }

        #endregion

        #endregion


        #region Notification

        /// <summary>
        /// Signals to send notification that cache state changed - decouples sending notification from locks.
        /// </summary>
        private void NotifyStateChanged()
        {
            // The increment comes before Set, so it is already visible when the dispatcher wakes
            // for this signal.
            Interlocked.Increment(ref m_sendNotificationRequestCount);
            m_lockNotificationSendEvent.Set();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Compares with the User bit masked off: Read|User and Read are equivalent, and User alone
        /// counts as None.
        /// </summary>
        public static bool AreLockFlagsEquivalent(ItemLockType type1, ItemLockType type2)
        {
            // Discard User type flag and check for equality
            return ((ushort)type1 & ~((ushort)ItemLockType.User)) == ((ushort)type2 & ~((ushort)ItemLockType.User));
        }

        /// <summary>
        /// Returns the union of lock flags in the requested scope, under the read lock. Parent
        /// walks from the root through every ancestor; Direct and Child without Parent jump to the
        /// entry through the lookup table. An unknown path gives None, or under Parent only the
        /// ancestor flags found before the walk ran out of nodes.
        /// </summary>
        public ItemLockType GetItemLockTypeForItem(string fullItemFileSystemPath, ItemLockScope scope = ItemLockScope.Direct)
        {
            var fsType = ItemLockType.None;

            using (CacheStateLockRWInner.LockDisposable(LockType.Read))
            {
                var id = PrepareId(fullItemFileSystemPath);

                // Example with scope Parent|Direct on C:\A\B: the flags of C: and C:\A are added
                // on the way down, then those of C:\A\B itself, and the walk stops.
                if ((scope & ItemLockScope.Parent) != 0)
                {
                    var parent = m_rootEntry;
                    foreach (var args in EnumeratePath(id))
                    {
                        parent = parent.GetChild(args, false);
                        // A missing node means nothing deeper is tracked, so the flags already
                        // collected from ancestors are the answer.
                        if (parent == null) break;

                        if (args == id)
                        {
                            if ((scope & ItemLockScope.Direct) == ItemLockScope.Direct) fsType |= parent.LockType;

                            // Without Child the walk ends at the target; descendant flags are
                            // added only when Child is requested.
                            if ((scope & ItemLockScope.Child) != ItemLockScope.Child) break;
                            fsType |= parent.GetChildrenLocks();

                            break;
                        }
                        fsType |= parent.LockType;
                    }
                }
                else if ((scope & (ItemLockScope.Direct | ItemLockScope.Child)) != 0)
                {
                    LockCacheEntry cacheEntry;
                    // Succeeds for intermediate nodes too, so a folder that only has locked
                    // descendants is found and can report them under Child.
                    if (DirectLockEntryLUT.TryGetValue(id, out cacheEntry) && cacheEntry != null)
                    {
                        if ((scope & ItemLockScope.Direct) == ItemLockScope.Direct) fsType |= cacheEntry.LockType;

                        if ((scope & ItemLockScope.Child) == ItemLockScope.Child)
                            fsType |= cacheEntry.GetChildrenLocks();
                    }
                }
            }

            return fsType;
        }

        /// <summary>
        /// Same scope rules as GetItemLockTypeForItem, but returns true as soon as any flag of
        /// lockType is found, without building the full union.
        /// </summary>
        public bool HasAnyLock(string fullItemFileSystemPath, ItemLockType lockType, ItemLockScope scope = ItemLockScope.Direct)
        {
            using (CacheStateLockRWInner.LockDisposable(LockType.Read))
            {
                var id = PrepareId(fullItemFileSystemPath);

                if ((scope & ItemLockScope.Parent) != 0)
                {
                    var parent = m_rootEntry;
                    foreach (var args in EnumeratePath(id))
                    {
                        parent = parent.GetChild(args, false);
                        // No node here means no ancestor matched so far and nothing deeper exists.
                        if (parent == null) return false;

                        if (args == id)
                        {
                            if ((scope & ItemLockScope.Direct) == ItemLockScope.Direct && (lockType & parent.LockType) != 0)
                                return true;

                            // Reaching the target without a match leads to the final false.
                            if ((scope & ItemLockScope.Child) != ItemLockScope.Child || !parent.HasAnyChildOneOrMoreLocksOfType(lockType)) break;
                            return true;

                        }
                        // Any ancestor holding a matching flag makes the answer true.
                        if ((parent.LockType & lockType) != 0) return true;
                    }
                }
                else if ((scope & (ItemLockScope.Direct | ItemLockScope.Child)) != 0)
                {
                    LockCacheEntry cacheEntry;
                    // Found or not, this branch ends in false unless a direct or child match was
                    // seen.
                    if (DirectLockEntryLUT.TryGetValue(id, out cacheEntry))
                    {
                        if (cacheEntry != null)
                        {
                            if ((scope & ItemLockScope.Direct) == ItemLockScope.Direct && (lockType & cacheEntry.LockType) != 0)
                                return true;

                            if ((scope & ItemLockScope.Child) == ItemLockScope.Child && cacheEntry.HasAnyChildOneOrMoreLocksOfType(lockType))
                                return true;
                        }
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds one lock of type to each path and records every affected entry in affectedEntries.
        /// Entries are first looked up through the table and otherwise created level by level from
        /// the root. changed becomes true if any entry lacked some flag of type. On an exception,
        /// the entries recorded so far are released and the exception is rethrown.
        /// </summary>
        private void AcquireLock(IEnumerable<string> itemsFullFileSystempaths, ItemLockType type, ref bool changed,
            ref List<ItemsLockToken.LockDetails> affectedEntries)
        {
            // There is no sense in adding None lock.
            if (AreLockFlagsEquivalent(type, ItemLockType.None)) return;

            // Reentrant: LockItems already holds this monitor when it calls in.
            lock (CacheStateWriteLockOuter)
            {
                try
                {
                foreach (var itemPath in itemsFullFileSystempaths)
                {
                    var id = PrepareId(itemPath);

                    // Taken per item, so readers can run between the items of a batch.
                    using (CacheStateLockRWInner.LockDisposable(LockType.Write))
                    {
                        LockCacheEntry finalEntry = null;
                        // The lookup by full id finds existing entries, intermediate folders
                        // included; only a missing entry triggers a walk from the root, which also
                        // creates every absent ancestor.
                        if (!DirectLockEntryLUT.TryGetValue(id, out finalEntry) || finalEntry == null)
                        {
                            var parent = m_rootEntry;
                            foreach (var args in EnumeratePath(id))
                            {
                                // Use create new if not found to build up path to this entry from root
                                parent = parent.GetChild(args, true);
                            }
                            // Only set to final entry if this is not intermediate, but final exact item we have queried for
                            // Since we are creating new entries from root with above query, last entry 'parent' is path from root.
                            // We need final entry.
                            if (parent.Path == id)
                            {
                                finalEntry = parent;
                            }
                        }
                        // Verify that entries are not null in case we have changed code incorrectly
                        System.Diagnostics.Debug.Assert(finalEntry != null);

                        // If entry is null we don't report locking, but more importantly we don't actually lock this entry.
                        // This is not done always correctly but for backwards compatibility we should take this approach to be resilient
                        // against incorrect usage. Mainly if we allow user to lock entry which doesn't exist we may have scenario that
                        // after user obtains lock entry, CachedFileSystem may get new file and then required locks will be absent.
                        // Since CachedFileSystem uses same LockingManager it will be aware that there is an entry and will not get new file.
                        if (finalEntry == null)
                        {
                            // The item is skipped and not recorded, so releasing the token never
                            // touches it.
                            FileSystemLog.LogLineAndDebugFail("ERROR : Unable to retrieve lock entry for {0}", itemPath);

                            // We don't need locks to be sent on disposal since we can't lock them
                            continue;
                        }

                        // Example: an entry holding Read and asked for Read reports no change;
                        // asked for Read|User while holding only an internal Read, it lacks the
                        // User bit, so this counts as a change.
                        if (!changed && (finalEntry.LockType & type) != type) changed = true;
                        finalEntry.AddLock(type);



                        // Created lazily, so a batch that locks nothing leaves it null and
                        // LockItems returns no token.
                        affectedEntries = affectedEntries ?? new List<ItemsLockToken.LockDetails>();
                        // We need to save lock change info since we will cancel all the locks when Dispose is called
                        affectedEntries.Add(new ItemsLockToken.LockDetails(type, finalEntry));
                    }
                }
                }
                catch
                {
                    // Undo the locks already added in this batch, since no token will be returned.
                    if (affectedEntries != null) ReleaseLocks(affectedEntries.ToArray());
                    affectedEntries = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns a path into a lookup key. Empty or whitespace-only input gives null; otherwise
        /// Path.GetFullPath resolves relative parts against the current directory, trailing
        /// separators and spaces are trimmed, and the result is upper-cased so that keys ignore
        /// case. With a backslash separator, c:\data\sub\ becomes C:\DATA\SUB.
        /// </summary>
        private static string PrepareId(string argFullItemFileSystemPath)
        {
            if (string.IsNullOrWhiteSpace(argFullItemFileSystemPath)) return null;

            return Path.GetFullPath(argFullItemFileSystemPath).TrimEnd(Utilities.DirectorySeparatorChar, ' ').ToUpperInvariant();
        }

        /// <summary>
        /// Yields every ancestor key of a normalized path, shortest first and ending with the full
        /// path, so each value matches some node's Path. With a backslash separator, C:\A\B yields
        /// C:, C:\A and C:\A\B. Null or empty input yields nothing.
        /// </summary>
        private static IEnumerable<string> EnumeratePath(string fullItemfileSystemPathAsCacheId)
        {
            if (string.IsNullOrEmpty(fullItemfileSystemPathAsCacheId))
            {
                yield break;
            }

            // We need to handle UNC separately since drive letter will actually be just one backslash instead of two backslashes
            var isUnc = fullItemfileSystemPathAsCacheId.StartsWith(Utilities.UNC_PATH_BEGINNING);

            // Removing empty entries drops the blanks that leading or doubled separators would
            // produce, which is why the UNC and leading-separator prefixes are added back below.
            var idSplit = fullItemfileSystemPathAsCacheId.Split(new[] { Utilities.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder(fullItemfileSystemPathAsCacheId.Length);
            for (var i = 0; i < idSplit.Length; i++)
            {
                // The UNC prefix is written back in place of the separators that the split
                // removed.
                if (i == 0 & isUnc)
                {
                    sb.Append(Utilities.UNC_PATH_BEGINNING);

                }
                // A path rooted at the separator alone ("/A/B") keeps it on its first segment.
                else if (i == 0 && fullItemfileSystemPathAsCacheId[0] == Utilities.DirectorySeparatorChar)
                {
                    sb.Append(Utilities.DirectorySeparatorChar);
                }
                else if (i > 0)
                {
                    sb.Append(Utilities.DirectorySeparatorChar);
                }

                // The builder is never cleared, so each value yielded is the previous one plus one
                // more segment.
                sb.Append(idSplit[i]);
                yield return sb.ToString();
            }
        }
        #endregion
    }
}
