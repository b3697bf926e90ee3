/*
 * Adds a primary name to the common record fields, written as a domain name after them and read
 * back in the same order.
 */
namespace PelsaLio.InetSuite
{
	public class DnsCNAMERecord : DnsRecord
	{	
		private string primaryName;
		
		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);
			// The constructor leaves the primary name empty, so it must be set before building, or
			// DnsError(2) is thrown after the base fields are already written.
			if (StringUtils.IsEmpty(PrimaryName))
			{ 
				throw new DnsError(2);
			}
			WriteDomainName(PrimaryName, destination, ref index);
		}
		
		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);
			PrimaryName = ReadDomainName(source, ref index);
		}
		
		protected override void CreateRecord(ref DnsRecord clone)
		{
			if (clone == null) clone = new DnsCNAMERecord();
			if (clone is DnsCNAMERecord)
			{
				((DnsCNAMERecord) clone).PrimaryName = PrimaryName;
			}
			base.CreateRecord(ref clone);
		}
		
		public DnsCNAMERecord()
		{
			this.RecordType = DnsRecordType.DnsCNAMERecord;
			this.primaryName = string.Empty;
		}

		public string PrimaryName
		{
			get { return primaryName; }
			set { this.primaryName = value; }
		}
	}
}
