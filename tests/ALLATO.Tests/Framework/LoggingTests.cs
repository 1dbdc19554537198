/*
 * Checks that the static logger filters by trace level. With the level set to Warning, an Error
 * line must reach the file with its format argument applied and a Debug line must not, alongside
 * the startup line that CreateLogFile writes.
 */
using System;
using System.IO;
using ALLATO.Framework;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class LoggingTests
    {
        [Fact]
        public void LinesUpToTheTraceLevelReachTheLogFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Log.Logging.ApplicationTraceLevel = Log.TraceLevel.Warning;
            Assert.True(Log.Logging.CreateLogFile(path, "ALLATO", "1.0", "here"));

            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Database, "written {0}", 1);
            Log.LogLine(Log.TraceLevel.Debug, Log.TraceTag.Database, "filtered");
            // The file is read only after Terminate, and at that point every line that passed the
            // filter is expected to be in it.
            Log.Logging.Terminate();

            var text = File.ReadAllText(path);
            File.Delete(path);
            Assert.Contains("Application started, version ALLATO 1.0", text);
            Assert.Contains("written 1", text);
            Assert.DoesNotContain("filtered", text);
        }
    }
}
