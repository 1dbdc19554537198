/*
 * Tracks instances of T through weak references so the helper itself never keeps them alive.
 * AddInstance stores each object with an increasing id. A thread-pool timer fires every five
 * seconds and forces full garbage collections. It then walks the list under the same lock, writes
 * one report line per entry, and drops entries whose target is gone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DebugHelpers
{
    public class LeakDebugHelper<T> where T : class
    {
        [NotNull] private readonly List<InstanceInfo> m_instances = new List<InstanceInfo>();

        /// <summary>
        /// Shared id counter; Interlocked.Increment makes the first id 1.
        /// </summary>
        private        int    m_nextId;

        /// <summary>
        /// Held in a field so the timer stays reachable, because an unreferenced
        /// System.Threading.Timer can be collected and stop firing.
        /// </summary>
        [NotNull, UsedImplicitly]
        private readonly Timer  m_timer;

        public LeakDebugHelper()
        {
            m_timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        public void AddInstance(T argObj)
        {
            lock (m_instances)
                m_instances.Add(new InstanceInfo
                                {
                                    Id       = Interlocked.Increment(ref m_nextId),
                                    Instance = new WeakReference<T>(argObj)
                                });
        }

        private void TimerCallback(object argState)
        {
            GC.Collect(); // Collect does not collect everything: https://stackoverflow.com/questions/3785497/garbage-collector-finalizers
            // Waiting for finalizers between collections lets objects whose finalizers have now
            // run be reclaimed by the next Collect.
            GC.WaitForPendingFinalizers();
            GC.Collect(); // Collect does not collect everything: https://stackoverflow.com/questions/3785497/garbage-collector-finalizers
            GC.WaitForPendingFinalizers();
            GC.Collect(); // Collect does not collect everything: https://stackoverflow.com/questions/3785497/garbage-collector-finalizers

            var text = new StringBuilder();
            text.AppendLine("----(LeakDebugHelper<" + typeof(T) + ">)-------------------");

            // Collected entries are removed after the loop, because removing from a List<T> inside
            // its foreach throws InvalidOperationException.
            var toRemove = new List<InstanceInfo>();

            lock (m_instances)
            {
                foreach (var instanceInfo in m_instances)
                {
                    if (!instanceInfo.Instance.TryGetTarget(out var target))
                    {
                        text.AppendLine(" " + instanceInfo.Id + ") has been gc'ed!");
                        toRemove.Add(instanceInfo);
                    }
                    else
                    {
                        text.AppendLine(" " + instanceInfo.Id + ") " + target);
                    }
                }

                foreach (var instanceInfo in toRemove)
                    m_instances.Remove(instanceInfo);
            }

            text.AppendLine("----------------------------------------------------------------------");
            text.AppendLine(string.Empty);
        }

        private class InstanceInfo
        {
            public int              Id;
            public WeakReference<T> Instance;
        }
    }
}
