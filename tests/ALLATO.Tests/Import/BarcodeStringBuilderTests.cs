/*
 * Checks the timed barcode builder created by TimedBarcodeStringBuilderFactory. Keys appended in
 * quick succession must come out as a single MessageStringFound event, and that event must reach
 * the handler through the delegate handed to the factory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using ALLATO.Core.Barcode;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class BarcodeStringBuilderTests
    {
        [Fact]
        public void KeysTypedQuicklyBecomeOneMessageOnTheMainThread()
        {
            var dispatched = 0;
            // The delegate given to the factory counts each hand-off and runs the action at once.
            // The count must end at 1: one hand-off for the whole message.
            var builder = new TimedBarcodeStringBuilderFactory(argAction => { Interlocked.Increment(ref dispatched); argAction(); },
                TimeSpan.FromMilliseconds(200)).Create();
            var messages = new List<IReadOnlyList<Key>>();
            var found = new ManualResetEventSlim();
            builder.MessageStringFound += argMessage => { messages.Add(argMessage); found.Set(); };

            builder.Append(Key.D1);
            builder.Append(Key.D2);
            builder.Append(Key.Enter);
            // Right after the keys are appended the buffer is not yet processed. The message comes
            // later, with 200 ms passed to the factory, so the test waits for the event and then
            // spins until the flag turns true.
            Assert.False(builder.IsBufferFullyProcessed);

            Assert.True(found.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(new[] { Key.D1, Key.D2, Key.Enter }, Assert.Single(messages));
            Assert.Equal(1, dispatched);
            Assert.True(SpinWait.SpinUntil(() => builder.IsBufferFullyProcessed, 5000));
        }
    }
}
