/*
 * Creates network-aware queues that all share one scheduler. The scheduler is created with the
 * factory and runs on a single dedicated thread at the lowest priority.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Framework.Threading.TaskSchedulers;

namespace ALLATO.Framework.Threading
{
    public class NetworkAwareTaskQueueFactory : INetworkAwareTaskQueueFactory
    {
        private TaskScheduler m_taskScheduler = new DedicatedThreadFIFOTaskScheduler("NetworkAwareTaskQueueScheduler", ThreadPriority.Lowest);

        public INetworkAwareTaskQueue CreateQueue(string argName, TimeSpan argTimespan)
        {
            return new NetworkAwareTaskQueue(new SuspendableTaskQueue(argName, argTimespan, m_taskScheduler));
        }
    }
}
