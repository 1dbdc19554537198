/*
 * Declares the public file system: Delete, Move and Copy over a list of transactions, plus path
 * locking, notification control and reading a file's bytes. Each operation comes as a synchronous
 * call returning an IFileSystemOperationResult and as an Async form returning an
 * IExtendedAsyncResult. Callers plug in through optional delegates for progress, failure
 * (returning an OperationFailureHandlerResult), name conflicts on Move and Copy, and transaction
 * completion. The Async forms add a before-execution hook, a finished handler and a
 * SynchronizationContext parameter. Every operation takes a CancellationToken, job flags, a
 * message window handle and a progress window title.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem
{
    public interface IFileSystem : IDirectoryAndFileProvider, IDisposable
    {
        /// <summary>
        /// Public counterpart of ICoreFileSystem.FileSystemNotification, carrying
        /// IFileSystemNotificationEventArgs with the target directory and operation.
        /// </summary>
        event Action<IFileSystem, IFileSystemNotificationEventArgs> OnFileSystemNotification;

        void PauseAllNotifications();
        void ResumeAllNotifications();

        /// <summary>
        /// Delete has no nameConflictHandler parameter, unlike Move and Copy.
        /// </summary>
        IFileSystemOperationResult Delete(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            object userToken = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        /// <summary>
        /// Adds argBeforeExecutionHandler, finishedHandler and handlersContext between the
        /// synchronous form's parameters, so positional calls to the two forms do not line up.
        /// </summary>
        IExtendedAsyncResult DeleteAsync(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Action argBeforeExecutionHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            object userToken = null,
            Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
            System.Threading.SynchronizationContext handlersContext = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        IFileSystemOperationResult Move(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            object userToken = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        IExtendedAsyncResult MoveAsync(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Action argBeforeExecutionHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            object userToken = null,
            Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
            System.Threading.SynchronizationContext handlersContext = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        IFileSystemOperationResult Copy(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            object userToken = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        /// <summary>
        /// Here userToken comes before onTransactionFinished, the reverse of DeleteAsync and
        /// MoveAsync, so callers passing these arguments by position must follow this order or use
        /// named arguments.
        /// </summary>
        IExtendedAsyncResult CopyAsync(
            IFileSystemSourceDestinationList workList,
            CancellationToken cancellationToken,
            Action<IAsyncOperationProgressHandlerArgs> progressHandler = null,
            Action argBeforeExecutionHandler = null,
            Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler = null,
            Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler = null,
            object userToken = null,
            Action<IAsyncOperationTransactionCompletedHandlerArgs> onTransactionFinished = null,
            Action<IAsyncOperationFinishedHandlerArgs> finishedHandler = null,
            System.Threading.SynchronizationContext handlersContext = null,
            FileSystemJobFlags flags = FileSystemJobFlags.None,
            IntPtr messageWindowHandler = default(IntPtr),
            string progressWindowTitle = null);

        /// <summary>
        /// Applies one ItemLockType to any number of paths; the overload below pairs several lock
        /// types with their own path sets in one call, and both return an IDisposable.
        /// </summary>
        IDisposable LockPaths(ItemLockType lockType, params string[] paths);

        IDisposable LockPaths(IEnumerable<KeyValuePair<ItemLockType, IEnumerable<string>>> locks);

        /// <summary>
        /// scope defaults to ItemLockScope.Direct when omitted.
        /// </summary>
        bool HasPathAnyOfLocks(string absoluteFileSystemPath, ItemLockType type, ItemLockScope scope = ItemLockScope.Direct);

        byte[] ReadAllBytes(string argPath);
    }
}
