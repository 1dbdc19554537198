/*
 * Batches keyed callbacks and runs them from a one-shot System.Timers.Timer. CallThisLater queues
 * a callback under a key and sets the event. Each tick takes and clears the whole queue and runs
 * it. It then blocks its thread on the event until something new is queued before restarting the
 * timer, so an idle instance stops ticking. Dispose sets the flag and the event so a blocked tick
 * wakes and does not restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DelayedUpdates
{
    public class CallBackLater : IDisposable
    {
        private volatile bool m_isDisposed;

        [NotNull] private readonly System.Timers.Timer m_timer = new System.Timers.Timer();
        [NotNull] private readonly Dictionary<object, Action> m_pendingCallbacks = new Dictionary<object, Action>();
        [NotNull] private readonly ManualResetEventSlim m_waitForSomethingToDo = new ManualResetEventSlim(false);

        public CallBackLater(int argInterval)
        {
            // With AutoReset false each Elapsed is a single tick; TimerTick restarts the timer
            // itself once new work exists.
            m_timer.AutoReset = false;
            m_timer.Interval = argInterval;
            m_timer.Elapsed += TimerTick;
            m_timer.Start();
        }

        private void TimerTick(object argSender, EventArgs argE)
        {
            Action[] callbacksToCall;
            
            lock (m_pendingCallbacks)
            {
                callbacksToCall = m_pendingCallbacks.Values.ToArray();
                // Resetting inside the lock means a Set from CallThisLater either came before the
                // snapshot and is in this batch, or comes after the reset and wakes the wait
                // below.
                m_pendingCallbacks.Clear();
                m_waitForSomethingToDo.Reset(); // Ignore WaitOne until something happens!
            }

            if (m_isDisposed)
                return;

            foreach (var callback in callbacksToCall)
            {
                try
                {
                    callback?.Invoke();
                }
                catch (Exception)
                {
                    // The timer discards exceptions from Elapsed; keep running the rest of the batch.
                }
            }

            // Wait until we actually have something to do!
            m_waitForSomethingToDo.Wait();

            if (!m_isDisposed)
                m_timer.Start();
        }

        public void CallThisLater(Action argCallback, [NotNull] object argCallbackIdForRepetitionPrevention)
        {
            if (m_isDisposed)
                return;

            lock (m_pendingCallbacks)
            {
                // A pending key keeps its first callback, so keys A, A, B before a tick give one A
                // run and one B run; a null key makes the Dictionary throw.
                if (m_pendingCallbacks.ContainsKey(argCallbackIdForRepetitionPrevention))
                    return;

                m_pendingCallbacks.Add(argCallbackIdForRepetitionPrevention, argCallback);
                m_waitForSomethingToDo.Set(); // Stop ignoring WaitOne!
            }
        }

        public void Dispose()
        {
            m_isDisposed = true;
            m_waitForSomethingToDo.Set(); // There is something to do now (=cleanup)!
            m_timer.Elapsed -= TimerTick;
            m_timer.Stop();
            m_timer.Dispose();

            lock (m_pendingCallbacks)
                m_pendingCallbacks.Clear();
        }
    }
}
