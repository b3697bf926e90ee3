/*
 * DNS NS record whose data is a name server's domain name, written after the base class's common
 * fields with WriteDomainName and read back with ReadDomainName.
 */
namespace PelsaLio.InetSuite
{
	public class DnsNSRecord : DnsRecord
	{
		string nameServer;

		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);

			if (StringUtils.IsEmpty(NameServer)) 
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			WriteDomainName(NameServer, destination, ref index);
		}

		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);

			NameServer = ReadDomainName(source, ref index);
		}

		protected override void CreateRecord(ref DnsRecord clone)
		{
			// A null clone gets a new NS record; the name server is copied only into an NS record,
			// and then the base class continues with the clone.
			if (clone == null)
			{
				clone = new DnsNSRecord();
			}

			if (clone is DnsNSRecord)
			{
				((DnsNSRecord)clone).NameServer = NameServer;
			}

			base.CreateRecord(ref clone);
		}

		public DnsNSRecord()
		{
			RecordType = DnsUtils.RecordTypeCodeNS;
			nameServer = string.Empty;
		}

		public string NameServer
		{
			get
			{
				return nameServer;
			}
			set
			{
				nameServer = value;
			}
		}

	}
}
