/*
 * Covers three threading helpers. A SuspendableTaskQueue on a dedicated FIFO thread must hold
 * added work while suspended. An ActionQueue must run actions in order and carry on past one that
 * throws. A ThreadSafeCachedValue must compute its value once until it is invalidated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Framework.Threading;
using ALLATO.Framework.Threading.TaskSchedulers;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class TaskQueueTests
    {
        [Fact]
        public void ASuspendedQueueHoldsItsActionsUntilResumed()
        {
            var scheduler = new DedicatedThreadFIFOTaskScheduler("TaskQueueTests", ThreadPriority.Normal);
            using (var queue = new SuspendableTaskQueue("suspendable", TimeSpan.FromSeconds(1), scheduler))
            {
                var ran = new ManualResetEventSlim();
                // Suspend comes before AddAction, so the action is added to a queue that is
                // already suspended.
                queue.Suspend();
                queue.AddAction(() => { ran.Set(); return Task.CompletedTask; });

                // If the signal does not arrive within 300 ms, the test takes that as the action
                // being held back.
                Assert.False(ran.Wait(TimeSpan.FromMilliseconds(300)));
                queue.Resume();
                Assert.True(ran.Wait(TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void AnActionQueueRunsActionsInOrderPastAFailingOne()
        {
            var done = new ManualResetEventSlim();
            var order = new List<int>();
            using (var queue = new ActionQueue("ordered", TimeSpan.FromSeconds(1)))
            {
                queue.AddAction(() => order.Add(1));
                queue.AddAction(() => throw new InvalidOperationException());
                // Only the last action signals, so the wait ends only after the failing action has
                // been passed.
                queue.AddAction(() => { order.Add(2); done.Set(); });

                Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
            }

            // The order is checked after the using block has disposed the queue. The throwing
            // action adds nothing, so the list holds just 1 and 2.
            Assert.Equal(new[] { 1, 2 }, order);
        }

        [Fact]
        public void ACachedValueIsComputedOnceUntilInvalidated()
        {
            var computations = 0;
            // The factory returns an incrementing counter, so the value shows how many times it
            // was computed: 1, still 1 on a second read, then 2 after Invalidate.
            var cached = new ThreadSafeCachedValue<int>(() => ++computations);

            Assert.Equal(1, cached.Value);
            Assert.Equal(1, cached.Value);
            cached.Invalidate();
            Assert.Equal(2, cached.Value);
        }
    }
}
