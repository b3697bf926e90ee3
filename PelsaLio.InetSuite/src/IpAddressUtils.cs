using System;
using System.Net;
using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains static utility members that deal with IP addresses.
	/// </summary>
	public sealed class IpAddressUtils
	{
		/// <summary>
		/// Returns the IP address by host name.
		/// </summary>
		/// <param name="host">The host name. The host name can be an IP-address any host in the local network.</param>
		/// <param name="useIpV6">Specifies whether the IPv6 address family should be used.</param>
		/// <returns>
		/// Either IPv4 or IPv6 address of the host.
		/// If the host parameter is an empty string, returns IP-address to bind a listener to all available interfaces.
		/// </returns>
		public static IPAddress GetBindingIPAddress(string host, bool useIpV6)
		{
			var addrFamily = useIpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			return GetBindingIPAddress(host, addrFamily);
		}

		/// <summary>
		/// Returns the IP address by host name.
		/// </summary>
		/// <param name="host">The host name. The host name can be an IP-address any host in the local network.</param>
		/// <param name="addrFamily">Specifies the IP address family of the host.</param>
		/// <returns>
		/// Either IPv4 or IPv6 address of the host.
		/// If the host parameter is an empty string, returns IP-address to bind a listener to all available interfaces.
		/// </returns>
		public static IPAddress GetBindingIPAddress(string host, AddressFamily addrFamily)
		{
			// An empty host yields the wildcard address, which binds all interfaces.
			if (StringUtils.IsEmpty(host))
			{
				return GetAny(addrFamily);
			}
			
			try
			{
				// Parse does no DNS lookup, so a host name fails here. When host is not empty,
				// addrFamily is ignored and the result may be of the other family.
				return IPAddress.Parse(host);
			}
			catch (System.Net.Sockets.SocketException exc)
			{
				throw new SocketError(exc.Message, exc.ErrorCode, exc);
			}
			catch (System.FormatException exc)
			{
				// Any text that is not a literal IPv4 or IPv6 address ends here, with code -2.
				throw new SocketError("Invalid host address", -2, exc);
			}
		}

		/// <summary>
		/// Converts an IP address object to a string.
		/// </summary>
		/// <param name="ip">The IP address object.</param>
		/// <returns>The string presentation of the passed IP address object.</returns>
		public static string GetIPAddressStr(IPAddress ip)
		{
			// Null gives an empty string instead of throwing.
			return (ip != null) ? ip.ToString() : string.Empty;
		}

		/// <summary>
		/// Determines whether the host string is an IP address.
		/// </summary>
		/// <param name="host">The string to determine if it is an IP address.</param>
		/// <returns>True, if the passed string is an IP address, otherwise returns false.</returns>
		public static bool IsHostIP(string host)
		{
			IPAddress ip;
			return IPAddress.TryParse(host, out ip);
		}

		/// <summary>
		/// Checks whether the passed IP address is a private-use address.
		/// </summary>
		/// <param name="ip">The IP address to check.</param>
		/// <returns>True if the IP adress is private-use. Otherwise returns false.</returns>
		public static bool IsPrivateUseIP(string ip)
		{
			if (StringUtils.IsEmpty(ip))
			{
				return false;
			}

			if ((ip.IndexOf("192.168.") == 0))
			{
				return true;
			}

			if ((ip.IndexOf("10.") == 0))
			{
				return true;
			}

			if ((ip.IndexOf("172.") == 0))
			{
				string[] allParts = StringUtils.ExtractWords(ip, new char[] { '.' });
				
				if (allParts.Length > 1)
				{
					int second = StringUtils.StrToIntDef(allParts[1], 0);
					if ((second >= 16) && (second <= 31))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the "any" IP address of the specified address family.
		/// </summary>
		/// <param name="addrFamily">Specifies the address family.</param>
		/// <returns>The "any" IP address of the specified address family.</returns>
		public static IPAddress GetAny(AddressFamily addrFamily)
		{
			if (AddressFamily.InterNetwork == addrFamily)
			{
				return IPAddress.Any;
			}

			if (AddressFamily.InterNetworkV6 == addrFamily)
			{
				return IPAddress.IPv6Any;
			}

			// Families other than IPv4 and IPv6 throw, with code -7.
			throw new SocketError("Invalid address family", -7);
		}
	}
}
