/*
 * Models a whole DNS message as a header and four record lists (queries, answers, name servers,
 * additional records) and converts it to and from wire bytes. Build copies the list sizes into the
 * header counts, then serializes the header and the four sections in that fixed order into one
 * datagram-sized buffer before writing it to the stream. Parse reads the rest of the stream and
 * reads the header. Then, for each counted entry, it picks a record subclass by peeking at that
 * entry's type, and the record parses itself.
 */
using System;
using System.IO;

namespace PelsaLio.InetSuite
{
    public class DnsMessage
    {
        public const int DatagramSize = 512;

        private DnsMessageHeader header;
        private DnsRecordList nameServers;
        private DnsRecordList answers;
        private DnsRecordList queries;
        private DnsRecordList additionalRecords;

        /// <summary>
        /// Called only after the whole message is parsed, so the lists are filled even when the
        /// response code then becomes a thrown DnsError.
        /// </summary>
        void CheckDnsError(int responseCode)
        {
            if (responseCode == DnsError.NoError)
            {
                return;
            }
            throw new DnsError(responseCode);
        }

        private static void CheckRecordIndex(byte[] source, int index)
        {
            // Guards each record start: when ind reaches the buffer end while the header still
            // promises more records, parsing stops with DnsError(1) instead of indexing past the
            // array.
            if (index < 0 || index >= source.Length)
            {
                throw new DnsError(1);
            }
        }

        protected DnsRecord CreateRecord(byte[] source, int index) 
        {
            // The index is passed by value, so parsing into a throwaway base record only peeks at
            // the name and type; the caller's position does not move and the chosen record parses
            // from the same start.
            DnsRecord dummy = new DnsRecord();
            dummy.ParseQuery(source, ref index);
            return CreateRecordByType(dummy.RecordType);
        }
        
        /// <summary>
        /// Virtual so a subclass can map further type codes; any code not listed falls back to a
        /// plain DnsRecord.
        /// </summary>
        protected virtual DnsRecord CreateRecordByType(int recordType)
        {
            switch (recordType)
            {
                case DnsRecordType.DnsARecord:
                    return new DnsARecord();
                case DnsRecordType.DnsNSRecord:
                    return new DnsNSRecord();
                case DnsRecordType.DnsCNAMERecord:
                    return new DnsCNAMERecord();
                case DnsRecordType.DnsSOARecord:
                    return new DnsSOARecord();
                case DnsRecordType.DnsPTRRecord:
                    return new DnsPTRRecord();
                case DnsRecordType.DnsMXRecord:
                    return new DnsMXRecord();
                case DnsRecordType.DnsTXTRecord:
                    return new DnsTXTRecord();
                case DnsRecordType.DnsAAAARecord:
                    return new DnsAAAARecord();
                default:
                    return new DnsRecord();
            }
        }
        
        public DnsMessage()
        {
            header = new DnsMessageHeader();
            nameServers = new DnsRecordList();
            answers = new DnsRecordList();
            queries = new DnsRecordList();
            additionalRecords = new DnsRecordList();
        }
        
        public void Clear()
        {
            header.Clear();
            nameServers.Clear();
            answers.Clear();
            queries.Clear();
            additionalRecords.Clear();
        }
        
        public void CopyTo(DnsMessage msg)
        {
            // The target is cleared first, and each list's CopyTo adds clones, so msg gets its own
            // record objects rather than shared ones.
            msg.Clear();
            this.Header.CopyTo(msg.Header);
            this.Queries.CopyTo(msg.Queries);
            this.Answers.CopyTo(msg.Answers);
            this.NameServers.CopyTo(msg.NameServers);
            this.AdditionalRecords.CopyTo(msg.AdditionalRecords);
        }
        
        public void Build(Stream destination)
        {
            // Counts are recomputed from the lists on every build, so counts set on the header by
            // hand are overwritten.
            this.Header.QueryCount = Queries.Count;
            this.Header.AnswerCount = Answers.Count;
            this.Header.NameServerCount = NameServers.Count;
            this.Header.AdditionalCount = AdditionalRecords.Count;
            
            // The message goes into one buffer of DatagramSize bytes, and only the first ind bytes
            // are written to the stream.
            byte[] buf = new byte[DatagramSize];
            int ind = 0;
            this.Header.Build(buf, ref ind);
            foreach (DnsRecord rec in Queries)
            {
                // Query entries use BuildQuery, the question form, while the other three sections
                // use the full Build.
                rec.BuildQuery(buf, ref ind);
            }
            foreach (DnsRecord rec in Answers)
            {
                rec.Build(buf, ref ind);
            }
            foreach (DnsRecord rec in NameServers)
            {
                rec.Build(buf, ref ind);
            }
            foreach (DnsRecord rec in AdditionalRecords)
            {
                rec.Build(buf, ref ind);
            }
            
            destination.Write(buf, 0, ind);
        }

        public void Parse(Stream source)
        {
            Clear();
            
            // Only the bytes from the stream's current position to its end are taken as the
            // message.
            byte[] buf = new byte[source.Length - source.Position];
            source.Read(buf, 0, buf.Length);
            
            int ind = 0;
            this.Header.Parse(buf, ref ind);
            for (int i = 0; i < this.Header.QueryCount; i++) 
            {
                CheckRecordIndex(buf, ind);
                // Each record is added to its list before it parses itself; questions use
                // ParseQuery to match BuildQuery.
                DnsRecord rec = CreateRecord(buf, ind);
                Queries.Add(rec);
                rec.ParseQuery(buf, ref ind);
            }
            for (int i = 0; i < this.Header.AnswerCount; i++) 
            {
                CheckRecordIndex(buf, ind);
                DnsRecord rec = CreateRecord(buf, ind);
                Answers.Add(rec);
                rec.Parse(buf, ref ind);
            }
            for (int i = 0; i < this.Header.NameServerCount; i++) 
            {
                CheckRecordIndex(buf, ind);
                DnsRecord rec = CreateRecord(buf, ind);
                NameServers.Add(rec);
                rec.Parse(buf, ref ind);
            }
            for (int i = 0; i < this.Header.AdditionalCount; i++) 
            {
                CheckRecordIndex(buf, ind);
                DnsRecord rec = CreateRecord(buf, ind);
                AdditionalRecords.Add(rec);
                rec.Parse(buf, ref ind);
            }
            CheckDnsError(Header.ResponseCode);
        }
        
        public DnsMessageHeader Header
        {
            get { return header; }
        }

		public DnsRecordList Queries
        {
            get { return queries; }
        }
        
        public DnsRecordList Answers
        {
            get { return answers; }
        }
        
        public DnsRecordList NameServers
        {
            get { return nameServers; }
        }
        
        public DnsRecordList AdditionalRecords
        {
            get { return additionalRecords; }
        }
    }
}
