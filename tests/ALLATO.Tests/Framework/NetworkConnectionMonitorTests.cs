/*
 * Checks that NetworkConnectionMonitor answers a state query posted on the bus by publishing the
 * connection state. The ping addresses come from an environment variable set to the loopback
 * address, and a handler signals when it receives an Online message.
 */
using System;
using System.Threading;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.Networking;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class NetworkConnectionMonitorTests
    {
        private sealed class StateHandler : IHandleMessage<NetworkConnectionStateMessage>
        {
            public Guid Id { get; } = Guid.NewGuid();
            public readonly ManualResetEventSlim Online = new ManualResetEventSlim();
            public void Handle(NetworkConnectionStateMessage argMessage)
            {
                if (argMessage.ConnectionState == NetworkConnectionState.Online)
                    Online.Set();
            }
        }

        [Fact]
        public void AQueryPingsTheGivenHostAndPublishesTheState()
        {
            Environment.SetEnvironmentVariable("ALLATO_PING_ADDRESSES", "127.0.0.1");
            var bus = new StandardMessageBus();
            var handler = new StateHandler();
            bus.Subscribe(handler);

            using (new NetworkConnectionMonitor(bus))
            {
                // The monitor starts out Online and publishes only changes, so an Online message
                // comes from the query's forced update.
                bus.Post(new NetworkConnectionStateQueryMessage("127.0.0.1"));

                // The handler may be called on another thread, so the test waits up to five
                // seconds for the signal instead of checking at once.
                Assert.True(handler.Online.Wait(TimeSpan.FromSeconds(5)));
            }
        }
    }
}
