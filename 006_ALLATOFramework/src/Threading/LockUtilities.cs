/*
 * Acquires locks on an IReadWriteLockable, either as a disposable scope or as a bare acquire used
 * by DisposableLock. LockDisposable screens out null targets and locks that are already held, then
 * lets DisposableLock call Lock. Lock tries a timed acquire first; if that does not succeed in ten
 * seconds, it logs a possible deadlock and waits without limit. IsRequestedLockHeld defines when a
 * lock already held covers a request.
 */
using System;
using System.Threading;

namespace ALLATO.Framework.Threading
{
    public static class LockUtilities
    {
        /// <summary>
        /// Returns null for a null target or for a lock this thread already holds, so callers
        /// should dispose with ?. or using. Without a type the lock is a read lock.
        /// </summary>
        public static IDisposable LockDisposable(this IReadWriteLockable argTarget, 
            LockType argType = LockType.ReadLock, LockingOptions argOptions = LockingOptions.Default)
        {
            if (argTarget == null)
                return null;

            // if we are trying to use default locking behavior and requested lock is already held
            // - we won't do recursive locking, so just return a null
            if ((argOptions & LockingOptions.Default) == LockingOptions.Default && IsRequestedLockHeld(argTarget, argType))
                return null;

            // The AllowRecursiveLocking flag is cleared here, so DisposableLock never receives it.
            return DisposableLock.CreateDisposableLock(argTarget, argType, argOptions & ~LockingOptions.AllowRecursiveLocking);
        }

        internal static bool IsRequestedLockHeld(IReadWriteLockable argTarget, LockType argType)
        {
            // A stronger held lock covers a weaker request. A write lock covers all three types,
            // an upgradable lock covers read and upgradable, and a read lock covers only read.
            switch (argType)
            {
                case LockType.ReadLock:
                    return argTarget.HasReadLock || argTarget.HasUpgradableLock || argTarget.HasWriteLock;
                case LockType.UpgradableReadLock:
                    return argTarget.HasUpgradableLock || argTarget.HasWriteLock;
                case LockType.WriteLock:
                    return argTarget.HasWriteLock;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argType));
            }
        }

        internal static bool Lock(IReadWriteLockable argTarget, 
            LockType argType, out LockType argGivenLockType, LockingOptions argOptions = LockingOptions.Default)
        {
            try
            {
                // The given type starts as the requested one and is overwritten by the Try and
                // Enter calls with what was granted; the write path leaves it as requested.
                argGivenLockType = argType;

                // if we are trying to use default locking behavior and requested lock is already held
                // - we won't do recursive locking, so just return a success
                if ((argOptions & LockingOptions.Default) == LockingOptions.Default && IsRequestedLockHeld(argTarget, argType))
                    return false;

                // When the lock is already held, the false returned above leaves DisposableLock's
                // m_hasLocked false, so it never releases a lock it did not take.
                int cnt;
                // Trace of the loop: on the first pass cnt becomes 1 and a 10000 ms Try is made,
                // and success breaks out of the switch to return true. On failure, continue starts
                // a second pass with msec = 1 * 10000 = 10000, which logs a deadlock warning and
                // then blocks in the untimed Enter call, so the loop runs at most twice.
                for (cnt = 0; ; )
                {
                    int msec = cnt * 10000;
                    ++cnt;
                    bool firstTry = cnt <= 1;

                    switch (argType)
                    {
                        case LockType.ReadLock:
                            if (firstTry)
                            {
                                if (argTarget.TryEnterReadLock(10000, out argGivenLockType))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                WarnDeadlock(msec);
                                argTarget.EnterReadLock(out argGivenLockType);
                                break;
                            }
                            // continue skips the return below and starts the untimed second pass.
                            continue;

                        case LockType.UpgradableReadLock:
                            if (firstTry)
                            {
                                if (argTarget.TryEnterUpgadableLock(10000, out argGivenLockType))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                WarnDeadlock(msec);
                                argTarget.EnterUpgradableLock(out argGivenLockType);
                                break;
                            }
                            continue;

                        case LockType.WriteLock:
                            if (firstTry)
                            {
                                if (argTarget.TryEnterWriteLock(10000))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                WarnDeadlock(msec);
                                argTarget.EnterWriteLock();
                                break;
                            }
                            continue;

                        default:
                            throw new ArgumentException();
                    }
                    // Every case reaches this point through break, so true means this call
                    // acquired the lock.
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Logs the delay and the current stack through the debug-fail log before the caller falls
        /// back to waiting without limit.
        /// </summary>
        private static void WarnDeadlock(int argMsec)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Base, $"LOCKING : WARNING : Locking takes more than {argMsec} - Deadlock?{System.Environment.NewLine}{System.Environment.StackTrace}");
        }
    }
}
