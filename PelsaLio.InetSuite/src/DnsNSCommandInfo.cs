/*
 * Fills an NS-query reply's extra sections by passing the host of each NS record in the supplied
 * records to AddARecord.
 */
namespace PelsaLio.InetSuite
{
    public class DnsNSCommandInfo : DnsCommandInfo
    {
        protected override void FillAdditionalRecords(DnsRecordList records, DnsMessage response)
        {
            foreach (DnsRecord record in records)
            {
                if (record is DnsNSRecord)
                {
                    // The NS record itself is not added to the reply's name servers here.
                    AddARecord(((DnsNSRecord)record).NameServer, records, response);
                }
            }
        }

        public DnsNSCommandInfo()
            : base((int)DnsRecordType.NS)
            {
            }
    }
}
