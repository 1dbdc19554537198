/*
 * Hands out read-write locks through one shared factory instance. Every call returns a new wrapper
 * backed by ReaderWriterLockSlim, whatever SpecialLockType is passed.
 */
using ALLATO.Framework.Threading.Internals.LocksImplementation;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public class LockFactory
    {
        public enum SpecialLockType
        {
            DefaultLock,
            /// <summary>
            /// Default is an alias carrying the same value as DefaultLock.
            /// </summary>
            Default = DefaultLock,
        }

        [NotNull]
        public static readonly LockFactory DefaultInstance = new LockFactory();

        private LockFactory()
        {
        }

        [NotNull]
        public IReadWriteLockable CreateReadWriteLock(SpecialLockType specialRequest = SpecialLockType.DefaultLock)
        {
            return new IxdeVikReaderWriterLockWrapper();
        }

    }
}
