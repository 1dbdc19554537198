/*
 * Handle for a queued operation: running and completed states, start and finish events,
 * cancellation and timed waiting.
 */
namespace ALLATO.FileSystem {
    using System;

    public interface IExtendedAsyncResult {
        bool IsExecuting { get; }
        event EventHandler ExecutionStarted;
        event EventHandler ExecutionFinished;

        bool IsCancelled { get; }

        bool WaitOne(int argTimeout);

        bool IsCompleted { get; }
    }
}
