using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Describes an error that has occured in the server code
	/// </summary>
	[Serializable()]
	public class UdpServerError : SocketError
	{
		/// <summary>
		/// Represents a server already started error.
		/// </summary>
		public const string ServerStartedError = "The server is already started";

		/// <summary>
		/// Represents a server not started error.
		/// </summary>
		public const string ServerStoppedError = "The server is not started";

		/// <summary>
		/// Represents a UDP connection blocked error.
		/// </summary>
		public const string ConnectionBlocked = "Connection is blocked";

		/// <summary>
		/// It is raised when the server has already started
		/// </summary>
		public const int ServerStartedErrorCode = -300;

		/// <summary>
		/// It is raised when the server is not started
		/// </summary>
		public const int ServerStoppedErrorCode = -301;

		/// <summary>
		/// Represents a UDP connection blocked error code.
		/// </summary>
		public const int ConnectionBlockedCode = -302;

		/// <summary>
		/// Instantiates a new instance of the UdpServerError class
		/// </summary>
		/// <param name="message">A message to send</param>
		/// <param name="errorCode">An error code</param>
		public UdpServerError(string message, int errorCode)
			: base(message, errorCode)
		{
		}

		/// <summary>
		/// Instantiates a new instance of the UdpServerError class
		/// </summary>
		/// <param name="message">A message to send</param>
		/// <param name="errorCode">An error code</param>
		/// <param name="exception">Contains contextual information</param>
		public UdpServerError(string message, int errorCode, Exception exception)
			: base(message, errorCode, exception)
		{
		}

	}

	/// <summary>
	/// Provides event data for the OnError event
	/// </summary>
	public class UdpServerErrorEventArgs : EventArgs
	{

		/// <summary>
		/// Instantiates a new instance of the UdpServerErrorEventArgs class
		/// </summary>
		public UdpServerErrorEventArgs(Exception exception)
			: base()
		{
			this.Exception = exception;
		}

		/// <summary>
		/// An Exception that was handled and wrapped
		/// </summary>
		public Exception Exception
		{
			get;
			private set;
		}

	}

	/// <summary>
	/// Provides event data for the CreateSession event
	/// </summary>
	public class UdpCreateConnectionEventArgs : EventArgs
	{

		/// <summary>
		/// Instantiates a new instance of the UdpCreateConnectionEventArgs class
		/// </summary>
		public UdpCreateConnectionEventArgs()
			: base()
		{
			// The Connection starts as null; a handler is expected to set it.
			this.Connection = null;
		}

		/// <summary>
		/// Instance of an object responsible with a synchronous connection
		/// </summary>
		public UdpUserConnection Connection
		{
			get;
			set;
		}

	}

}
