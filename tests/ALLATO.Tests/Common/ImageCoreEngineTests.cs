/*
 * Runs the static image engine through start-up, loading a config file and an empty lens database,
 * logging to a file and shutdown, and checks that the logged line reached the log file.
 */
using System;
using System.IO;
using ALLATO.Common.ImageCore;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    /// <summary>
    /// Test classes in the same xUnit collection never run in parallel, which keeps them from
    /// starting and stopping the shared static engine under each other.
    /// </summary>
    [Collection("Image engine")]
    public class ImageCoreEngineTests
    {
        [Fact]
        public void EngineStartsLoadsItsFilesLogsAndStops()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                var config = Path.Combine(folder, "engine.cfg");
                var lenses = Path.Combine(folder, "lenses.db");
                var log = Path.Combine(folder, "engine.log");
                File.WriteAllText(config, "threads=2");
                File.WriteAllText(lenses, string.Empty);

                Assert.Equal(IC_Result.resOK, ImageCore.StaticInit());
                Assert.True(ImageCore.IsInitialized);
                ImageCore.LoadConfigFile(config);
                ImageCore.LoadLensDatabase(lenses);
                ImageCore.InitializeLogging(log);
                ImageCore.Log("engine started");

                Assert.Equal(IC_Result.resOK, ImageCore.StaticShutdown());
                Assert.False(ImageCore.IsInitialized);
                Assert.Contains("engine started", File.ReadAllText(log));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
