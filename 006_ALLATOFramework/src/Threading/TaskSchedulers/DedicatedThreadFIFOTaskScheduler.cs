using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace ALLATO.Framework.Threading.TaskSchedulers
{
    /// <summary>
    /// DedicatedThreadFIFOTaskScheduler is a task scheduler that executes tasks on the single thread in fifo order.
    /// I.e. tasks are queued up and executed on one after the other (not in parallel).
    /// WARNING: Note that because of the single thread nature of the scheduler, code called off the main thread must be thread safe.
    /// </summary>
    public class DedicatedThreadFIFOTaskScheduler : TaskScheduler, IDisposable
    {
        public override int MaximumConcurrencyLevel { get { return 1; } }

        [NotNull]
        private readonly BlockingCollection<Task> m_tasks = new BlockingCollection<Task>();

        public DedicatedThreadFIFOTaskScheduler(string argThreadName, ThreadPriority argThreadPriority)
        {
            // A background thread does not keep the process alive, so queued tasks may never run
            // at exit.
            Thread th = new Thread(ProcessTasks)
            {
                Name = argThreadName,
                IsBackground = true,
                Priority = argThreadPriority
            };
            th.Start();
        }

        private void ProcessTasks()
        {
            foreach (var task in m_tasks.GetConsumingEnumerable())
            {
                try
                {
                    // Exceptions from tasks are caught here so the single worker thread keeps
                    // running.
                    if (task != null && task.IsCanceled == false)
                        TryExecuteTask(task);
                }
                catch
                {
                    // ignored
                }
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // This returns a snapshot copy of the queue.
            return m_tasks.ToArray();
        }

        protected override void QueueTask(Task argTask)
        {
            try
            {
                // After Dispose, tasks are dropped silently and never run.
                m_tasks.Add(argTask);
            }
            catch (InvalidOperationException) // operation failed because the collection  has been marked as complete for adding
            {
                // ignore
            }
        }


        /// <summary>
        /// Inlining is refused so that every task runs on the dedicated thread in FIFO order.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task argTask, bool argTaskWasPreviouslyQueued)
        {
            return false;
        }

        public void Dispose()
        {
            // Checking first avoids completing twice. The worker thread exits once the queue has
            // drained.
            if (!m_tasks.IsAddingCompleted)
            {
                m_tasks.CompleteAdding();
            }
        }
    }
}
