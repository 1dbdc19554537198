/*
 * Base for parsed event log entries. It stores the entry's time, requires a text report, and
 * supplies the event-ID masking that the parsers share.
 */
using System;

namespace ALLATO.Framework.CrashHandling.EventLogEventParsers
{
    public abstract class EventLogEventBase
    {
        #region Constructor
        protected EventLogEventBase(DateTime argEventTime)
        {
            mArgEventTime = argEventTime;
        }


        #region Fields
        private readonly DateTime mArgEventTime;
        #endregion

        #region Properties
        public DateTime EventTime
        {
            get { return mArgEventTime; }
        }
        #endregion

        #region Abstract

        public abstract string ToReport();

        #endregion

        #region Static Members
        /// <summary>
        /// AKA should be
        /// AppInstanceID = c.GetEventId(argEventLogEntry.InstanceId, "InstanceID");
        /// </summary>
        public static long InstanceID2EventId(long instanceID)
        {
            // Keeps the low 30 bits and clears the top two; for example, 0x400003EA becomes 0x3EA,
            // which is 1002.
            return instanceID & 0x3FFFFFFF;
        }
        #endregion

    }
}
#endregion
