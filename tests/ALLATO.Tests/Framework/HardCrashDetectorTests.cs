/*
 * Simulates two application runs that share one marker folder. The first run finds no leftovers
 * and then deletes only its "closed" marker, leaving the "running" marker in place. The second run
 * must report that marker among the leftovers and must have a last-run date.
 */
using System;
using System.IO;
using ALLATO.Framework.CrashHandling;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class HardCrashDetectorTests
    {
        [Fact]
        public void AMarkerLeftByARunThatEndedHardIsReportedNextRun()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var firstRun = new HardCrashDetector();
                Assert.Empty(firstRun.InitializeAndReturnNonDeletedFilenamesFromLastRun(root, "bsod.marker", "running.marker", "closed.marker"));
                firstRun.DeleteFile("closed.marker");

                var secondRun = new HardCrashDetector();
                var leftOver = secondRun.InitializeAndReturnNonDeletedFilenamesFromLastRun(root, "bsod.marker", "running.marker", "closed.marker");

                Assert.Contains("running.marker", leftOver);
                Assert.DoesNotContain("closed.marker", leftOver);
                Assert.NotNull(secondRun.LastRunDate);
            }
            finally
            {
                // This static call clears the keep-alive list the detectors use, so other tests do
                // not start with it. It runs before the folder is deleted.
                HardCrashDetector.ClearKeepAliveListForUnitTests();
                Directory.Delete(root, true);
            }
        }
    }
}
