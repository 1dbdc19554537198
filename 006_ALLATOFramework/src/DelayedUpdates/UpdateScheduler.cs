/*
 * Keeps registered updatees and, on ScheduleUpdate, has a DelayedUpdater call Update on each in
 * registration order on its worker thread. Requests are coalesced and runs start at least the
 * given interval apart, half a second by default. The list's lock makes Register and Unregister
 * wait while a pass runs.
 */
using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DelayedUpdates
{
    public class UpdateScheduler : IUpdateScheduler, IDisposable
    {
        [NotNull] protected readonly IList<IUpdatee> m_updatees = new List<IUpdatee>();
        [NotNull] protected readonly DelayedUpdater  m_delayedUpdater;

        public UpdateScheduler([NotNull] string argUpdaterName, TimeSpan? argTimeSpan = null)
        {
            var timeSpan = argTimeSpan ?? TimeSpan.FromSeconds(0.5);
            m_delayedUpdater = new DelayedUpdater(Update, new DelayedUpdaterSettings(timeSpan, argUpdaterName));
        }

        private void Update()
        {
            lock (m_updatees)
            {
                // Monitor locks are reentrant, so an updatee registering or unregistering from its
                // own Update would change the list during this foreach, which List<T> rejects with
                // an exception.
                foreach (var updatee in m_updatees)
                    updatee.Update();
            }
        }

        public void ScheduleUpdate()
        {
            if (m_delayedUpdater.IsDisposing || m_delayedUpdater.IsDisposed)
                return;

            m_delayedUpdater.UpdateSoon();
        }

        public void Register(IUpdatee argUpdatee)
        {
            lock (m_updatees)
            {
                if (m_updatees.Contains(argUpdatee))
                    return;

                m_updatees.Add(argUpdatee);
            }
        }

        public void Unregister(IUpdatee argUpdatee)
        {
            lock (m_updatees)
            {
                if (!m_updatees.Contains(argUpdatee))
                    return;

                m_updatees.Remove(argUpdatee);
            }
        }

        public void Dispose()
        {
            // The updater is disposed first so no new pass starts; a copy is iterated because
            // Unregister removes from m_updatees.
            m_delayedUpdater.Dispose();

            foreach (var updatee in new List<IUpdatee>(m_updatees))
                Unregister(updatee);
        }
    }
}
