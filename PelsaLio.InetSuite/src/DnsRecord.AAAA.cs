/*
 * DNS AAAA record whose data is an IPv6 address, held as text and sent as its 16 bytes after the
 * base class's common fields.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	public class DnsAAAARecord : DnsRecord
	{
		private string ipv6Address;

		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);

			IPAddress ip;
			if (!IPAddress.TryParse(this.IPv6Address, out ip))
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			if (ip.AddressFamily != AddressFamily.InterNetworkV6)
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			try 
			{
				foreach (byte b in ip.GetAddressBytes())
				{
					destination[index] = b;
					index ++;
				}
			}
			catch (Exception e) 
			{
				throw new DnsError(DnsError.DnsServerFailure, DnsError.DnsServerFailureCode, e);
			}
		}

		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);

			IPv6Address = string.Empty;
			
			// Reads eight big-endian 16-bit groups and prints each in hex without leading zeros.
			// For 2001, 0DB8, five zero groups and 0001, this gives "2001:DB8:0:0:0:0:0:1", which
			// the reparse below turns into "2001:db8::1".
			for (int i = 0; i < 8; i++)
			{
				int value = source[index] * 256 + source[index + 1];
				IPv6Address += value.ToString("X1", CultureInfo.InvariantCulture) + ":";
				index += 2;
			}
			// Drops the colon left after the last group.
			IPv6Address = IPv6Address.Remove(IPv6Address.Length - 1, 1);
			
			IPAddress ip;
			if (IPAddress.TryParse(IPv6Address, out ip))
			{
				IPv6Address = ip.ToString();
			}
		}

		protected override void CreateRecord(ref DnsRecord clone)
		{
			if (clone == null)
			{
				clone = new DnsAAAARecord();
			}

			if (clone is DnsAAAARecord)
			{
				((DnsAAAARecord)clone).IPv6Address = IPv6Address;
			}

			base.CreateRecord(ref clone);
		}

		public DnsAAAARecord()
		{
			RecordType = DnsUtils.RecordTypeCodeAAAA;
			ipv6Address = string.Empty;
		}

		public string IPv6Address
		{
			get
			{
				return ipv6Address;
			}
			set
			{
				ipv6Address = value;
			}
		}

	}
}
