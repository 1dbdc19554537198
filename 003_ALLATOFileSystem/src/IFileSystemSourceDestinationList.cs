/*
 * A work list is a sequence of transactions; each has a master operation, its child operations, an
 * ordering flag, an empty check, a tag and a silent flag.
 */
using System;
using System.Collections.Generic;

namespace ALLATO.FileSystem
{
    public interface IFileSystemSourceDestinationList
    {
        IEnumerable<IFileSystemTransaction> Transactions { get; }
    }

    public interface IFileSystemTransaction
    {
        IFileSystemAtomicOperation MasterOperation { get; }

        IEnumerable<IFileSystemAtomicOperation> OperationSourcesAndDestinations { get; }

        Boolean MasterOperationExecutesFirst { get; }

        Boolean IsEmptyTransaction { get; }

        Object Tag { get; }

        Boolean PerformSilent { get; }
    }
}
