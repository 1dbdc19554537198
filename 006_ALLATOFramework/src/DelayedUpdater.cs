/*
 * Runs a handler on a dedicated worker thread whenever UpdateSoon signals it, then sleeps the
 * worker for a minimum interval before it can run again. Signals that arrive while the handler
 * runs or sleeps merge into a single further run, because the AutoResetEvent holds at most one
 * signal. Pause makes the worker note a pending update instead of running it, and Unpause signals
 * the worker again if one was noted. Disposal sets a stop flag and wakes the worker so its loop
 * can end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
    /// <summary>
    ///     Class to delayedly update a certain object.
    /// </summary>
    public class DelayedUpdater : Disposable
    {
        /// <summary>
        /// An AutoResetEvent frees one waiter and then resets, so three UpdateSoon calls made
        /// before the worker reaches WaitOne produce one handler run.
        /// </summary>
        [NotNull] private readonly AutoResetEvent m_updateEvent = new AutoResetEvent(false);

        /// <summary>
        /// Guards m_paused and m_updataWhenUnpausing together, so the worker's pause check and
        /// Unpause cannot interleave and lose a pending update.
        /// </summary>
        [NotNull] private readonly object m_pauseLock = new object();
        private readonly TimeSpan         m_minTimeBetweenUpdates;
        private volatile bool             m_stopRunning;
        private volatile bool             m_paused;
        private volatile bool             m_updataWhenUnpausing;

        private Action m_updateHandler;

        /// <summary>
        ///     contructor
        /// </summary>
        /// <param name="argUpdateHandler">
        ///     the action that should be performed for delayedly updating
        /// </param>
        /// <param name="argMinTimeBetweenUpdates">
        ///     the minimum time that is always guaranteed to be
        ///     between two calls to argUpdateHandler
        /// </param>
        public DelayedUpdater(
            Action   argUpdateHandler,
            TimeSpan argMinTimeBetweenUpdates,
            bool     argStartPaused = false)
        {
            m_paused                = argStartPaused;
            m_updateHandler         = argUpdateHandler;
            m_minTimeBetweenUpdates = argMinTimeBetweenUpdates;

            // LongRunning asks for a dedicated thread, which suits a loop that blocks in WaitOne
            // and Thread.Sleep for the updater's whole life.
            Task.Factory.StartNew(PerformUpdate, TaskCreationOptions.LongRunning);
        }

        public void Pause()
        {
            if (m_stopRunning)
                return;

            lock (m_pauseLock)
                m_paused = true;
        }

        public void Unpause()
        {
            if (m_stopRunning)
                return;

            bool updataWhenUnpausing;

            lock (m_pauseLock)
            {
                m_paused              = false;
                // Read and cleared under the lock, so a pending update is handed back only once.
                updataWhenUnpausing   = m_updataWhenUnpausing;
                m_updataWhenUnpausing = false;
            }

            if (updataWhenUnpausing)
            {
                // The pending update is handed to the worker thread, not run on the caller's
                // thread.
                m_updateEvent.Set();
            }
        }

        /// <summary>
        ///     update soon
        /// </summary>
        public void UpdateSoon()
        {
            if (m_stopRunning)
                return;

            m_updateEvent.Set();
        }

        private void PerformUpdate()
        {
            while (!m_stopRunning)
            {
                // Blocks until UpdateSoon, Unpause or disposal sets the event.
                m_updateEvent.WaitOne();

                // Continuing returns to the while check, which now ends the loop.
                if (m_stopRunning)
                    continue;

                lock (m_pauseLock)
                {
                    if (m_paused)
                    {
                        // WaitOne has already consumed the signal, so this flag is the only record
                        // that an update is owed.
                        m_updataWhenUnpausing = true;

                        continue;
                    }
                }

                PerformUpdateInvoke();

                // The gap is enforced by sleeping after the run; with 500 ms, a signal during the
                // sleep leaves the event set, and the next run starts right after the sleep.
                Thread.Sleep(m_minTimeBetweenUpdates);
            }
        }

        private void PerformUpdateInvoke()
        {
            if (m_stopRunning)
                return;

            try
            {
                m_updateHandler?.Invoke();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so one failing handler call does not stop
                // the worker loop.
                Log.LogLineAndDebugFail("PerformUpdate failed in DelayedUpdater: " + ex);
            }
        }

        protected override void ReleaseManagedResources()
        {
            if (!m_stopRunning)
            {
                m_stopRunning = true;
                // Wakes a worker blocked in WaitOne so it sees the stop flag and exits.
                m_updateEvent.Set();
                m_updateHandler = null;
            }
        }
    }
}
