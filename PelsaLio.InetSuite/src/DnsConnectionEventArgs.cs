using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains arguments for events related to user connection.
	/// </summary>
	public class DnsConnectionEventArgs: EventArgs
	{
		private UdpUserConnection connection;
		
		/// <summary>
		/// The connection is stored as given; null is not checked.
		/// </summary>
		public DnsConnectionEventArgs(UdpUserConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// Gets the connection object.
		/// </summary>
		public UdpUserConnection Connection
		{
			get { return connection; }
		}
	}
}
