/*
 * Base class for queues that hand items to a background consumer. Producers call AddAction to put
 * items into a blocking collection, and a subclass's DispatchActions, started as a long-running
 * task by the constructor, consumes them. The shared cancellation source and CompleteAdding
 * together stop the consumer; Dispose then drops any items not yet taken and waits a bounded time
 * for the dispatcher task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public abstract class OperationQueueBase<T> : IOperationQueueBase<T>
    {
        [NotNull]
        protected readonly CancellationTokenSource m_cancellationTokenSource = new CancellationTokenSource();

        public CancellationToken CancellationToken
        {
            get
            {
                return m_cancellationTokenSource.Token;
            }
        }

        protected readonly string m_queueName;
        [NotNull]
        protected readonly BlockingCollection<T> m_actionList = new BlockingCollection<T>();
        protected readonly TimeSpan m_disposeTimeout;
        protected readonly Task m_dispatcherTask;

        protected OperationQueueBase(string argQueueName, TimeSpan argDisposeTimeout)
        {
            m_queueName = argQueueName;
            m_disposeTimeout = argDisposeTimeout;
            // The dispatcher starts inside the base constructor, before any derived constructor
            // body has run, so DispatchActions must not rely on state set there.
            m_dispatcherTask = Task.Factory.StartNew(DispatchActions, TaskCreationOptions.LongRunning);
        }

        protected OperationQueueBase(string argQueueName, TimeSpan argDisposeTimeout, TaskScheduler argTaskScheduler)
        {
            m_queueName = argQueueName;
            m_disposeTimeout = argDisposeTimeout;
            // Because the token is passed here, cancelling before the scheduler starts the task
            // cancels it without running DispatchActions.
            m_dispatcherTask = Task.Factory.StartNew(DispatchActions, CancellationToken, TaskCreationOptions.LongRunning, argTaskScheduler);
        }

        protected abstract void DispatchActions();

        public void AddAction([NotNull] T argAction)
        {
            try
            {
                // After Dispose has called CompleteAdding, Add throws InvalidOperationException.
                // The exception is logged here and the action is dropped instead of propagating.
                m_actionList.Add(argAction);
            }
            catch (Exception e)
            {
                Log.LogExceptionAndDebugFailApplication(e, $"Failed to add action to '{m_queueName}' action queue");
            }
        }

        public void Dispose()
        {
            m_actionList.CompleteAdding();
            // Completing adding before cancelling stops new items from arriving while the consumer
            // is told to stop.
            m_cancellationTokenSource.Cancel();

            // Items still queued are removed here and never run.
            T action;
            while (m_actionList.TryTake(out action)) { } // Empty list blocking collection

            try
            {
                // A null task counts as finished, and Wait returning false after the timeout is
                // logged. Exceptions raised by Wait, such as those from a cancelled or faulted
                // task, are swallowed by the empty catch.
                if (!(m_dispatcherTask?.Wait(m_disposeTimeout) ?? true))
                {
                    Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, $"Warning: Action queue '{m_queueName}' timed out while waiting for action to complete");
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
