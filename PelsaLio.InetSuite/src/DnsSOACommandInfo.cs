/*
 * Fills an SOA-query reply's extra sections from the one SOA answer that ItemByType returns,
 * passing its primary name server to AddARecord.
 */
namespace PelsaLio.InetSuite
{
    public class DnsSOACommandInfo : DnsCommandInfo
    {
        protected override void FillAdditionalRecords(DnsRecordList records, DnsMessage response)
        {
            DnsRecord rec = response.Answers.ItemByType((int)DnsRecordType.SOA);
            // Without an SOA answer, nothing is added.
            if (rec != null)
            {
                AddARecord(((DnsSOARecord)rec).PrimaryNameServer, records, response);
            }
        }

        public DnsSOACommandInfo()
            : base((int)DnsRecordType.SOA)
            {
            }
    }
}
