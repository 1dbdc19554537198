/*
 * Runs an update handler on a dedicated long-running task, coalescing requests and spacing runs
 * apart. UpdateSoon signals an AutoResetEvent, and the worker wakes. While paused it only
 * remembers the request; otherwise it invokes the handler and sleeps for the minimum interval. The
 * event holds one pending signal, so any number of requests made during a run or sleep cause one
 * further run. Disposal sets the stop flag and signals so the worker leaves its loop.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DelayedUpdates
{
    public class DelayedUpdater : Disposable
    {
        private readonly AutoResetEvent   m_updateEvent = new AutoResetEvent(false);
        private readonly TimeSpan         m_minTimeBetweenUpdates;
        private readonly string           m_taskName;
        private readonly object           m_pauseLock = new object();

        private volatile bool                       m_stopRunning;
        private volatile bool                       m_paused;
        /// <summary>
        /// Set by the worker when a signal arrives while paused; Unpause reads and clears it under
        /// m_pauseLock.
        /// </summary>
        private volatile bool                       m_updataWhenUnpausing;
        private Action                              m_updateHandler;

        public DelayedUpdater(Action argUpdateHandler, DelayedUpdaterSettings argSettings)
            : this(argUpdateHandler, argSettings.MinTimeBetweenUpdates, argSettings.TaskName, argSettings.StartPaused)
        { }

        public DelayedUpdater(Action argUpdateHandler, TimeSpan argMinTimeBetweenUpdates, string argTaskName, bool argStartPaused = false)
        {
            m_paused = argStartPaused;
            m_updateHandler = argUpdateHandler;
            m_minTimeBetweenUpdates = argMinTimeBetweenUpdates;
            m_taskName = argTaskName;
            Log.LogLineApplication("DelayedUpdater '" + m_taskName + "' started");

            Task.Factory.StartNew(() => PerformUpdate(m_taskName), TaskCreationOptions.LongRunning);
        }

        public void Pause()
        {
            if (m_stopRunning)
                return;

            lock (m_pauseLock)
            {
                m_paused = true;
            }
        }

        public void Unpause()
        {
            if (m_stopRunning)
                return;

            bool updateWhenUnpausing;

            // Reading and clearing the flag under the same lock the worker uses to set it means a
            // request made while paused cannot slip between the two threads.
            lock (m_pauseLock)
            {
                m_paused = false;
                updateWhenUnpausing = m_updataWhenUnpausing;
                m_updataWhenUnpausing = false;
            }

            // The deferred update is handed to the worker thread, not run on the calling thread.
            if (updateWhenUnpausing)
                m_updateEvent.Set();
        }

        public void UpdateSoon()
        {
            if (m_stopRunning)
                return;

            m_updateEvent.Set();
        }

        private void PerformUpdate(string argTaskName)
        {
            Thread.CurrentThread.Name = argTaskName;

            while (!m_stopRunning)
            {
                // Example with a 500 ms minimum: ten UpdateSoon calls within 100 ms give one run
                // at once and, since later calls left the event set, a second run after the 500 ms
                // sleep.
                m_updateEvent.WaitOne();

                // After disposal, continue returns to the loop condition, which now ends the loop.
                if (m_stopRunning)
                    continue;

                lock (m_pauseLock)
                {
                    if (m_paused)
                    {
                        // Remembered instead of run, so Unpause can request it later.
                        m_updataWhenUnpausing = true;
                        continue;
                    }
                }

                PerformUpdateInvoke();
                // The sleep follows every run, including one whose handler threw, so runs start at
                // least this far apart.
                Thread.Sleep(m_minTimeBetweenUpdates);
            }

            Log.LogLineApplication("DelayedUpdater '" + m_taskName + "' PerformUpdate ended");
        }

        private void PerformUpdateInvoke()
        {
            if (m_stopRunning)
                return;

            try
            {
                m_updateHandler?.Invoke();
            }
            catch (ThreadAbortException threadAbortException)
            {
                Log.LogException(Log.TraceLevel.Normal, Log.TraceTag.Application, threadAbortException, "PerformUpdate failed in DelayedUpdater had a ThreadAbortException usually that only happens in the unittests");
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("PerformUpdate failed in DelayedUpdater: " + exception);
            }
        }

        protected override void ReleaseManagedResources()
        {
            if (!m_stopRunning)
            {
                // The flag is set before signalling so the woken worker sees it and exits instead
                // of running the handler.
                m_stopRunning = true;
                m_updateEvent.Set(); // Causes the update event to end
                m_updateHandler = null;
            }

            Log.LogLineApplication("DelayedUpdater '" + m_taskName + "' disposed");
        }
    }
}
