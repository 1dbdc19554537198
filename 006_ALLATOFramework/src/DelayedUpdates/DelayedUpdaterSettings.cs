/*
 * Immutable bundle of the minimum time between updates, the worker task name and whether to start
 * paused, passed to the DelayedUpdater constructor that forwards each value.
 */
using System;

namespace ALLATO.Framework.DelayedUpdates
{
    public class DelayedUpdaterSettings
    {
        public DelayedUpdaterSettings(TimeSpan argMinTimeBetweenUpdates, string argTaskName, bool argStartPaused = false)
        {
            MinTimeBetweenUpdates = argMinTimeBetweenUpdates;
            TaskName              = argTaskName;
            StartPaused           = argStartPaused;
        }

        public TimeSpan MinTimeBetweenUpdates { get; }
        public string   TaskName              { get; }
        public bool     StartPaused           { get; }
    }
}
