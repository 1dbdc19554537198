
/*
 * Async progress data: finished and total operation counts and a progress value.
 */
namespace ALLATO.Core.UndoSupport
{
	public interface IAsyncOperationProgressHandlerArgs
	{
		int FinishedOperations { get; }

		int TotalOperations { get; }

		int ProgressValue { get; }
	}
}
