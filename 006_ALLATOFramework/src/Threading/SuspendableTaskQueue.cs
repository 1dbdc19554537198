using System;
using System.Threading;
using System.Threading.Tasks;

namespace ALLATO.Framework.Threading
{
    /// <summary>
    /// Pauses before starting the next item. An action already running is not stopped by Suspend.
    /// </summary>
    public class SuspendableTaskQueue : OperationQueueBase<Func<Task>>, ISuspendableTaskQueue
    {
        private bool m_isPaused;
        private ManualResetEvent m_resetEvent = new ManualResetEvent(true);

        public SuspendableTaskQueue(string argQueueName, TimeSpan argDisposeTimeout, TaskScheduler argTaskScheduler) 
            : base(argQueueName, argDisposeTimeout, argTaskScheduler)
        {
        }

        public void Resume()
        {
            m_isPaused = false;
            // Set releases a dispatcher that is already waiting. Without a Suspend, the event
            // stays signaled.
            m_resetEvent.Set();
        }

        public void Suspend()
        {
            // Reset before the flag is raised, so a dispatcher that sees the flag waits for a
            // later Resume.
            m_resetEvent.Reset();
            m_isPaused = true;
        }

        /// <summary>
        /// async void returns on the first await, so the base dispatcher task completes early.
        /// Dispose therefore does not wait for running actions.
        /// </summary>
        protected override async void DispatchActions()
        {
            try
            {
                foreach (var workData in m_actionList.GetConsumingEnumerable(CancellationToken))
                {
                    if (m_isPaused)
                    {
                        // Suspend has reset the event, so only a Resume releases the loop. The flag
                        // is read once per item.
                        m_resetEvent.WaitOne();
                    }

                    try
                    {
                        await workData();
                    }
                    catch (Exception e)
                    {
                        Log.LogLineAndDebugFail($"Action queue '{m_queueName}' failed to process job. Error: {e.Message}{Environment.NewLine}{e.StackTrace}");
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
