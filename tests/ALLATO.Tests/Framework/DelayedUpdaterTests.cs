using System;
using System.Threading;
using ALLATO.Framework.DelayedUpdates;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class DelayedUpdaterTests
    {
        [Fact]
        public void AnUpdateAskedForWhilePausedRunsOnceOnUnpause()
        {
            var updates = 0;
            using (var updater = new DelayedUpdater(() => Interlocked.Increment(ref updates), TimeSpan.Zero, "DelayedUpdaterTests", argStartPaused: true))
            {
                updater.UpdateSoon();
                updater.UpdateSoon();
                Thread.Sleep(300);
                Assert.Equal(0, updates);

                updater.Unpause();
                Assert.Equal(1, updates);
            }
        }
    }
}
