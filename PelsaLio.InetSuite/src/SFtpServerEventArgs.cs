using PelsaLio.InetSuite;

using PelsaLio.InetSuite.Ssh;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides event arguments for the <see cref="SFtpUserConnection.ClientInfo"/> event.
	/// </summary>
	public class SFtpConnectionEventArgs : ConnectionEventArgs
	{
		/// <summary>
		/// Creates a new instance of the SFtpConnectionEventArgs class 
		/// </summary>
		public SFtpConnectionEventArgs(SFtpUserConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// Gets the associated connection  
		/// </summary>
		public new SFtpUserConnection Connection
		{
			get
			{
				// The cast always holds because the constructor accepts only an
				// SFtpUserConnection.
				return (SFtpUserConnection)base.Connection;
			}
		}
	}

	/// <summary>
	/// Provides event arguments for the <see cref="SFtpUserConnection.Request"/>
	/// event.
	/// </summary>
	public class SFtpServerEventArgs : SFtpConnectionEventArgs
	{
		/// <summary>
		/// Creates a new instance of the SFtpServerEventArgs class 
		/// </summary>
		public SFtpServerEventArgs(SFtpUserConnection connection, byte command,
			long requestId, Packet packet)
			: base(connection)
		{
			// The values are fixed here; the properties have no setters.
			Command = command;
			RequestId = requestId;
			Packet = packet;
		}

		/// <summary>
		/// Gets the command sent
		/// </summary>
		public byte Command { get; }

		/// <summary>
		/// Gets the id of the command
		/// </summary>
		public long RequestId { get; }

		/// <summary>
		/// Gets the packet of the request
		/// </summary>
		public Packet Packet { get; }

	}
}
