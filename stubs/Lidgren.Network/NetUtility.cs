// Replaces Lidgren.Network, which no package registry serves: enums, exception and address helpers.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lidgren.Network
{
	public enum NetDeliveryMethod : byte
	{
		ReliableOrdered
	}

	public enum NetIncomingMessageType
	{
		StatusChanged,
		UnconnectedData,
		ConnectionApproval,
		Data,
		DiscoveryRequest,
		VerboseDebugMessage,
		DebugMessage,
		WarningMessage,
		ErrorMessage
	}

	/// <summary>
	/// This stub has only four states, so Connected is 2 and Disconnected is 3. Lidgren has more
	/// states, such as Disconnecting, and numbers these differently.
	/// </summary>
	public enum NetConnectionStatus : byte
	{
		None,
		InitiatedConnect,
		Connected,
		Disconnected
	}

	public enum NetPeerStatus
	{
		NotRunning,
		Running
	}

	public class NetException : Exception
	{
		public NetException(string _strMessage) : base(_strMessage) { }
	}

	public static class NetUtility
	{
		public static IPAddress Resolve(string _strHost)
		{
			IPAddress address;
			if (IPAddress.TryParse(_strHost, out address)) return address;
			return Dns.GetHostAddresses(_strHost).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
		}

		/// <summary>
		/// Gets this machine's IPv4 address on its first working network interface, or null
		/// </summary>
		public static IPAddress GetMyAddress(out IPAddress _mask)
		{
			_mask = null;
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
				foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (info.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						_mask = info.IPv4Mask;
						return info.Address;
					}
				}
			}
			return null;
		}
	}
}
