using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ALLATO.Framework.Networking
{
	/// <summary>Pings a host with System.Net.NetworkInformation.Ping; any failure counts as no answer.</summary>
	public class PingService : IPingService
	{
		public bool Send(string argAddress = PingAddresses.ADDRESS_GOOGLE, int argTimeoutInMilliseconds = 3000)
		{
			try
			{
				using (var ping = new Ping())
				{
					return ping.Send(argAddress, argTimeoutInMilliseconds)?.Status == IPStatus.Success;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public async Task<bool> SendAsync(string argAddress = PingAddresses.ADDRESS_GOOGLE, int argTimeoutInMilliseconds = 3000)
		{
			try
			{
				using (var ping = new Ping())
				{
					return (await ping.SendPingAsync(argAddress, argTimeoutInMilliseconds).ConfigureAwait(false))?.Status == IPStatus.Success;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public static class NetworkInterfaceExt
	{
		/// <summary>True when an interface other than loopback or a tunnel is up.</summary>
		public static bool IsAuthenticNetworkAvailable()
		{
			try
			{
				return NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
					networkInterface.OperationalStatus == OperationalStatus.Up
					&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
					&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
			}
			catch (NetworkInformationException)
			{
				return false;
			}
		}
	}
}
