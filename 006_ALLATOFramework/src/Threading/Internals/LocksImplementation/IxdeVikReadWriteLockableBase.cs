/*
 * Implements the public enter, release, upgrade and downgrade API on top of four abstract core
 * methods, so a subclass supplies only the actual locking. Blocking Enter methods pass a timeout
 * of -1 and drop the core result, while Try methods pass the caller's timeout and return that
 * result. Transition methods first check the current holdings and throw InvalidOperationException
 * when the requested mix is not allowed.
 */
using System;
using System.Diagnostics;

namespace ALLATO.Framework.Threading.Internals.LocksImplementation
{
    internal abstract class IxdeVikReadWriteLockableBase : IReadWriteLockable
    {
        /// <summary>
        /// The guards below read these flags to decide which transitions are allowed.
        /// </summary>
        public abstract bool HasWriteLock { get; }
        public abstract bool HasReadLock { get; }
        public abstract bool HasUpgradableLock { get; }
        public abstract bool IsSafelyUpgradable { get; }

        protected abstract void DowngradeToUpgradableCore();
        protected abstract bool UpgradeToWriteCore(int msTimeout, out bool wasUpgradeSafe);
        /// <summary>
        /// argGivenType reports the lock type actually obtained, which may differ from the
        /// requested type.
        /// </summary>
        protected abstract bool EnterLockCore(LockType type, int timeoutMiliseconds, out LockType argGivenType);
        protected abstract void ReleaseLockCore(LockType type);

        public void EnterReadLock(out LockType argLockTypeGiven)
        {
            // A timeout of -1 waits without limit, and the success flag is discarded.
            EnterLockCore(LockType.ReadLock, -1, out argLockTypeGiven);
        }

        public void EnterWriteLock()
        {
            // A holder of a read or upgradable lock may not request a plain write lock. From
            // upgradable mode, writing goes through UpgradeToWriteLock instead.
            if (HasReadLock || HasUpgradableLock)
                throw new InvalidOperationException($"HasReadLock: {HasReadLock}, HasUpgradableLock: {HasUpgradableLock}");
            LockType argLockTypeGiven;
            EnterLockCore(LockType.WriteLock, -1, out argLockTypeGiven);
        }

        public void EnterUpgradableLock(out LockType argLockTypeGiven)
        {
            // Upgradable mode cannot be entered while a write or read lock is already held.
            if (HasWriteLock || HasReadLock)
                throw new InvalidOperationException($"HasWriteLock: {HasWriteLock}, HasReadLock: {HasReadLock}");
            EnterLockCore(LockType.UpgradableReadLock, -1, out argLockTypeGiven);
        }

        public void ReleaseReadLock()
        {
            ReleaseLockCore(LockType.ReadLock);
        }

        public void ReleaseWriteLock()
        {
            ReleaseLockCore(LockType.WriteLock);
        }

        public void ReleaseUpgradableLock()
        {
            ReleaseLockCore(LockType.UpgradableReadLock);
        }

        public bool TryEnterReadLock(int msTimeout, out LockType argLockTypeGiven)
        {
            return EnterLockCore(LockType.ReadLock, msTimeout, out argLockTypeGiven);
        }

        public bool TryEnterWriteLock(int msTimeout)
        {
            LockType lockTypeGiven;
            return EnterLockCore(LockType.WriteLock, msTimeout, out lockTypeGiven);
        }

        public bool TryEnterUpgadableLock(int msTimeout, out LockType argLockTypeGiven)
        {
            return EnterLockCore(LockType.UpgradableReadLock, msTimeout, out argLockTypeGiven);
        }

        public void UpgradeToWriteLock(out bool wasUpgradeSafe)
        {
            // Upgrading is allowed only from upgradable mode; wasUpgradeSafe is filled by the core
            // method.
            if (!HasUpgradableLock)
            {
                WarnDeveloperTransitionIsWrong();
                throw new InvalidOperationException("Lock must be in upgradable mode");
            }
            UpgradeToWriteCore(-1, out wasUpgradeSafe);
        }

        public bool TryUpgradeToWriteLock(int msTimeout, out bool wasUpgradeSafe)
        {
            if (!HasUpgradableLock)
            {
                WarnDeveloperTransitionIsWrong();
                throw new InvalidOperationException("Lock must be in upgradable mode");
            }
            return UpgradeToWriteCore(msTimeout, out wasUpgradeSafe);
        }

        public void DowngradeFromWriteLock()
        {
            // Downgrading requires a held write lock, normally one gained by an upgrade;
            // DisposableUpgradeLock calls this from its Dispose.
            if (!HasWriteLock)
            {
                WarnDeveloperTransitionIsWrong();
                throw new InvalidOperationException("You must successfully call update before downgrading.");
            }
            DowngradeToUpgradableCore();
        }
        [Conditional("DEBUG")]
        private static void WarnDeveloperTransitionIsWrongHasAlreadyLock(bool HasReadLock, bool HasUpgradableLock)
        {
        }

        private static void WarnDeveloperTransitionIsWrong()
        {
        }
    }
}
