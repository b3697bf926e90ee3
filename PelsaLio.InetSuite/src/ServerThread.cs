using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The listener of a TcpServer: it binds and listens, accepts connections asynchronously,
	/// runs their reads and writes, and closes connections that stay idle past the session
	/// timeout.
	/// </summary>
	public class ServerThread : IDisposable
	{
		private const int TimeoutCheckPeriod = 1000;

		private readonly TcpServer owner;
		private readonly List<UserConnection> connections;
		private Socket listener;
		private Timer timeoutTimer;
		private volatile bool stopped;

		public ServerThread(TcpServer owner)
		{
			this.owner = owner;
			this.connections = new List<UserConnection>();
			this.stopped = true;
		}

		/// <summary>
		/// A bind or listen failure closes the socket and leaves as SocketError with the system's
		/// error code.
		/// </summary>
		public void Start()
		{
			IPAddress address = IpAddressUtils.GetBindingIPAddress(this.owner.LocalBinding, this.owner.UseIpV6);
			Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				socket.Bind(new IPEndPoint(address, this.owner.Port));
				socket.Listen(this.owner.MaxConnectionQueue);
			}
			catch (SocketException ex)
			{
				socket.Close();
				throw new SocketError(ex.Message, ex.ErrorCode, ex);
			}
			this.listener = socket;
			this.stopped = false;
			this.timeoutTimer = new Timer(new TimerCallback(this.CheckTimeouts), null, TimeoutCheckPeriod, TimeoutCheckPeriod);
			this.BeginAccept();
		}

		/// <summary>
		/// Closes the listener, then every connection.
		/// </summary>
		public void Stop()
		{
			this.stopped = true;
			if (this.timeoutTimer != null)
			{
				this.timeoutTimer.Dispose();
				this.timeoutTimer = null;
			}
			if (this.listener != null)
			{
				this.listener.Close();
				this.listener = null;
			}
			foreach (UserConnection connection in this.Connections)
			{
				this.CloseConnection(connection);
			}
		}

		public void Dispose()
		{
			this.Stop();
		}

		private void BeginAccept()
		{
			Socket socket = this.listener;
			if (this.stopped || (socket == null))
			{
				return;
			}
			try
			{
				socket.BeginAccept(new AsyncCallback(this.AcceptCallback), new AsyncAcceptStatusObject(socket));
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void AcceptCallback(IAsyncResult ar)
		{
			AsyncAcceptStatusObject status = (AsyncAcceptStatusObject)ar.AsyncState;
			try
			{
				status.AcceptedSocket = status.Socket.EndAccept(ar);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (SocketException ex)
			{
				if (!this.stopped)
				{
					this.owner.OnServerError(new ServerErrorEventArgs(null, new SocketError(ex.Message, ex.ErrorCode, ex)));
					this.BeginAccept();
				}
				return;
			}
			this.BeginAccept();
			this.AcceptConnection(status.AcceptedSocket);
		}

		/// <summary>
		/// Sets up the connection for an accepted socket. ConnectionAccepted is raised once the
		/// stream is ready, which for implicit TLS is after the handshake.
		/// </summary>
		private void AcceptConnection(Socket socket)
		{
			UserConnection connection = null;
			try
			{
				IPEndPoint peer = (IPEndPoint)socket.RemoteEndPoint;
				if ((this.owner.Guard != null) && !this.owner.Guard.Connect(peer.Address, this.owner.Port))
				{
					socket.Close();
					return;
				}
				connection = this.owner.CreateNewConnection();
				if (connection == null)
				{
					throw new TcpServerError(TcpServerError.CreateConnectionError, TcpServerError.CreateConnectionErrorCode);
				}
				connection.owner = this;
				connection.Socket = socket;
				connection.BatchSize = this.owner.BatchSize;
				connection.BitsPerSec = this.owner.BitsPerSec;
				connection.streamReady = new Action<Connection>(this.ConnectionReady);
				this.owner.AssignNetworkStream(connection);
				lock (this.connections)
				{
					this.connections.Add(connection);
				}
				connection.Accept();
				connection.OpenSession();
				connection.AcceptDone();
				connection.BeginRead(new AsyncCallback(this.ReadCallback));
			}
			catch (Exception ex)
			{
				this.owner.OnServerError(new ServerErrorEventArgs(connection, ex));
				if (connection != null)
				{
					this.CloseConnection(connection);
				}
				else
				{
					socket.Close();
				}
			}
		}

		/// <summary>
		/// Raises ConnectionAccepted once per connection; a handler that sets Handled takes the
		/// connection away, and it is closed.
		/// </summary>
		private void ConnectionReady(Connection connection)
		{
			UserConnection userConnection = (UserConnection)connection;
			userConnection.streamReady = null;
			ConnectionAcceptedEventArgs e = new ConnectionAcceptedEventArgs(userConnection);
			this.owner.OnConnectionAccepted(e);
			if (e.Handled)
			{
				this.CloseConnection(userConnection);
			}
		}

		internal void ReadCallback(IAsyncResult ar)
		{
			UserConnection connection = (UserConnection)ar.AsyncState;
			try
			{
				if (!connection.EndRead(ar))
				{
					this.CloseConnection(connection);
					return;
				}
				this.owner.ReadConnection(connection);
			}
			catch (Exception ex)
			{
				this.HandleError(connection, ex);
			}
		}

		internal void WriteCallback(IAsyncResult ar)
		{
			UserConnection connection = ((UserConnection.WriteState)ar.AsyncState).Connection;
			try
			{
				// The flags are read with the end of the write, under the lock that
				// WriteDataAndClose holds while it sets a flag and queues its data.
				bool needClose;
				bool needCloseSession;
				lock (connection)
				{
					if (!connection.EndWrite(ar))
					{
						return;
					}
					needClose = connection.NeedClose;
					needCloseSession = connection.needCloseSession;
				}
				if (needClose)
				{
					this.CloseConnection(connection);
					return;
				}
				if (needCloseSession)
				{
					connection.needCloseSession = false;
					connection.NetworkStream.Close(true);
				}
				this.owner.OnConnectionWrite(new ConnectionEventArgs(connection));
			}
			catch (Exception ex)
			{
				this.HandleError(connection, ex);
			}
		}

		/// <summary>
		/// Errors are reported through ServerError. A socket or stream failure also closes the
		/// connection; after other errors, as from an event handler, the connection goes on.
		/// </summary>
		private void HandleError(UserConnection connection, Exception ex)
		{
			bool isActive = connection.Active;
			if (isActive)
			{
				this.owner.OnServerError(new ServerErrorEventArgs(connection, ex));
			}
			if (!isActive || (ex is SocketException) || (ex is ObjectDisposedException) ||
				((ex is SocketError) && !(ex is TcpCommandError)))
			{
				this.CloseConnection(connection);
			}
		}

		private void CheckTimeouts(object state)
		{
			int timeout = this.owner.SessionTimeOut;
			if (timeout <= 0)
			{
				return;
			}
			int now = Environment.TickCount;
			foreach (UserConnection connection in this.Connections)
			{
				if (unchecked(now - connection.TimeTicks) > timeout)
				{
					this.CloseConnection(connection);
				}
			}
		}

		/// <summary>
		/// Closes the connection once; ConnectionClosed is raised for it.
		/// </summary>
		public void CloseConnection(UserConnection connection)
		{
			lock (this.connections)
			{
				if (!this.connections.Remove(connection))
				{
					return;
				}
			}
			try
			{
				connection.Close();
			}
			finally
			{
				try
				{
					this.owner.OnConnectionClosed(new ConnectionEventArgs(connection));
				}
				finally
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// A copy of the open connections.
		/// </summary>
		public List<UserConnection> Connections
		{
			get
			{
				lock (this.connections)
				{
					return new List<UserConnection>(this.connections);
				}
			}
		}
	}
}
