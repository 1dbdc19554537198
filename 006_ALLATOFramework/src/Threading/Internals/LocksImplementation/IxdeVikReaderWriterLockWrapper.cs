/*
 * Backs the lockable base with a single ReaderWriterLockSlim and maps each LockType to the
 * matching enter or exit call. A thread-static counter records that the current thread is inside a
 * write-lock attempt, and while it is above zero every request from that thread is treated as a
 * write request. Entries that fail or throw are logged and reported as false, except lock
 * recursion, which is rethrown.
 */
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading.Internals.LocksImplementation
{
    internal sealed class IxdeVikReaderWriterLockWrapper : IxdeVikReadWriteLockableBase
    {
        [ThreadStatic]
        private static int s_tsAlreadyQueuedForAWriteLockOnTheSameThread;

        [NotNull]
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim();

        /// <summary>
        /// ReaderWriterLockSlim tracks ownership per thread, so these flags describe only the
        /// calling thread.
        /// </summary>
        public override bool HasWriteLock
        {
            get
            {
                return m_lock.IsWriteLockHeld;
            }
        }

        public override bool HasReadLock
        {
            get
            {
                return m_lock.IsReadLockHeld;
            }
        }

        public override bool HasUpgradableLock
        {
            get
            {
                return m_lock.IsUpgradeableReadLockHeld;
            }
        }

        public override bool IsSafelyUpgradable
        {
            get
            {
                return true;
            }
        }

        protected override void DowngradeToUpgradableCore()
        {
            // With neither an upgradable nor a write lock held there is nothing to leave.
            // Otherwise, exiting write mode returns a thread that upgraded back to upgradable
            // mode.
            if (!HasUpgradableLock && !HasWriteLock)
                return;
            m_lock.ExitWriteLock();
        }

        protected override bool UpgradeToWriteCore(int argMsTimeout, out bool argWasUpgradeSafe)
        {
            try
            {
                // From upgradable mode, ReaderWriterLockSlim allows entering write mode, and
                // success is also reported as a safe upgrade. Any exception, such as a timeout
                // below -1, yields false for both outputs.
                bool result = m_lock.TryEnterWriteLock(argMsTimeout);
                argWasUpgradeSafe = result;
                return result;
            }
            catch (Exception)
            {
                argWasUpgradeSafe = false;
                return false;
            }
        }

        protected override bool EnterLockCore(LockType argType, int argTimeoutMiliseconds, out LockType argLockTypeGiven)
        {
            bool lockSuccess;
            try
            {
                // While this thread is already in a write attempt, the request becomes a write
                // request, and argLockTypeGiven reports that.
                if (s_tsAlreadyQueuedForAWriteLockOnTheSameThread > 0)
                {
                    argType = LockType.WriteLock;
                }

                argLockTypeGiven = argType;
                switch (argType)
                {
                    case LockType.ReadLock:
                        // A timeout of -1 blocks until the lock is granted; a finite timeout
                        // returns false when it expires.
                        lockSuccess = m_lock.TryEnterReadLock(argTimeoutMiliseconds);
                        break;

                    case LockType.UpgradableReadLock:
                        lockSuccess = m_lock.TryEnterUpgradeableReadLock(argTimeoutMiliseconds);
                        break;

                    case LockType.WriteLock:
                        s_tsAlreadyQueuedForAWriteLockOnTheSameThread++;
                        try
                        {
                            lockSuccess = m_lock.TryEnterWriteLock(argTimeoutMiliseconds);
                        }
                        finally
                        {
                            s_tsAlreadyQueuedForAWriteLockOnTheSameThread--;
                        }
                        break;

                    default:
                        // An unknown type is caught below, logged and returned as false rather
                        // than thrown to the caller.
                        throw new ArgumentOutOfRangeException(nameof(argType));
                }

                if (!lockSuccess)
                {
                    Log.LogLineApplication($"Could not enter {argType} lock");
                }
                return lockSuccess;
            }
            catch (Exception e)
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Threading, e, "Exception while EnterLockCore");
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Threading, $"Happened at {Environment.StackTrace}");
                // Lock recursion is logged and rethrown; other exceptions are logged and reported
                // as failure.
                if (e is LockRecursionException)
                    throw;
                // The out value is assigned again because the compiler cannot prove the try block
                // assigned it before throwing.
                argLockTypeGiven = argType;
                return false;
            }
        }

        protected override void ReleaseLockCore(LockType argType)
        {
            // Callers must pass the type they were actually given. Here an unknown type throws
            // ArgumentOutOfRangeException without being logged.
            switch (argType)
            {
                case LockType.ReadLock:
                    m_lock.ExitReadLock();
                    break;

                case LockType.UpgradableReadLock:
                    m_lock.ExitUpgradeableReadLock();
                    break;

                case LockType.WriteLock:
                    m_lock.ExitWriteLock();
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(argType));
            }
        }
    }
}
