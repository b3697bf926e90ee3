namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains arguments for DNS records events.
	/// </summary>
	public class DnsRecordsEventArgs : DnsConnectionEventArgs
	{
		private DnsRecordList records;
		private string name;

		/// <summary>
		/// The record list is stored, not copied, so handlers that change it change the caller's
		/// list.
		/// </summary>
		public DnsRecordsEventArgs(UdpUserConnection connection, string name, DnsRecordList records)
			: base(connection)
		{
			this.records = records;
			this.name = name;
		}

		/// <summary>
		/// Gets the records associated with this object.
		/// </summary>
		public DnsRecordList Records
		{
			get { return records; }
		}

		/// <summary>
		/// Gets the domain name for DNS query.
		/// </summary>
		public string Name
		{
			get { return name; }
		}
	}
}
