/*
 * Arguments for a finished asynchronous operation: success flag, result and any exception raised.
 */
namespace ALLATO.FileSystem {
    using System;

    public interface IAsyncOperationFinishedHandlerArgs : IAsyncOperationHandlerArgs
    {
        bool OperationSuceeded { get; }

        IFileSystemOperationResult Result { get; }

        Exception Exception { get; }
    }
}
