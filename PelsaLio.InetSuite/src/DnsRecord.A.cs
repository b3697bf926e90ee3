/*
 * DNS A record whose data is an IPv4 address, kept as dotted text and sent as four bytes after the
 * common fields the base class handles.
 */
using System;

namespace PelsaLio.InetSuite
{
	public class DnsARecord : DnsRecord
	{
		private string ipAddress;

		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);

			if (StringUtils.IsEmpty(IPAddress)) 
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			string[] values = this.IPAddress.Split('.');

			if (values == null || values.Length != 4) 
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			try 
			{
				destination[index] = byte.Parse(values[0]);
				destination[index + 1] = byte.Parse(values[1]);
				destination[index + 2] = byte.Parse(values[2]);
				destination[index + 3] = byte.Parse(values[3]);

				index += 4;

			}
				catch (Exception e) 
			{
				throw new DnsError(DnsError.DnsServerFailure, DnsError.DnsServerFailureCode, e);
			}
		}

		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);

			this.IPAddress = 
				string.Format("{0}.{1}.{2}.{3}", source[index], source[index + 1], source[index + 2], source[index + 3]);

			index += 4;
		}

		protected override void CreateRecord(ref DnsRecord clone)
		{
			if (clone == null)
			{
				clone = new DnsARecord();
			}

			if (clone is DnsARecord)
			{
				((DnsARecord)clone).IPAddress = IPAddress;
			}

			base.CreateRecord(ref clone);
		}

		public DnsARecord()
		{
			RecordType = DnsUtils.RecordTypeCodeA;
			ipAddress = string.Empty;
		}

		public string IPAddress
		{
			get
			{
				return ipAddress;
			}
			set
			{
				ipAddress = value;
			}
		}

	}
}
