/*
 * Exercises two deferred-work helpers. A DelayedUpdater started paused must merge repeated
 * requests into one run, made off the calling thread after Unpause. A CallBackLater must keep
 * running queued callbacks after one of them throws.
 */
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
            var callingThread = Thread.CurrentThread;
            var ranOnCallingThread = false;
            // The callback records whether it ever ran on the test thread and counts its runs with
            // Interlocked, because it is expected to run on another thread. With a zero delay,
            // only the pause holds it back.
            using (var updater = new DelayedUpdater(() => { ranOnCallingThread |= Thread.CurrentThread == callingThread; Interlocked.Increment(ref updates); }, TimeSpan.Zero, "DelayedUpdaterTests", argStartPaused: true))
            {
                updater.UpdateSoon();
                updater.UpdateSoon();
                // The 300 ms wait gives a paused updater time to run by mistake before the test
                // asserts that nothing ran.
                Thread.Sleep(300);
                Assert.Equal(0, updates);

                updater.Unpause();
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref updates) > 0, 5000));
                // Waiting again after the first run catches a second run caused by the two
                // UpdateSoon calls.
                Thread.Sleep(300);
                Assert.Equal(1, updates);
                Assert.False(ranOnCallingThread);
            }
        }

        [Fact]
        public void ACallbackThatThrowsDoesNotStopTheOthers()
        {
            using (var ran = new ManualResetEventSlim())
            using (var later = new CallBackLater(10))
            {
                // The throwing callback is queued first, so the second callback can only signal if
                // the failure does not stop the queue.
                later.CallThisLater(() => throw new InvalidOperationException(), "throws");
                later.CallThisLater(() => ran.Set(), "runs");

                Assert.True(ran.Wait(TimeSpan.FromSeconds(5)));
            }
        }
    }
}
