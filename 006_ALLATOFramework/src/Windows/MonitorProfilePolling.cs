/*
 * Every five seconds, on a timer thread, reads the profile path of each connected screen. It
 * raises ProfilesUpdated when that screen-to-path map differs from the one seen on the previous
 * tick. The single shared instance starts polling when the class is first used. Because the stored
 * map starts empty, the first successful tick with any screen present raises the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.Windows
{
    internal class MonitorProfilePolling
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);
        private readonly System.Threading.Timer m_pollTimer;
        private Dictionary<Screen, string> m_lastProfiles = new Dictionary<Screen, string>();

        private MonitorProfilePolling()
        {
            m_pollTimer = new System.Threading.Timer(m_pollTimer_Tick, null, PollInterval, PollInterval);
        }

        private void m_pollTimer_Tick(object argSender)
        {
            try
            {
                // Stops the timer while this tick runs so a slow profile lookup cannot overlap the
                // next tick; the timer is restarted below whether or not the tick succeeds.
                m_pollTimer.Change(-1, -1);

                var currentProfiles = Screen.AllScreens.ToDictionary(s => s, MonitorHelper.MonitorProfilePath);

                // A map differs when a screen is added, a screen is removed or a screen's path
                // changes.
                if (!DictionariesEquals(currentProfiles, m_lastProfiles))
                    EventHandlerEx.RaiseEvent(ProfilesUpdated, this);

                // This line is skipped when the lookup throws, so the next tick still compares
                // against the last map that was read successfully.
                m_lastProfiles = currentProfiles;
            }
            catch { }
            finally
            {
                m_pollTimer.Change(PollInterval, PollInterval);
            }
        }

        private static bool DictionariesEquals<K, V>(Dictionary<K, V> argA, Dictionary<K, V> argB)
        {
            if (argA == null || argB == null)
                return (argA == argB);

            if (argA.Count != argB.Count)
                return false;

            foreach (var kvp in argA)
            {
                V value;
                if (!argB.TryGetValue(kvp.Key, out value))
                    return false;
                if (!EqualityComparer<V>.Default.Equals(kvp.Value, value))
                    return false;
            }

            return true;
        }

        public event EventHandler ProfilesUpdated;
        /// <summary>
        /// Static initializers run in textual order, so PollInterval above is already set when this
        /// constructor starts the timer.
        /// </summary>
        public static readonly MonitorProfilePolling Instance = new MonitorProfilePolling();
    }
}
