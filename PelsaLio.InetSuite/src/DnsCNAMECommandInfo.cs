/*
 * Fills a CNAME-query reply's extra sections, adding NS records from the supplied records only if
 * some CNAME answer's primary name is found there.
 */
namespace PelsaLio.InetSuite
{
    public class DnsCNAMECommandInfo : DnsCommandInfo
    {
        protected override void FillAdditionalRecords(DnsRecordList records, DnsMessage response)
        {
            foreach (DnsRecord record in response.Answers)
            {
                if (record is DnsCNAMERecord)
                {
                    string primaryName = ((DnsCNAMERecord)record).PrimaryName;
                    // A null lookup means the alias target is not among the supplied records, so
                    // nothing is added for this answer. The inner scan repeats for each answer
                    // that matches.
                    if (records[primaryName] != null)
                    {
                        foreach (DnsRecord record2 in records)
                        {
                            if (record2 is DnsNSRecord)
                            {
                                response.NameServers.Add(record2.Clone());
                                AddARecord(((DnsNSRecord)record2).NameServer, records, response);
                            }
                        }
                    }
                }
            }
        }

        public DnsCNAMECommandInfo()
            : base((int)DnsRecordType.CNAME)
            {
            }
    }
}
