using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace PelsaLio.InetSuite
{
	#region TCP server exceptions

    /// <summary>
    /// Base class for all TCP server exceptions.
    /// </summary>
    [Serializable]
    public class TcpServerError : SocketError
    {
        public const string ServerStartedError = "The server is already started";
        public const string ServerStoppedError = "The server is not started";
        public const string ConnectionBlocked = "Connection is blocked";
        public const string CreateConnectionError = "Connection is not created";

        /// <summary>
        /// Codes from -300 to -303 identify server-state and connection errors; subclasses use
        /// codes further down, such as -350.
        /// </summary>
        public const int ServerStartedErrorCode = -300;
        public const int ServerStoppedErrorCode = -301;
        public const int ConnectionBlockedCode = -302;
        public const int CreateConnectionErrorCode = -303;

        public TcpServerError(string message, int errorCode) : base(message, errorCode)
        {
        }

        public TcpServerError(string message, int errorCode, Exception exception)
            : base(message, errorCode, exception)
        {
        }
    }
    #endregion

	/// <summary>
	/// Provides data for the CreateConnection event.
	/// </summary>
	public class CreateConnectionEventArgs : EventArgs
	{
		/// <summary>
		/// Connection starts null; a handler can set it to supply a connection object.
		/// </summary>
		public CreateConnectionEventArgs(){
            this.Connection = null;
		}

        public UserConnection Connection
        {
            get;
            set;
        }
	}

	/// <summary>
	/// Provides event arguments for a connection event.
	/// </summary>
    public class ConnectionEventArgs : EventArgs
	{
        public ConnectionEventArgs(UserConnection connection)
        {
            this.Connection = connection;
        }

		/// <summary>
		/// Returns a Connection object.
		/// </summary>
		public UserConnection Connection
        {
            get;
        }
	}

	/// <summary>
	/// Provides data for the ConnectionAccepted event.
	/// </summary>
    public class ConnectionAcceptedEventArgs : ConnectionEventArgs
	{
        public ConnectionAcceptedEventArgs(UserConnection connection) : base(connection)
		{
		    // The default is false, so the connection is established unless a handler sets
		    // Handled.
		    Handled = false;
		}

		/// <summary>
		/// If true, the connection is not established.
		/// </summary>
        public bool Handled
		{
            get;
            set;
        }
	}

	/// <summary>
	/// Provides event arguments for a server error event.
	/// </summary>
    public class ServerErrorEventArgs : ConnectionEventArgs
	{
        public ServerErrorEventArgs(UserConnection connection, Exception exception) : base(connection)
		{
			this.Exception = exception;
		}

		/// <summary>
		/// The exception being thrown during the current iteration.
		/// </summary>
        public Exception Exception
        {
	        get;
        }
	}

    public class ConnectionDataEventArgs : ConnectionEventArgs
    {
        /// <summary>
        /// Data is the raw receive stream, not a copy, so handlers should read it without disposing
        /// of it.
        /// </summary>
        public ConnectionDataEventArgs(UserConnection connection, Stream data) : base(connection)
        {
            this.Data = data;
        }

        public Stream Data
        {
            get;
        }
    }
}
