/*
 * Fills an A-query reply's extra sections: each NS record in the supplied records is added to the
 * reply's name servers as its Clone() result, and its host is passed to AddARecord.
 */
namespace PelsaLio.InetSuite
{
    public class DnsACommandInfo : DnsCommandInfo
    {
        protected override void FillAdditionalRecords(DnsRecordList records, DnsMessage response)
        {
            foreach (DnsRecord record in records)
            {
                if (record is DnsNSRecord)
                {
                    response.NameServers.Add(record.Clone());
                    AddARecord(((DnsNSRecord)record).NameServer, records, response);
                }
            }
        }

        public DnsACommandInfo()
            : base((int)DnsRecordType.A)
            {
            }
    }
}
