using Xunit;

namespace ALLATO.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void CrashReporterLoads()
        {
            Assert.NotNull(new CrashReporter.CSendEmailImpl());
        }
    }
}
