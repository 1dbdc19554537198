using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    /// <summary>
    /// Provides a MTA TaskScheduler that limits the number of concurrently processing tasks.
    /// </summary>
    public class DatabaseLoaderScheduler : TaskScheduler
    {
        /// <summary>Whether the current thread is processing work items.</summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly int _maxDegreeOfParallelism;
        /// <summary>
        /// Number of thread-pool work items started and not yet finished. It never exceeds
        /// _maxDegreeOfParallelism.
        /// </summary>
        private int _delegatesQueuedOrRunning;
        /// <summary>
        /// Pending tasks are ordered by SchedulerKey.CompareTo, which looks only at Priority. Distinct
        /// keys of equal priority are kept apart by SequenceComparer.
        /// </summary>
        private readonly SortedDictionary<SchedulerKey, Task> _tasks = new SortedDictionary<SchedulerKey, Task>(new SequenceComparer());

        /// <summary>Orders by SchedulerKey.CompareTo, then separates distinct keys of equal priority.</summary>
        private sealed class SequenceComparer : IComparer<SchedulerKey>
        {
            private readonly ConditionalWeakTable<SchedulerKey, object> _order = new ConditionalWeakTable<SchedulerKey, object>();
            private long _next;

            public int Compare(SchedulerKey x, SchedulerKey y)
            {
                int result = Comparer<SchedulerKey>.Default.Compare(x, y);
                if (result != 0 || ReferenceEquals(x, y) || x == null || y == null)
                {
                    return result;
                }

                return this.GetOrder(x).CompareTo(this.GetOrder(y));
            }

            private long GetOrder(SchedulerKey key)
            {
                return (long)this._order.GetValue(key, _ => (object)Interlocked.Increment(ref this._next));
            }
        }

        /// <summary>Initializes an instance of the scheduler.</summary>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism provided by this scheduler.</param>
        public DatabaseLoaderScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            }

            this._maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        /// <summary>Queues a task to the scheduler.</summary>
        /// <param name="argTask">The task to be queued.</param>
        protected sealed override void QueueTask(Task argTask)
        {
            if (argTask == null)
            {
                return;
            }

            lock (this._tasks)
            {
                SchedulerKey taskKey = this.GetTaskKey(argTask);
                // Add the task to the list of tasks to be processed.  If there aren't enough
                // delegates currently queued or running to process tasks, schedule another.
                if (!this._tasks.ContainsKey(taskKey))
                {
                    // Reached only when the same key is not already queued. Otherwise the
                    // task is not stored.
                    this._tasks.Add(taskKey, argTask);
                    // A new worker is started only below the cap. Otherwise the running workers
                    // pick the task up.
                    if (this._delegatesQueuedOrRunning < this._maxDegreeOfParallelism)
                    {
                        ++this._delegatesQueuedOrRunning;
                        this.NotifyThreadPoolOfPendingWork();
                    }
                }
            }
        }

        /// <summary>
        /// Informs the ThreadPool that there's work to be executed for this scheduler.
        /// </summary>
        private void NotifyThreadPoolOfPendingWork()
        {
            // Each work item keeps draining the queue until it is empty, so at most
            // _maxDegreeOfParallelism loops run at once.
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                // Note that the current thread is now processing work items.
                // This is necessary to enable inlining of tasks into this thread.
                _currentThreadIsProcessingItems = true;
                try
                {
                    // Process all available items in the queue.
                    while (true)
                    {
                        Task item;
                        lock (this._tasks)
                        {
                            // When there are no more items to be processed,
                            // note that we're done processing, and get out.
                            if (this._tasks.Count == 0)
                            {
                                // Decremented under the lock, so QueueTask sees the count change
                                // together with the empty queue.
                                --this._delegatesQueuedOrRunning;
                                return;
                            }

                            // Thanks to the descending comparison, the first entry has the highest
                            // priority.
                            var element = this._tasks.First();
                            item = element.Value;
                            this._tasks.Remove(element.Key);
                        }

                        // Execute the task we pulled out of the queue
                        this.TryExecuteTask(item);
                    }
                }
                // We're done processing items on the current thread
                finally
                {
                    // Reset so that a pool thread reused for other work does not inline tasks for
                    // this scheduler.
                    _currentThreadIsProcessingItems = false;
                }
            }, null);
        }

        /// <summary>Attempts to execute the specified task on the current thread.</summary>
        /// <param name="task">The task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued"></param>
        /// <returns>Whether the task could be executed on the current thread.</returns>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // If this thread isn't already processing a task, we don't support inlining
            if (!_currentThreadIsProcessingItems)
            {
                // Inlining only on this scheduler's own threads keeps concurrency within the cap.
                return false;
            }

            // If the task was previously queued, remove it from the queue
            if (taskWasPreviouslyQueued)
            {
                // Try to run the task.
                return this.TryDequeue(task) && this.TryExecuteTask(task);
            }
            else
            {
                return this.TryExecuteTask(task);
            }
        }

        /// <summary>Attempts to remove a previously scheduled task from the scheduler.</summary>
        /// <param name="task">The task to be removed.</param>
        /// <returns>Whether the task could be found and removed.</returns>
        protected sealed override bool TryDequeue(Task task)
        {
            if (task == null)
            {
                return false;
            }

            lock (this._tasks)
            {
                // SortedDictionary finds the entry by the comparer; only the entry holding this
                // task is removed.
                SchedulerKey key = this.GetTaskKey(task);
                Task queued;
                return this._tasks.TryGetValue(key, out queued) && queued == task && this._tasks.Remove(key);
            }
        }

        /// <summary>Gets the maximum concurrency level supported by this scheduler.</summary>
        public sealed override int MaximumConcurrencyLevel => this._maxDegreeOfParallelism;

        /// <summary>Gets an enumerable of the tasks currently scheduled on this scheduler.</summary>
        /// <returns>An enumerable of the tasks currently scheduled.</returns>
        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            var lockTaken = false;
            try
            {
                // Only tries the lock, without waiting. If the lock is busy, NotSupportedException
                // is thrown instead of blocking.
                Monitor.TryEnter(this._tasks, ref lockTaken);
                if (lockTaken)
                {
                    // The Values collection is returned live and is read after the lock has been
                    // released.
                    return this._tasks.Values;
                }

                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._tasks);
                }
            }
        }

        /// <summary>
        /// Every queued task must carry a DatabaseLoadeJobCollection with a key. Any other state
        /// throws ArgumentException.
        /// </summary>
        private SchedulerKey GetTaskKey(Task argTask)
        {
            SchedulerKey key = null;
            try
            {
                var jobCollection = (DatabaseLoadeJobCollection)argTask.AsyncState;
                key = jobCollection.schedulerKey;
            }
            catch (InvalidCastException)
            {
                key = null;
            }

            if (key == null)
            {
                throw new ArgumentException("Task must contain a SchedulerKey");
            }

            return key;
        }
    }
}
