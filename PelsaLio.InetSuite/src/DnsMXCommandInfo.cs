/*
 * Fills an MX-query reply's extra sections. The mail server of each MX answer goes to AddARecord
 * first. Then each NS record in the supplied records joins the reply's name servers, and its host
 * goes to AddARecord too.
 */
namespace PelsaLio.InetSuite
{
    public class DnsMXCommandInfo : DnsCommandInfo
    {
        protected override void FillAdditionalRecords(DnsRecordList records, DnsMessage response)
        {
            foreach (DnsRecord record in response.Answers)
            {
                if (record is DnsMXRecord)
                {
                    AddARecord(((DnsMXRecord)record).MailServer, records, response);
                }
            }

            foreach (DnsRecord record in records)
            {
                if (record is DnsNSRecord)
                {
                    response.NameServers.Add(record.Clone());
                    AddARecord(((DnsNSRecord)record).NameServer, records, response);
                }
            }
        }

        public DnsMXCommandInfo()
            : base((int)DnsRecordType.MX)
            {
            }
    }
}
