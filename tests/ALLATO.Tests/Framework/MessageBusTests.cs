/*
 * Checks the delivery rules of StandardMessageBus. A subscriber without a key gets every posted
 * int whatever key it carries. A keyed subscriber gets only posts with its key. A handler gets
 * nothing after it unsubscribes.
 */
using System;
using System.Collections.Generic;
using ALLATO.Framework.Messaging;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class MessageBusTests
    {
        private sealed class Handler : IHandleMessage<int>
        {
            public Guid Id { get; } = Guid.NewGuid();
            public List<int> Received { get; } = new List<int>();
            public void Handle(int argMessage) => Received.Add(argMessage);
        }

        [Fact]
        public void PostReachesSubscribersAndKeyFiltersApply()
        {
            var bus = new StandardMessageBus();
            var all = new Handler();
            var keyed = new Handler();
            bus.Subscribe(all);
            bus.Subscribe<int, string>(keyed, "a");

            bus.Post(1);
            bus.Post(2, "a");
            bus.Post(3, "b");
            bus.Unsubscribe(all);
            bus.Post(4);

            // 3 arrives although no one subscribed to key "b", because the unkeyed subscription
            // takes everything; 4 is missing because it was posted after Unsubscribe.
            Assert.Equal(new[] { 1, 2, 3 }, all.Received);
            // The keyed handler sees only 2, the one post made with key "a".
            Assert.Equal(new[] { 2 }, keyed.Received);
        }
    }
}
