/*
 * Checks that a StopwatchTimer counts the time spent inside its using block and stops once
 * disposed, by reading it before and after a further sleep.
 */
using System.Threading;
using ALLATO.Framework.DebugHelpers;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class DebugTimerTests
    {
        [Fact]
        public void AStopwatchTimerMeasuresItsScopeAndStopsOnDispose()
        {
            var timer = new StopwatchTimer("scope");
            using (timer)
            {
                Thread.Sleep(50);
            }

            var elapsed = timer.ElapsedMilliseconds;
            Thread.Sleep(50);

            // The lower bound of 40 leaves slack below the 50 ms sleep and the wide upper bound
            // allows for a slow machine. The second read must match, which shows the disposed
            // timer no longer advances.
            Assert.InRange(elapsed, 40, 5000);
            Assert.Equal(elapsed, timer.ElapsedMilliseconds);
        }
    }
}
