/*
 * Forwards actions to a suspendable task queue and pauses or resumes that queue as network
 * availability changes, using the process-wide NetworkChange event. The wrapped queue is owned:
 * Dispose unsubscribes from the event and then disposes the queue.
 */
using System;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public class NetworkAwareTaskQueue : INetworkAwareTaskQueue
    {
        private ISuspendableTaskQueue m_actionQueue;

        public NetworkAwareTaskQueue(ISuspendableTaskQueue argActionQueue)
        {
            // The constructor does not check the current network state, so the queue stays in its
            // initial state until the first change event arrives.
            m_actionQueue = argActionQueue;
            // The handler is unsubscribed in Dispose so the static event does not keep this queue
            // alive.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public void AddAction([NotNull] Func<Task> argAction)
        {
            m_actionQueue.AddAction(argAction);
        }

        internal void OnNetworkAvailabilityChanged(object argSender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs argEventArgs)
        {
            // Each event either resumes or suspends the queue, so repeated events of the same kind
            // simply repeat the call.
            if (argEventArgs.IsAvailable)
            {
                m_actionQueue.Resume();
            }
            else
            {
                m_actionQueue.Suspend();
            }
        }

        public void Dispose()
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            m_actionQueue.Dispose();
        }
    }
}
