/*
 * Progress arguments: finished and total transaction counts plus a progress value.
 */
namespace ALLATO.FileSystem {
    public interface IAsyncOperationProgressHandlerArgs : IAsyncOperationHandlerArgs
    {
        int FinishedTransactions { get; }

        int TotalTransactions { get; }

        int ProgressValue { get; }
    }
}
