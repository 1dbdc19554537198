/*
 * Creates SQLiteCommand objects. At Debug trace level it also writes each non-query statement,
 * with the calling method's name, file and line, to a dedicated log file under the user's local
 * application data folder. The logger and its file are created lazily on the first logged
 * statement, so nothing is written or created at other trace levels.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core.ModelEntities.Persistency
{
    public static class SQLiteCommandFactory
    {
        [NotNull]
        public static string UserSettingsFolder
        {
            get
            {
                var SettingsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // Falls back to the temp folder when the local application data path is
                // unavailable.
                if (string.IsNullOrEmpty(SettingsFolderPath)) SettingsFolderPath = Path.GetTempPath();

                return Path.Combine(SettingsFolderPath, "BriviVel");
            }
        }

        [NotNull]
        public static string LogDirectoryPath => Path.Combine(UserSettingsFolder, "Logs");

        [NotNull]
        public static string SqlLogFilePath => Path.Combine(LogDirectoryPath, "DataPersistency.log");

        /// <summary>
        /// Lazy with a factory is thread-safe by default, so concurrent first calls still create a
        /// single logger and log file.
        /// </summary>
        private static readonly Lazy<Framework.TraceLog.Logging> s_sqlLogging = new Lazy<Framework.TraceLog.Logging>(() =>
        {
            var loggingInstance = new Framework.TraceLog.Logging("SQL Logging");
            loggingInstance.CreateLogFile(SqlLogFilePath, "BriviVel SQL", "", System.Reflection.Assembly.GetExecutingAssembly().Location);
            return loggingInstance;
        });

        public static SQLiteCommand create(string argSQL)
        {
            LogCommand(argSQL);
            return new SQLiteCommand(argSQL);
        }

        public static SQLiteCommand create(string argSQL, SQLiteConnection argConnection)
        {
            LogCommand(argSQL);
            return new SQLiteCommand(argSQL, argConnection);
        }

        public static SQLiteCommand create(string argSQL, SQLiteConnection argConnection, SQLiteTransaction argTransaction)
        {
            LogCommand(argSQL);
            return new SQLiteCommand(argSQL, argConnection, argTransaction);
        }

        private static StackFrame m_StackFrame;
        private static void LogCommand(string argSQL)
        {
            if (Log.CurrentTraceLevel == Log.TraceLevel.Debug)
            {
                // The check is a case-sensitive prefix test: "SELECT INTO" and anything not
                // starting with uppercase "SELECT" are logged, so a lowercase "select" is logged
                // too.
                if (argSQL.StartsWith("SELECT") == false || argSQL.StartsWith("SELECT INTO"))
                {
                    // Get previous method name
                    m_StackFrame = new StackTrace(true).GetFrame(2);
                    // Frame 0 is LogCommand, frame 1 the create overload and frame 2 its caller.
                    // The file name and line are filled only when debug symbols are available.
                    // "Trace:" is appended to the SQL text with no separator.
                    argSQL = argSQL + "Trace: " + m_StackFrame.GetMethod().Name + " " + m_StackFrame.GetFileName() +
                             ":" + m_StackFrame.GetFileLineNumber();
                    s_sqlLogging.Value.LogLine(Log.TraceLevel.Info, Log.TraceTag.DataPersistency, null, argSQL, true);
                }
            }
        }
    }
}
