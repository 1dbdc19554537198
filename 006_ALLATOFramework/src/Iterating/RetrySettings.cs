/*
 * Pairs the wait between attempts with the retry count that Retry uses. A default value allows one
 * attempt only.
 */
using System;

namespace ALLATO.Framework.Iterating
{
    public struct RetrySettings
    {
        public TimeSpan Interval   { get; }
        public int      MaxRetries { get; }


        public RetrySettings(TimeSpan argInterval, int argMaxRetries)
        {
            Interval   = argInterval;
            MaxRetries = argMaxRetries;
        }
    }
}
