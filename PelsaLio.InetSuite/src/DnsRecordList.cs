/*
 * Typed collection of DnsRecord objects on CollectionBase. Its lookups return the first match in
 * list order, or null when none matches, and CopyTo fills another list with clones.
 */
using System.Collections;

namespace PelsaLio.InetSuite
{
	public class DnsRecordList : CollectionBase
	{
		public void Add(DnsRecord item)
		{
			List.Add(item);
		}

		public void Insert(int index, DnsRecord item)
		{
			List.Insert(index, item);
		}
		
		public void CopyTo(DnsRecordList list)
		{
			list.Clear();
			foreach (DnsRecord rec in this)
			{
				list.Add(rec.Clone());
			}
		}
		
		public DnsRecord ItemByType(int recordType)
		{
			foreach (DnsRecord rec in this)
			{
				if (rec.RecordType == recordType)
				{
					return rec;
				}
			}
			return null;
		}
		
		public DnsRecord FindItem(string name, int recordType)
		{
			foreach (DnsRecord rec in this)
			{
				// Names are compared case-insensitively with the invariant culture, so looking up
				// "Example.com" matches a record named "example.com" when the type matches too.
				if (rec.RecordType == recordType && string.Compare(rec.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					return rec;
				}
			}
			return null;
		}
		
		public DnsRecord this[int index] 
		{
			get { return (DnsRecord) InnerList[index]; } 
		}
		
		public DnsRecord this[string name] 
		{
			get
			{
				foreach (DnsRecord rec in this)
				{
					if (string.Compare(rec.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						return rec;
					}
				}
				return null;
			}
		}
	}
}
