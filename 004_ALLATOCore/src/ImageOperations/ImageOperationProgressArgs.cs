/*
 * Read-only progress snapshot for the async operation progress handler, holding the count of
 * finished operations, the total count and a separate progress value, all fixed once in the
 * constructor.
 */
using ALLATO.Core.Interfaces.Providers;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ImageOperations
{
    public class ImageOperationProgressArgs : IAsyncOperationProgressHandlerArgs
    {
        public int FinishedOperations { get; }
        public int TotalOperations { get; }
        public int ProgressValue { get; }

        public ImageOperationProgressArgs(int argFinishedOperations, int argTotalOperations, int argProgressValue)
        {
            FinishedOperations = argFinishedOperations;
            TotalOperations    = argTotalOperations;
            ProgressValue      = argProgressValue;
        }
    }
}
