/*
 * Turns a Windows Error Reporting event log entry into a report item when it matches a given
 * application and version, and otherwise yields null. TryParse is the only way to create one,
 * since the constructor is private. It reads fixed positions in the replacement strings, rejects
 * transient hang reports and keeps several of those strings for ToReport.
 */
using System.Diagnostics;
using System.Linq;

namespace ALLATO.Framework.CrashHandling.EventLogEventParsers
{
    public class WindowsErrorReportingEvent : EventLogEventBase
    {
        #region Constructor


        private WindowsErrorReportingEvent(System.DateTime argEventTime, string argAppName, string description, string moduleName, string moduleVersion, string problemSignature, string problemCategory)
            : base(argEventTime)
        {
            ArgAppName = argAppName;
            Description = description;
            ModuleName = moduleName;
            ModuleVersion = moduleVersion;
            ProblemSignature = problemSignature;
            ProblemCategory = problemCategory;
        }

        #region Fields
        public readonly string ArgAppName;
        public readonly string ProblemCategory;
        public readonly string Description;
        public readonly string ModuleName;
        public readonly string ModuleVersion;
        public readonly string ProblemSignature;


        #endregion

        #endregion

        #region Public

        /// <summary>
        /// Needs at least ten replacement strings. Fewer strings, a null string at a compared
        /// index, or any other exception makes it return null.
        /// </summary>
        public static WindowsErrorReportingEvent TryParse(EventLogEntry argE, string argAppName, string argAppVersion)
        {
            try
            {
                // Source
                if (argE.Source != "Windows Error Reporting")
                {
                    return null;
                }

                // InstanceID
                if (InstanceID2EventId(argE.InstanceId) != 1001)
                {
                    return null;
                }
                // Fixed positions: string 2 is the category, 5 must equal the application name
                // ignoring case, 6 must equal the version exactly, and 8 and 9 are kept as the
                // module name and version.
                string problemCategory = argE.ReplacementStrings[2];
                string version = argE.ReplacementStrings[5];
                string problemSignature = argE.ReplacementStrings[6];
                string moduleName = argE.ReplacementStrings[8];
                string moduleVersion = argE.ReplacementStrings[9];
                // Joins up to ten strings, starting at index five, one per line.
                string description = string.Join(System.Environment.NewLine, argE.ReplacementStrings.Skip(5).Take(10));

                // arg name on Replacement string index: 5 
                if (!version.Equals(argAppName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }

                // version on Replacement string index: 6
                if (!argAppVersion.Equals(problemSignature))
                {
                    return null;
                }
                // A category of exactly AppHangTransient rejects the entry.
                if (problemCategory.Equals("AppHangTransient"))
                {
                    return null;
                }
                // Arguments are matched by position: the entry's Message becomes Description, and
                // the joined strings become ProblemSignature.
                return new WindowsErrorReportingEvent(argE.TimeGenerated, argAppName, argE.Message, moduleName, moduleVersion, description, problemCategory);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ProblemCategory is not written to the report.
        /// </summary>
        public override string ToReport()
        {
            return ("ApplicationErrorEvent: " + System.Environment.NewLine +
                    ArgAppName + System.Environment.NewLine +
                    Description + System.Environment.NewLine +
                    ModuleName + System.Environment.NewLine +
                    ModuleVersion + System.Environment.NewLine +
                    ProblemSignature + System.Environment.NewLine
                    );
        }
        #endregion
    }

}
