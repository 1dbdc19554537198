/*
 * Bundles everything a queue-processing thread is started with: its scheduler, main queue, the
 * event tied to that queue, optional fallback queues, a helper flag and a stop token.
 */
namespace ALLATO.FileSystem.Core
{
    using System.Collections.Concurrent;
    using System.Threading;

    internal class QueueProcessorThreadStartParams
    {
        /// <summary>
        /// fallbackQueues is a params array, so callers that pass none get an empty array rather
        /// than null.
        /// </summary>
        public QueueProcessorThreadStartParams(CoreFileSystemTaskScheduler parent, ManualResetEvent mainQueueItemAddedEvent, bool isHelperThread, CancellationToken stopThreadToken, ConcurrentQueue<ScheduledTask> mainQueue, params ConcurrentQueue<ScheduledTask>[] fallbackQueues)
        {
            MainQueue = mainQueue;
            MainQueueItemAddedEvent = mainQueueItemAddedEvent;
            FallBackQueues = fallbackQueues;
            IsHelperThreadOnly = isHelperThread;
            StopThreadToken = stopThreadToken;
            Parent = parent;
        }

        public CancellationToken StopThreadToken { get; private set; }

        public bool IsHelperThreadOnly { get; private set; }

        public ConcurrentQueue<ScheduledTask> MainQueue { get; private set; }
        
        public ManualResetEvent MainQueueItemAddedEvent { get; private set; }

        public ConcurrentQueue<ScheduledTask>[] FallBackQueues { get; private set; }
        
        public CoreFileSystemTaskScheduler Parent { get; private set; }

        /// <summary>
        /// Derives a helper's parameters from another set: same scheduler, event, token and main
        /// queue objects, helper flag set, and no fallback queues; null in gives null out.
        /// </summary>
        public static QueueProcessorThreadStartParams HelperThreadStartParams(QueueProcessorThreadStartParams startParams)
        {
            if (startParams == null)
            {
                return null;
            }

            return new QueueProcessorThreadStartParams(
                startParams.Parent,
                startParams.MainQueueItemAddedEvent,
                true, 
                startParams.StopThreadToken, 
                startParams.MainQueue);
        }
    }
}
