/*
 * Represents one asynchronous job: an ordered list of transactions plus the handlers, parent
 * window and synchronization context it uses for progress, failures, name conflicts and
 * completion. Transactions are appended under a content lock, and GetNextIncompleteOperation
 * returns the first whose progress is below 100. Execution and completion flags share a state
 * lock; setting IsCompleted signals a manual-reset handle that WaitOne waits on and raises
 * ExecutionFinished, and setting IsExecuting raises ExecutionStarted. Cancellation comes only from
 * the token given at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework.Extensions;

namespace ALLATO.FileSystem;

internal class FileSystemJob : IExtendedAsyncResult
{
	public FileSystemJob(FileSystem owner,
		FileSystemJobFlags flags,
		IntPtr parentWindowForUIElements,
		string customProgressWindowTitle,
		object userToken,
		Action prerequisiteHandler,
		Action<IAsyncOperationProgressHandlerArgs> progressHandler,
		Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> failureHandler,
		Action<IAsyncOperationNameConflictHandlerArgs> nameConflictHandler,
		Action<IAsyncOperationFinishedHandlerArgs> finishedHandler,
		Action<IAsyncOperationTransactionCompletedHandlerArgs> transactionFinishedhandler,
		SynchronizationContext handlersContext,
		CancellationToken token)
	{
		mPerTransactionResultHandler = transactionFinishedhandler;
		Owner = owner;
		Flags = flags;
		ParentWindowForUIElements = parentWindowForUIElements;
		CustomProgressWindowTitle = customProgressWindowTitle;
		UserToken = userToken;
		PrerequisiteHandler = prerequisiteHandler;
		ProgressHandler = progressHandler;
		FailureHandler = failureHandler;
		NameConflictHandler = nameConflictHandler;
		FinishedHandler = finishedHandler;
		HandlersContext = handlersContext;
		UserCancellationTokenGiven = token;
		OperationsCache = new List<FileSystemTransaction>();
	}

	#region IExtendedAsyncResult

	private bool mIsExecuting;
	private bool mIsCompleted;
	private readonly object mStateLock = new object();

	/// <summary>
	/// Always null; the caller's object is exposed as UserToken instead.
	/// </summary>
	public object AsyncState => null;

	/// <summary>
	/// Waits up to argTimeout milliseconds and returns true once IsCompleted is true; the
	/// manual-reset handle stays signalled until IsCompleted is set back to false.
	/// </summary>
	public bool WaitOne(int argTimeout)
	{
		return mFinishedWaitHandle.WaitOne(argTimeout);
	}

	public bool IsCompleted
	{
		get
		{
			lock (mStateLock)
			{
				return mIsCompleted;
			}
		}
		// Assigning the current value does nothing, so ExecutionFinished fires once per change to
		// true, and it is raised after the lock is released so handlers can read job state.
		set
		{
			var raiseExecutionFinishedEvent = false;
			lock (mStateLock)
			{
				if (mIsCompleted == value)
				{
					return;
				}
				mIsCompleted = value;

				if (mIsCompleted)
				{
					mFinishedWaitHandle.Set();
					raiseExecutionFinishedEvent = true;
				}
				else
				{
					mFinishedWaitHandle.Reset();
				}
			}
			if (raiseExecutionFinishedEvent)
			{
				ExecutionFinished.RaiseEvent(this, EventArgs.Empty);
			}
		}
	}
	#endregion

	#region Cancel support
	private CancellationToken UserCancellationTokenGiven { get; set; }

	public bool IsCancelled => UserCancellationTokenGiven.IsCancellationRequested;
	#endregion

	public bool IsExecuting
	{
		get
		{
			lock (mStateLock)
			{
				return mIsExecuting;
			}
		}
		// Going from true back to false is logged as a warning but still applied; ExecutionStarted
		// is raised outside the lock, only on a change to true.
		set
		{
			var raiseExecutionStartedEvent = false;
			lock (mStateLock)
			{
				if (mIsExecuting == value)
				{
					return;
				}
				if (!value)
				{
					FileSystemLog.LogLineAndDebugFail("WARNING: Task once started for execution should not be set to not executing again");
				}
				mIsExecuting = value;
				raiseExecutionStartedEvent = mIsExecuting;
			}
			if (raiseExecutionStartedEvent)
			{
				ExecutionStarted.RaiseEvent(this, EventArgs.Empty);
			}
		}
	}

	public event EventHandler ExecutionStarted;
	public event EventHandler ExecutionFinished;

	public FileSystem Owner { get; private set; }
	public IntPtr ParentWindowForUIElements { get; private set; }

	public string CustomProgressWindowTitle { get; private set; }

	public object UserToken { get; private set; }

	public FileSystemJobFlags Flags { get; private set; }
	public Action PrerequisiteHandler { get; private set; }

	public Action<IAsyncOperationProgressHandlerArgs> ProgressHandler { get; private set; }
	public Func<IAsyncOperationFailureHandlerArgs, OperationFailureHandlerResult> FailureHandler { get; private set; }
	public Action<IAsyncOperationNameConflictHandlerArgs> NameConflictHandler { get; private set; }
	public Action<IAsyncOperationFinishedHandlerArgs> FinishedHandler { get; private set; }
	private readonly Action<IAsyncOperationTransactionCompletedHandlerArgs> mPerTransactionResultHandler;
	public SynchronizationContext HandlersContext { get; private set; }
	public Action<IAsyncOperationTransactionCompletedHandlerArgs> PerTransactionResultHandler => mPerTransactionResultHandler;

	private readonly object mContentLock = new object();
	private List<FileSystemTransaction> OperationsCache { get; set; }

	/// <summary>
	/// Returns a copy, so callers can iterate while transactions are being added.
	/// </summary>
	public List<FileSystemTransaction> Transactions
	{
		get
		{
			lock (mContentLock)
			{
				return new List<FileSystemTransaction>(OperationsCache);
			}
		}
	}

	/// <summary>
	/// The transaction is built and appended under the same lock, so list order is call order.
	/// </summary>
	public FileSystemTransaction AddTransaction(bool masterItemOperationFirst, object transactionTag, bool argPerformSilent = false)
	{
		lock (mContentLock)
		{
			var transaction = new FileSystemTransaction(this, masterItemOperationFirst, transactionTag, argPerformSilent);
			OperationsCache.Add(transaction);
			return transaction;
		}
	}
	/// <summary>
	/// Appends a transaction made from a tag alone and, unlike AddTransaction, does not return it.
	/// </summary>
	public void AddEmptyTransaction(object tag)
	{
		lock (mContentLock)
		{
			var transaction = new FileSystemTransaction(this, tag);
			OperationsCache.Add(transaction);
		}
	}
	/// <summary>
	/// Starts at Int32.MinValue so the first call reports a change for any ordinary progress value.
	/// </summary>
	private int m_lastTotalProgress = Int32.MinValue;
	/// <summary>
	/// Averages OperationProgress over the non-null transactions and counts those at exactly 100 as
	/// completed. Three transactions at 100, 50 and 0 give 150 / 3 = 50 with one completed; an
	/// empty job reports 100. Math.Round rounds halves to even, so 100 and 25 give 62.5, which
	/// becomes 62. changedSinceLastCall compares with the previous call's result.
	/// </summary>
	public int GetTotalProgress(out int totalOperationsCount, out int completedOperations, out bool changedSinceLastCall)
	{
		totalOperationsCount = 0;
		completedOperations = 0;
		var totalProgress = 0;
		int retVal;

		lock (mContentLock)
		{
			foreach (var t in OperationsCache)
			{
				if (t != null)
				{
					++totalOperationsCount;
					var progress = t.OperationProgress;
					if (progress == 100)
					{
						++completedOperations;
					}

					totalProgress += progress;
				}
			}
		}
		if (totalOperationsCount == 0)
		{
			retVal = 100;
		}
		else
		{
			retVal = (int)Math.Round((float)totalProgress / (float)totalOperationsCount);
		}
		changedSinceLastCall = retVal != m_lastTotalProgress;
		m_lastTotalProgress = retVal;
		return retVal;
	}
	/// <summary>
	/// Calling this also updates the value that changedSinceLastCall compares against.
	/// </summary>
	private bool IsCompletedForDebugOnly => 100 == GetTotalProgress(out _, out _, out _);

	/// <summary>
	/// Returns the first transaction in insertion order whose progress is below 100, or null when
	/// all are done; nothing is removed from the list.
	/// </summary>
	public FileSystemTransaction GetNextIncompleteOperation()
	{
		lock (mContentLock)
		{
			foreach (var operation in OperationsCache)
			{
				if (operation.OperationProgress < 100)
				{
					return operation;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Keeps list of executions yielded successful result
	/// and suppression flag in effect.
	/// </summary>
	public IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> ExecutedOperations => mExecutedOperations;

	private readonly List<KeyValuePair<IFileSystemAtomicOperation, bool>> mExecutedOperations = new List<KeyValuePair<IFileSystemAtomicOperation, bool>>();
	public void AddExecutedOperation(KeyValuePair<IFileSystemAtomicOperation, bool> op)
	{
		mExecutedOperations.Add(op);
	}
	/// <summary>
	/// Starts unsignalled, and only the IsCompleted setter changes it.
	/// </summary>
	private readonly ManualResetEvent mFinishedWaitHandle = new ManualResetEvent(false);
}
