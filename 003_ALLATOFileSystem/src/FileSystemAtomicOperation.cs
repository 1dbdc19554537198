/*
 * Holds one step of a file system transaction: its kind, source and destination paths, whether a
 * failure may be ignored, how many retries are allowed, and progress flags such as Finished, Skip
 * and BreakJobExecution that later processing sets. Cancellation is read through the owning
 * transaction, and the retry counter has its own lock so it can be read and raised from different
 * threads.
 */
namespace ALLATO.FileSystem;

internal class FileSystemAtomicOperation : IFileSystemAtomicOperation
{
	/// <summary>
	/// Chains to the private constructor first, so Finished, Skip and SkipTransaction start false
	/// before the arguments are stored.
	/// </summary>
	public FileSystemAtomicOperation(FileSystemTransaction owner,
		OperationType type,
		string source,
		string destination,
		bool ignoreOnFailure,
		int maxRetryConut)
		: this()
	{
		// Delete needs only a source path, and every other kind also needs a destination; bad
		// input is only logged and the object is still built.
		if (string.IsNullOrWhiteSpace(source) ||
			(type != OperationType.Delete && string.IsNullOrWhiteSpace(destination)))
		{
			FileSystemLog.LogLineAndDebugFail("WARNING : Invalid file system operation detected, might cause problems later on");
		}
		Transaction = owner;
		OperationType = type;
		SourceFullPath = source;
		DestinationFullPath = destination;
		CanBeIgnored = ignoreOnFailure;
		MaxRetryCount = maxRetryConut;
		CanBeIgnoredFromHandler = false;
		BreakJobExecution = false;
	}

	private readonly object mStateLock = new object();
	private int mRetryCount;

	private FileSystemAtomicOperation()
	{
		Finished = false;
		Skip = false;
		SkipTransaction = false;
	}

	public FileSystemTransaction Transaction { get; private set; }
	public OperationType OperationType { get; private set; }
	public string SourceFullPath { get; private set; }
	public string DestinationFullPath { get; set; }

	public bool Finished { get; set; }
	public bool Skip { get; set; }
	public bool SkipTransaction { get; set; }
	public bool CanBeIgnored { get; private set; }
	public bool CanBeIgnoredFromHandler { get; set; }
	/// <summary>
	/// Early transactions can break remaining job execution,
	/// file & folder deletions as initial phase might carry a user
	/// action cancellation request with it.
	/// </summary>
	public bool BreakJobExecution { get; set; }
	// Retry support
	public int RetryCount
	{
		get
		{
			lock (mStateLock)
			{
				return mRetryCount;
			}
		}
	}
	public void IncrementRetryCount()
	{
		lock (mStateLock)
		{
			++mRetryCount;
		}
	}
	public int MaxRetryCount { get; private set; }
	/// <summary>
	/// Reads the owning transaction on each call, so cancelling that transaction cancels each of
	/// its operations.
	/// </summary>
	public bool IsCancelled => Transaction.IsCancelled;
	public bool ForceReplaceOnNameConflict { get; set; }
}
