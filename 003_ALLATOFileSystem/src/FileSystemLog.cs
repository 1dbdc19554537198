/*
 * Routes file-system log text through one private formatter, which fills the format placeholders
 * from the arguments and writes the line to the framework log under the FileSystem tag. It uses
 * Trace level when trace-only is asked and Debug otherwise. Calls to the DEBUG_FILE_SYSTEM
 * variants are left out of builds where that symbol is undefined.
 */
using System.Diagnostics;
using ALLATO.Framework;

namespace ALLATO.FileSystem
{
    internal static class FileSystemLog
    {
        private static void LogMessage(string argMessage, bool argFail, bool argTraceOnly, params object[] argData)
        {
            // Any exception here, such as a format string with more placeholders than supplied
            // arguments, is swallowed, so logging never throws to the caller.
            try
            {
                Log.LogLine(argTraceOnly ? Log.TraceLevel.Trace : Log.TraceLevel.Debug, Log.TraceTag.FileSystem, string.Format(argMessage, argData));
            }
            catch
            { }
        }

        /// <summary>Output some text to the LogControl</summary>
        public static void LogLine(string argMessage, params object[] argData)
        {
            // Passing false selects Debug level rather than Trace.
            LogLine(false, argMessage, argData);
        }

        /// <summary>Output some text to the LogControl</summary>
        public static void LogLine(bool argTraceOnly, string argMessage, params object[] argData)
        {
            LogMessage(argMessage, false, argTraceOnly, argData);
        }

        /// <summary>Output some text to the LogControl</summary>
        public static void LogLineAndDebugFail(string argMessage, params object[] argData)
        {
            LogMessage(argMessage, true, false, argData);
        }

        /// <summary>Output specific debug text to the LogControl</summary>
        [Conditional("DEBUG_FILE_SYSTEM")]
        public static void LogDebugFileSystemLine(string argMessage, params object[] argData)
        {
            LogMessage(argMessage, false, false, argData);
        }

        /// <summary>Output specific debug text to the LogControl</summary>
        [Conditional("DEBUG_FILE_SYSTEM")]
        public static void LogDebugFileSystemLineAndFail(string argMessage, params object[] argData)
        {
            LogMessage(argMessage, true, false, argData);
        }
    }
}
