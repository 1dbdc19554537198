/*
 * Turns an event log entry into a report item when it records a hang of a given application and
 * version, and otherwise yields null. TryParse filters on source, event ID, application name and
 * version. ToReport then renders the name and description as text.
 */
using System.Diagnostics;
using System.IO;

namespace ALLATO.Framework.CrashHandling.EventLogEventParsers
{
    public class ApplicationHangEvent : EventLogEventBase
    {
        #region Fields
        public readonly string mAppName;
        public readonly string mDescription;
        #endregion

        #region Constructor
        public ApplicationHangEvent(System.DateTime argEventTime, string appName, string description)
            : base(argEventTime)
        {
            mAppName = appName;
            mDescription = description;
        }
        #endregion

        #region Public
        /// <summary>
        /// Any failure, such as a missing replacement string or a null message, is caught and
        /// turned into null, so callers only need a null check.
        /// </summary>
        public static ApplicationHangEvent TryParse(EventLogEntry argE, string argAppName, string argAppVersion)
        {
            try
            {
                // Source
                if (argE.Source != "Application Hang")
                {
                    return null;
                }

                // InstanceID
                if (InstanceID2EventId(argE.InstanceId) != 1002)
                {
                    return null;
                }

                // Only the first line of the message becomes the description. The application name
                // in replacement string 0 is compared ignoring case, while the version in string 1
                // must match exactly, including case.
                using (StringReader reader = new StringReader(argE.Message))
                {
                    string description = reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();

                    // arg name on Replacement string index: 0 
                    if (!argE.ReplacementStrings[0].Equals(argAppName, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        return null;
                    }

                    // version on Replacement string index: 1 
                    string version = argE.ReplacementStrings[1];
                    if (!argAppVersion.Equals(version))
                    {
                        return null;
                    }

                    return new ApplicationHangEvent(argE.TimeGenerated, argAppName, description);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Three lines, each ending in a newline: a heading, the application name and the
        /// description.
        /// </summary>
        public override string ToReport()
        {
            return ("ApplicationHangEvent: " + System.Environment.NewLine +
                    mAppName + System.Environment.NewLine +
                    mDescription + System.Environment.NewLine
                    ); 
            
        }
        #endregion
    }
}
