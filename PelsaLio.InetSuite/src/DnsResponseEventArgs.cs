namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains arguments for DNS response events.
	/// </summary>
	public class DnsResponseEventArgs : DnsQueryEventArgs
	{
		private DnsMessage response;

		/// <summary>
		/// Carries the query together with the response built for it, both as given.
		/// </summary>
		public DnsResponseEventArgs(UdpUserConnection connection, DnsMessage query, DnsMessage response)
			: base(connection, query)
		{
			this.response = response;
		}

		/// <summary>
		/// Gets the DNS response associated with this object.
		/// </summary>
		public DnsMessage Response
		{
			get { return response; }
		}
	}
}
