namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains arguments for DNS query events.
	/// </summary>
	public class DnsQueryEventArgs: DnsConnectionEventArgs
	{
		private DnsMessage query;		
		
		/// <summary>
		/// Holds the incoming query alongside the connection it arrived on.
		/// </summary>
		public DnsQueryEventArgs(UdpUserConnection connection, DnsMessage query) : base(connection)
		{
			this.query = query;
		}

		/// <summary>
		/// Gets the DNS message (query) associated with this object.
		/// </summary>
		public DnsMessage Query
		{
			get { return query; }
		}
	}
}
