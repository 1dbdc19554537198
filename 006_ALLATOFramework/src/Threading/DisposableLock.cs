/*
 * Wraps a held read, write or upgradable lock in an IDisposable so that a using block releases it,
 * and recycles the wrapper objects through a per-thread pool. CreateDisposableLock takes a wrapper
 * from the current thread's pool, or allocates one when the pool is empty, and acquires the lock
 * through LockUtilities.Lock. Dispose releases the lock type that was actually granted and pushes
 * the wrapper onto the pool of the thread that disposes it. DisposableUpgradeLock instead undoes
 * an upgrade by downgrading from write mode once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public class DisposableLock : IDisposable
    {
        [CanBeNull]
        private IReadWriteLockable m_lockItem;
        private bool m_hasLocked;
        private bool m_hasUnlocked;
        private LockType m_type;
        private int m_disposeCount;

        private void InitializeContents([CanBeNull] IReadWriteLockable argLockItem, 
            LockType argType, LockingOptions argOptions)
        {
            m_lockItem = argLockItem;
            // m_type receives the lock type actually granted. m_hasLocked stays false for a null
            // item or when Lock returns false, and then Dispose releases nothing and does not pool
            // the wrapper.
            m_hasLocked = m_lockItem != null && LockUtilities.Lock(m_lockItem, argType, out m_type, argOptions);
            // Resetting the counter lets a reused wrapper from the pool be disposed again.
            m_disposeCount = 0;
        }

        private DisposableLock()
        {
        }

        private const int c_preallocatedPoolSize = 10;

        /// <summary>
        /// Each thread gets its own pool. It is created lazily on first use because a ThreadStatic
        /// field initializer would run only for the first thread.
        /// </summary>
        [ThreadStatic]
        private static Stack<DisposableLock> s_freePreallocatedLocksPool;

        private static Stack<DisposableLock> CreatePreallocatedPool()
        {
            var result = new Stack<DisposableLock>(c_preallocatedPoolSize);
            for (var i = 0; i < c_preallocatedPoolSize; i++)
            {
                result.Push(new DisposableLock());
            }
            return result;
        }

        internal static DisposableLock CreateDisposableLock([CanBeNull] IReadWriteLockable argLockItem, 
            LockType argType, LockingOptions argOptions)
        {
            DisposableLock result = null;
            if (s_freePreallocatedLocksPool == null)
            {
                s_freePreallocatedLocksPool = CreatePreallocatedPool();
            }

            if (s_freePreallocatedLocksPool?.Count > 0)
            {
                result = s_freePreallocatedLocksPool.Pop();
            }

            // When the pool is exhausted, a performance note is logged and a fresh wrapper is
            // allocated. Fresh wrappers still join the pool on Dispose, so the pool can grow
            // beyond ten.
            if (result == null)
            {
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Performance, "s_freePreallocatedLocksPool is exhausted");
                result = new DisposableLock();
            }
            result.InitializeContents(argLockItem, argType, argOptions);
            return result;
        }

        private void UnLock()
        {
            // Nothing was acquired, so there is nothing to release.
            if (m_hasLocked == false) return;
            try
            {
                // The release matches the granted type m_type rather than the requested one.
                switch (m_type)
                {
                    case LockType.ReadLock:
                        m_lockItem?.ReleaseReadLock();
                        break;
                    case LockType.WriteLock:
                        m_lockItem?.ReleaseWriteLock();
                        break;
                    case LockType.UpgradableReadLock:
                        m_lockItem?.ReleaseUpgradableLock();
                        break;
                }
                // Only a release that returns without throwing marks the wrapper as unlocked, and
                // that flag gates the wrapper's return to the pool.
                m_hasUnlocked = true;
            }
            catch (Exception e)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Base, $"ERROR : Exception when unlocking disposable lock : {e} ({e.Message})");
            }
        }

        public void Dispose()
        {
            // Interlocked ensures that only the first Dispose releases the lock; later or
            // concurrent calls return at once.
            if (Interlocked.Increment(ref m_disposeCount) > 1)
                return;
            UnLock();

            // return preallocated disposable lock back to pool unless it was disposed when had no locks
            if (m_hasLocked && m_hasUnlocked)
            {
                // The disposing thread may never have created a lock, so its pool is created here
                // first.
                if (s_freePreallocatedLocksPool == null)
                {
                    s_freePreallocatedLocksPool = CreatePreallocatedPool();
                }
                s_freePreallocatedLocksPool?.Push(this);
            }
        }
    }

    // special kind of write lock that won't reverse queue in case of performing upgrade
    // prefer it over write lock in cases when the update won't happen after notification
    internal class DisposableUpgradeLock : IDisposable
    {
        private readonly IReadWriteLockable Target;
        private int MultiDisposePrevention;

        public DisposableUpgradeLock(IReadWriteLockable target)
        {
            Target = target;
        }

        public void Dispose()
        {
            // Only the first Dispose downgrades; further calls leave the lock as it is.
            Interlocked.Increment(ref MultiDisposePrevention);
            if (MultiDisposePrevention > 1)
                return;

            // A null target turns Dispose into a no-op.
            if (Target != null)
                Target.DowngradeFromWriteLock();
        }
    }
}
