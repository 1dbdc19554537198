/*
 * Runs collection fills on one dedicated background thread. ScheduleCollectionFill queues a task
 * and signals an event, and the thread wakes and drains the queue. Each collection is filled under
 * a token linked to both the caller's token and the thread-wide one, and each task is marked
 * completed so waiters on its handle are released. Stop cancels the thread-wide token, waits for
 * the thread to exit, then disposes the token source and the event. The DocumentPersistency given
 * to Start is used when the thread ends, to clear its SQLite command cache.
 */
using System.Collections.Concurrent;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Persistency;

internal class PersistencyLayerCollectionFillingThread
{
	/// <summary>
	/// IAsyncResult handed back to callers; its wait handle is set by the first Completed call.
	/// </summary>
	private class CollectionFillTask : IAsyncResult
	{
		private int m_completedCallCount;
		private readonly CancellationToken m_cancellationToken;
		private readonly Collection m_collection;
		private readonly ManualResetEventSlim m_finishedEvent = new(false);

		public CollectionFillTask(Collection argCollection, CancellationToken argCancellationToken)
		{
			m_collection = argCollection;
			m_cancellationToken = argCancellationToken;
		}

		public bool IsCompleted => m_completedCallCount > 0;

		public WaitHandle AsyncWaitHandle => m_finishedEvent.WaitHandle;

		public object AsyncState => null;

		public bool CompletedSynchronously => false;

		public void Completed()
		{
			// Only the first call sets the event, so each of the paths that completes a task can
			// call this without effect on later calls.
			if (Interlocked.Increment(ref m_completedCallCount) == 1)
			{
				m_finishedEvent.Set();
			}
		}

		public Collection Collection => m_collection;

		public CancellationToken CancellationToken => m_cancellationToken;
	}

	private readonly Thread m_collectionFillingThread;
	private readonly ConcurrentQueue<CollectionFillTask> m_collectionFillTasks = new();
	private readonly ManualResetEventSlim m_collectionFillRequestEvent = new(false);
	private readonly CancellationTokenSource m_collectionFillThreadCancellationTokenSource = new();

	public PersistencyLayerCollectionFillingThread([NotNull] string argName)
	{
		m_collectionFillingThread = new Thread(CollectionFillingThreadFunc) { Name = $"[Collection Filling Thread : \"{argName}\"]" };
	}

	public IAsyncResult ScheduleCollectionFill(Collection collection, CancellationToken cancellationToken)
	{
		if (collection == null)
		{
			throw new ArgumentNullException(nameof(collection));
		}

		// Once stopping has begun, no task is queued and null is returned instead of a handle.
		if (m_collectionFillThreadCancellationTokenSource.IsCancellationRequested)
		{
			return null;
		}

		var collectionFillTask = new CollectionFillTask(collection, cancellationToken);
		m_collectionFillTasks.Enqueue(collectionFillTask);
		// Stop may cancel between the first check and the enqueue, after the thread's final drain
		// has already run; completing the task here keeps a caller waiting on its handle from
		// blocking.
		if (m_collectionFillThreadCancellationTokenSource.IsCancellationRequested)
		{
			collectionFillTask.Completed();
			return collectionFillTask;
		}

		m_collectionFillRequestEvent.Set();
		return collectionFillTask;
	}

	public void Start([NotNull] DocumentPersistency argDocumentPersistency)
	{
		m_collectionFillingThread.Start(argDocumentPersistency);
	}

	public void Stop()
	{
		m_collectionFillThreadCancellationTokenSource.Cancel();

		if (m_collectionFillingThread.IsAlive)
		{
			// Joins in one-second steps with no upper limit, logging each time the thread has not
			// yet exited.
			while (!m_collectionFillingThread.Join(1000))
			{
				Log.LogLine(Log.TraceLevel.kFatal, Log.TraceTag.kPersistency, "WARNING : Terminating collection fill thread takes relatively long time");
			}
		}

		m_collectionFillThreadCancellationTokenSource.Dispose();
		m_collectionFillRequestEvent.Dispose();
	}

	private void CollectionFillingThreadFunc(object argDocumentPersistency)
	{
		while (!m_collectionFillThreadCancellationTokenSource.IsCancellationRequested)
		{
			try
			{
				// Cancellation throws here; the continue goes back to the loop test, which then
				// ends the loop.
				m_collectionFillRequestEvent.Wait(m_collectionFillThreadCancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				continue;
			}

			// Reset comes before draining: a request signalled during the drain sets the event
			// again, so its task is picked up on the next pass if this drain missed it.
			m_collectionFillRequestEvent.Reset();

			while (m_collectionFillTasks.TryDequeue(out var collectionFillTask))
			{
				try
				{
					// A skipped task still passes through the finally below and is marked
					// completed.
					if (collectionFillTask.CancellationToken.IsCancellationRequested || m_collectionFillThreadCancellationTokenSource.IsCancellationRequested)
					{
						continue;
					}

					using (var jointCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_collectionFillThreadCancellationTokenSource.Token, collectionFillTask.CancellationToken))
					{
						collectionFillTask.Collection.FillCollection(jointCancellationTokenSource.Token);
					}
				}
				catch (OperationCanceledException)
				{
					continue;
				}
				catch (InvalidProgramException)
				{
					// This exception type propagates out of the thread function; the finally still
					// completes the current task.
					throw;
				}
				catch (Exception e)
				{
					var message = $"ERROR : Exception while trying to populate collection : {collectionFillTask.Collection.Name} [{collectionFillTask.Collection.GetType().Name}]";
					Log.LogLine(Log.TraceLevel.kFatal, Log.TraceTag.kPersistency, message);
					UserAnalyticsMonitor.TrackException(false, e, message);
				}
				finally
				{
					collectionFillTask.Completed();
				}
			}
		}

		// Tasks left after cancellation are completed without being filled, so no waiter stays
		// blocked.
		while (m_collectionFillTasks.TryDequeue(out var remainingFillTask))
		{
			remainingFillTask.Completed();
		}

		(argDocumentPersistency as DocumentPersistency).ClearSQLiteCommandsCache();
	}
}
