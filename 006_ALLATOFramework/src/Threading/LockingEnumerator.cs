/*
 * Wraps an enumerator so that a read lock on the given lockable is held from construction until
 * Dispose, letting a foreach over shared data run under the lock. The lock is taken before the
 * getter runs and is released if the getter throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Threading {
    public class LockingEnumerator<T> : IEnumerator<T> {
        public delegate IEnumerator<T> EnumeratorGetter();

        private readonly IEnumerator<T> OriginalEnumerator;
        private readonly IDisposable LockDisposable;

        public LockingEnumerator(EnumeratorGetter getter, IReadWriteLockable readerWriterLockSlim) {
            try {
                LockDisposable = LockUtilities.LockDisposable(readerWriterLockSlim, LockType.ReadLock);
                OriginalEnumerator = getter();
            } catch {
                if (LockDisposable != null) {
                    LockDisposable.Dispose();
                    LockDisposable = null;
                }

                throw;
            }
        }

        public T Current => OriginalEnumerator.Current;

        /// <summary>
        /// The lock is released before the inner enumerator is disposed. LockDisposable is null
        /// when the target was null or this thread already held a covering lock, and then nothing
        /// is released.
        /// </summary>
        public void Dispose() {
            LockDisposable?.Dispose();

            OriginalEnumerator?.Dispose();
        }

        object IEnumerator.Current => OriginalEnumerator.Current;

        public bool MoveNext() {
            return OriginalEnumerator.MoveNext();
        }

        public void Reset() {
            OriginalEnumerator.Reset();
        }
    }
}
