/*
 * Tracks whether the machine can reach the internet and announces each change. OS address-change
 * events, the constructor and query messages from the bus all feed UpdateConnectionStateAsync,
 * which stamps the attempt with a version, pings one or several hosts and passes the result to
 * ApplyConnectionState. That step runs under a lock and drops results older than one already
 * applied. UpdateConnectionState then raises ConnectionStateChanged and posts a
 * NetworkConnectionStateMessage when the state changes or the update is forced. Dispose detaches
 * from the bus and the static OS event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Framework.Messaging;

namespace ALLATO.Framework.Networking;

/// <summary>
/// Posted on the bus each time the monitor announces a state.
/// </summary>
public record struct NetworkConnectionStateMessage(NetworkConnectionState ConnectionState) : IEquatable<NetworkConnectionStateMessage> { }

/// <summary>
/// Asks the monitor to ping this one host and to re-announce its state even if it has not changed.
/// </summary>
public record struct NetworkConnectionStateQueryMessage(string Address = PingAddresses.ADDRESS_GOOGLE) : IEquatable<NetworkConnectionStateQueryMessage> { }

public class NetworkConnectionMonitor : INetworkConnectionStateObserver, IHandleMessage<NetworkConnectionStateQueryMessage>, IIdentifiable, IDisposable
{
        public event Action<NetworkConnectionState> ConnectionStateChanged;

        public NetworkConnectionState ConnectionState { get; protected set; }

        public Guid Id { get; } = Guid.NewGuid();

        private readonly IPingService m_pingService = new PingService(); 

        /// <summary>
        /// The hosts pinged; the setting ALLATO_PING_ADDRESSES (environment, comma separated)
        /// replaces them, e.g. to point runs at this machine.
        /// </summary>
        private static IReadOnlyList<string> s_addresses =>
                Environment.GetEnvironmentVariable("ALLATO_PING_ADDRESSES")?.Split(',') ?? [
                PingAddresses.ADDRESS_GOOGLE,
                PingAddresses.ADDRESS_BAIDU
        ];

        private readonly IMessageBus m_messageBus;

        private readonly object m_stateLock = new object();

        /// <summary>
        /// Incremented once per update attempt, before any ping, so each attempt gets a unique,
        /// ordered number.
        /// </summary>
        private long m_updateVersion;

        /// <summary>
        /// Version of the newest attempt whose result was applied; read and written only under
        /// m_stateLock.
        /// </summary>
        private long m_appliedVersion;

        public NetworkConnectionMonitor(IMessageBus argMessageBus)
        {
                m_messageBus = argMessageBus;

                m_messageBus.Subscribe<NetworkConnectionStateQueryMessage>(this);

                NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

                UpdateConnectionStateAsync(NetworkInterfaceExt.IsAuthenticNetworkAvailable());
        }

        private void NetworkChange_NetworkAddressChanged(object argSender, EventArgs argEventArgs)
        {
                UpdateConnectionStateAsync(NetworkInterfaceExt.IsAuthenticNetworkAvailable());
        }

        private async void UpdateConnectionStateAsync(bool argIsAvailable, bool argForceUpdate = false, string? argAddress = null)
        {
                var version = Interlocked.Increment(ref m_updateVersion);
                // If the interface check already reports no network and the update isn't forced,
                // offline is applied at once without pinging; a forced update pings even with no
                // interface.
                if (!argIsAvailable && !argForceUpdate)
                {
                        ApplyConnectionState(version, argIsAvailable, argForceUpdate);
                        return;
                }

                // With no address, all hosts are pinged in parallel and one reply is enough, so
                // one host failing while another answers still yields online.
                var isAvailable = argAddress is not null
                        ? await m_pingService.SendAsync(argAddress)
                        : (await Task.WhenAll(s_addresses.Select(async address => await m_pingService.SendAsync(address)))).Any(result => result);

                ApplyConnectionState(version, isAvailable, argForceUpdate);
        }

        private void ApplyConnectionState(long argVersion, bool argIsAvailable, bool argForceUpdate)
        {
                lock (m_stateLock)
                {
                        // Example: attempt 1 starts a slow ping and attempt 2 applies offline at
                        // once; when attempt 1's ping returns, 1 < 2, so its result is dropped. A
                        // forced stale result instead re-announces the current state rather than
                        // its own.
                        if (argVersion < m_appliedVersion)
                        {
                                if (!argForceUpdate)
                                {
                                        return;
                                }

                                argIsAvailable = ConnectionState.IsOnline();
                        }
                        else
                        {
                                m_appliedVersion = argVersion;
                        }

                        UpdateConnectionState(argIsAvailable, argForceUpdate);
                }
        }

        private void UpdateConnectionState(bool argIsAvailable, bool argForceUpdate)
        {
                var connectionState = argIsAvailable ? NetworkConnectionState.Online : NetworkConnectionState.Offline;

                // Called only under m_stateLock, so the event and the bus post happen one at a
                // time, in applied order.
                if (ConnectionState == connectionState && !argForceUpdate)
                {
                        return;
                }

                ConnectionState = connectionState;

                ConnectionStateChanged?.Invoke(ConnectionState);

                m_messageBus.Post(new NetworkConnectionStateMessage(ConnectionState));
        }

        public void Handle(NetworkConnectionStateQueryMessage argMessage)
        {
                // Forcing makes the interface result irrelevant and always announces; a null
                // address falls back to pinging all hosts.
                UpdateConnectionStateAsync(NetworkInterfaceExt.IsAuthenticNetworkAvailable(), true, argMessage.Address);
        }

        public void Dispose()
        {
                m_messageBus.Unsubscribe<NetworkConnectionStateQueryMessage>(this);

                // NetworkChange is static, so the handler must be removed or the monitor stays
                // referenced and keeps reacting.
                NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
        }

}

public static class NetworkConnectionStateExt
{
        /// <summary>
        /// True only for Online.
        /// </summary>
        public static bool IsOnline(this NetworkConnectionState argNetworkConnectionState)
        {
                return argNetworkConnectionState is NetworkConnectionState.Online;
        }

        public static bool IsOffline(this NetworkConnectionState argNetworkConnectionState)
        {
                return argNetworkConnectionState is NetworkConnectionState.Offline;
        }
}
