/*
 * Turns a DNS cache entry into a flat list of text lines and back. Save writes the record type
 * text and the name, then answers, name servers and additional records, each as a count line
 * followed by that many record lines. Load reads them back in the same order through a shared
 * index. For 2 answers, 0 name servers and 1 additional record, that is 2 + 3 + 1 + 2 = 8 lines.
 */
using System;

namespace PelsaLio.InetSuite
{

	public class DnsCachePersister
	{

		private void LoadRecords(DnsRecordList records, StringCollectionEx source, ref int index)
		{
			if (index >= source.Count)
			{
				throw new DnsServerError(DnsError.DnsServerFailureCode);
			}
			int count = StringUtils.StrToIntDef(source[index], 0);
			index++;

			// Rejects a count that runs past the end of the list: at index 3 with count 2 and 4
			// lines, 3 + 2 > 4 throws.
			if ((index + count) > source.Count) 
			{
				throw new DnsServerError(DnsError.DnsServerFailureCode);
			}

			DnsRecordPersisterFactory factory = new DnsRecordPersisterFactory();

			for (; count > 0; count--)
			{
				DnsRecord record = factory.LoadRecord(source[index]);
				records.Add(record);
				index++;
			}
		}

		private void SaveRecords(DnsRecordList records, StringCollectionEx destination)
		{
			destination.Add(records.Count.ToString());

			DnsRecordPersisterFactory factory = new DnsRecordPersisterFactory();

			foreach (DnsRecord record in records)
			{
				string s = factory.SaveRecord(record);
				destination.Add(s);
			}
		}

		public virtual DnsCacheEntry Load(StringCollectionEx source)
		{
			if (source.Count < 2) 
			{
				throw new DnsServerError(DnsError.DnsServerFailureCode);
			}

			DnsCacheEntry result = new DnsCacheEntry();

			int index = 0;

			result.RecordType = DnsUtils.GetRecordTypeInt(source[index]);
			index++;

			result.Name = source[index];
			index++;

			LoadRecords(result.Answers, source, ref index);
			LoadRecords(result.NameServers, source, ref index);
			LoadRecords(result.AdditionalRecords, source, ref index);

			return result;
		}

		public virtual void Save(DnsCacheEntry cache, StringCollectionEx destination)
		{
			// Cleared first so the output holds only this entry.
			destination.Clear();

			destination.Add(DnsUtils.GetRecordTypeStr(cache.RecordType));
			destination.Add(cache.Name);

			SaveRecords(cache.Answers, destination);
			SaveRecords(cache.NameServers, destination);
			SaveRecords(cache.AdditionalRecords, destination);
		}
	}
}
