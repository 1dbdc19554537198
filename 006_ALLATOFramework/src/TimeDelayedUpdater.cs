/*
 * Runs a callback once a wait time after the latest UpdateAfterDelay call, so a burst of calls
 * produces a single callback after the last one.
 */
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
    public class TimeDelayedUpdater : IDisposable
    {
        private readonly Action     m_callback;
        [NotNull] private readonly Timer      m_timer;
        private readonly TimeSpan   m_waitTime;

        public TimeDelayedUpdater(Action argCallback, TimeSpan argWaitTime)
        {
            m_callback = argCallback;
            m_waitTime = argWaitTime;

            // Created without a due time, so the timer stays idle until UpdateAfterDelay starts
            // it.
            m_timer = new Timer(TimerCallback);
        }

        public void UpdateAfterDelay()
        {
            lock (m_timer)
            {
                // Each call restarts the countdown, and a period of -1 ms makes the timer fire
                // once rather than repeat.
                m_timer.Change(m_waitTime, TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Stops the countdown; a pending update does not run.
        /// </summary>
        public void Dispose()
        {
            lock (m_timer)
            {
                m_timer.Dispose();
            }
        }

        private void TimerCallback(object argState)
        {
            m_callback?.Invoke();
        }
    }
}
