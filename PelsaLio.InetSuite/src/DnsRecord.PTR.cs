/*
 * DNS PTR record whose data is a domain name, written after the base class's common fields with
 * WriteDomainName and read back with ReadDomainName. An empty name is refused with a server
 * failure error.
 */
namespace PelsaLio.InetSuite
{
	public class DnsPTRRecord : DnsRecord
	{
		private string domainName;

		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);

			if (StringUtils.IsEmpty(this.DomainName))
			{
				throw new DnsError(DnsError.DnsServerFailureCode);
			}

			WriteDomainName(DomainName, destination, ref index);
		}

		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);

			DomainName = ReadDomainName(source, ref index);
		}

		protected override void CreateRecord(ref DnsRecord clone)
		{
			// A null clone gets a new PTR record; the domain name is copied only into a PTR
			// record, and the base class then handles the rest.
			if (clone == null)
			{
				clone = new DnsPTRRecord();
			}

			if (clone is DnsPTRRecord)
			{
				((DnsPTRRecord)clone).DomainName = DomainName;
			}

			base.CreateRecord(ref clone);
		}

		public DnsPTRRecord()
		{
			RecordType = DnsUtils.RecordTypeCodePTR;
			domainName = string.Empty;
		}

		public string DomainName
		{
			get
			{
				return domainName;
			}
			set
			{
				domainName = value;
			}
		}

	}
}
