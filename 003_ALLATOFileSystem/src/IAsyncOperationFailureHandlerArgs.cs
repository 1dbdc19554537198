/*
 * Arguments for a failed asynchronous step: common handler data, affected items and the result.
 */
namespace ALLATO.FileSystem {
    using ALLATO.FileSystem.Enums;
    
    public interface IAsyncOperationFailureHandlerArgs : IAsyncOperationHandlerArgs, IAsyncOperationAffectedItemsDetails
    {
        FileSystemOperationResult Result { get; }
    }
}
