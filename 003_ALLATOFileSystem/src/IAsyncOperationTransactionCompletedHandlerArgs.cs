/*
 * Arguments for one completed transaction: its tag, overall result, and a boolean paired with each
 * atomic operation.
 */
namespace ALLATO.FileSystem {
    using System.Collections.Generic;
    using ALLATO.FileSystem.Enums;

    public interface IAsyncOperationTransactionCompletedHandlerArgs : IAsyncOperationHandlerArgs
    {
        object TransactionTag { get; }

        IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> AtomicResults { get; }

        FileSystemOperationResult TransactionResult { get; }
    }
}
