/*
 * Reports an overall result and which atomic operations ran, each paired with a Boolean.
 */
using ALLATO.FileSystem.Enums;
using System;
using System.Collections.Generic;

namespace ALLATO.FileSystem
{
    public interface IFileSystemOperationResult
    {
        FileSystemOperationResult OverallOperationResult { get; }

        IEnumerable<KeyValuePair<IFileSystemAtomicOperation, Boolean>> ExecutedOperations { get; }
    }
}
