/*
 * Opens a blocking TCP connection to Server and Port and passes data through it. Open builds a
 * ClientConnection from TimeOut and BatchSize, gives it the stream from CreateNetworkStream, and
 * connects. It then calls AfterConnect and OpenSession, which subclasses override to add a
 * handshake or a greeting. Close calls CloseSession first, while the connection is still active.
 * ClientConnection does the socket work: a connect bounded by the time-out, and sends and receives
 * on a socket whose send and receive time-outs are both set to that value. Socket failures are
 * raised as SocketError.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A blocking client connection: every read waits at most TimeOut milliseconds.
	/// </summary>
	public class TcpClient : Component
	{
		public const int DefaultTimeOut = 60000;

		private static readonly object changed = new object();

		/// <summary>
		/// These defaults match the DefaultValue attributes on the properties below.
		/// </summary>
		public TcpClient()
		{
			this.Server = string.Empty;
			this.Port = 0;
			this.TimeOut = DefaultTimeOut;
			this.BatchSize = 8192;
		}

		/// <summary>
		/// Disposing a component that is still connected closes the session and the socket first.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Close();
			}
			base.Dispose(disposing);
		}

		protected virtual void OnChanged(PropertyChangedEventArgs e)
		{
			// Handlers are kept in the Component's event list under the static key changed; a null
			// entry means none are attached.
			PropertyChangedEventHandler handler = (PropertyChangedEventHandler)Events[changed];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called once for each Open; a subclass may return another stream, as the TLS client does
		/// for implicit TLS.
		/// </summary>
		protected virtual NetworkStream CreateNetworkStream()
		{
			return new NetworkStream();
		}

		/// <summary>
		/// Runs right after the connection is made, before OpenSession.
		/// </summary>
		protected virtual void AfterConnect()
		{
		}

		protected virtual void OpenSession()
		{
		}

		protected virtual void CloseSession()
		{
		}

		/// <summary>
		/// Connects to Server and Port and opens the session; a failure closes the connection and
		/// leaves as SocketError.
		/// </summary>
		public void Open()
		{
			if (this.Active)
			{
				return;
			}
			// TimeOut and BatchSize are copied here, so changing them while connected affects only
			// the next Open.
			this.Connection = new ClientConnection(this.TimeOut);
			this.Connection.BatchSize = this.BatchSize;
			// The stream is set before the connection opens, since ClientConnection.Open connects
			// through it.
			this.Connection.NetworkStream = this.CreateNetworkStream();
			try
			{
				this.Connection.Open(this.GetEndPoint());
				this.AfterConnect();
				this.OpenSession();
			}
			catch
			{
				// Any failure, including one in AfterConnect or OpenSession, closes the socket and
				// clears Connection, so Active is false and Open may be called again; the
				// exception is rethrown as it came.
				this.Connection.Close();
				this.Connection = null;
				throw;
			}
		}

		/// <summary>
		/// Closes the session and the connection; does nothing when not connected.
		/// </summary>
		public void Close()
		{
			if (this.Connection == null)
			{
				return;
			}
			// CloseSession runs only while the connection is still active, and the finally block
			// closes the socket even when CloseSession throws.
			try
			{
				if (this.Connection.Active)
				{
					this.CloseSession();
				}
			}
			finally
			{
				if (this.Connection != null)
				{
					this.Connection.Close();
					this.Connection = null;
				}
			}
		}

		private EndPoint GetEndPoint()
		{
			IPAddress address;
			// A literal address is used as it is; otherwise the first address that DNS returns is
			// taken.
			if (!IPAddress.TryParse(this.Server, out address))
			{
				try
				{
					address = Dns.GetHostAddresses(this.Server)[0];
				}
				catch (SocketException ex)
				{
					throw new SocketError(ex.Message, ex.ErrorCode, ex);
				}
			}
			return new IPEndPoint(address, this.Port);
		}

		protected void WriteData(Stream data)
		{
			this.Connection.WriteData(data);
		}

		/// <summary>
		/// Appends what arrives next to data, waiting at most TimeOut milliseconds.
		/// </summary>
		protected void ReadData(Stream data)
		{
			this.Connection.ReadData(data);
		}

		internal ClientConnection Connection { get; private set; }

		[Browsable(false)]
		public bool Active
		{
			// True only between a successful Open, which ends with SetActive(true), and Close.
			get { return (this.Connection != null) && this.Connection.Active; }
		}

		[DefaultValue("")]
		public string Server { get; set; }

		[DefaultValue(0)]
		public int Port { get; set; }

		[DefaultValue(DefaultTimeOut)]
		public int TimeOut { get; set; }

		[DefaultValue(8192)]
		public int BatchSize { get; set; }

		public event PropertyChangedEventHandler Changed
		{
			add { this.Events.AddHandler(changed, value); }
			remove { this.Events.RemoveHandler(changed, value); }
		}
	}

	/// <summary>
	/// The connection of a TcpClient over a blocking socket.
	/// </summary>
	internal class ClientConnection : Connection
	{
		private readonly int timeOut;

		public ClientConnection(int timeOut)
		{
			this.timeOut = timeOut;
		}

		public void Open(EndPoint endPoint)
		{
			// Send and receive time-outs are both TimeOut milliseconds, so a blocking Send or
			// Receive that waits longer fails with a SocketException, which the methods below
			// wrap.
			this.Socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			this.Socket.ReceiveTimeout = this.timeOut;
			this.Socket.SendTimeout = this.timeOut;
			this.NetworkStream.Connect(endPoint);
			// Assigned again so that PeerIP is taken from the connected socket.
			this.Socket = this.Socket;
			this.SetActive(true);
		}

		protected internal override bool NetworkStreamConnect(EndPoint endPoint)
		{
			try
			{
				IAsyncResult ar = this.Socket.BeginConnect(endPoint, null, null);
				// BeginConnect works in the background, and waiting on its handle for at most
				// timeOut milliseconds bounds the connect; with the default of 60000, a server
				// that never answers fails after one minute.
				if (!ar.AsyncWaitHandle.WaitOne(this.timeOut))
				{
					throw new SocketError("Connection timed out", 10060);
				}
				this.Socket.EndConnect(ar);
			}
			catch (SocketException ex)
			{
				throw new SocketError(ex.Message, ex.ErrorCode, ex);
			}
			return true;
		}

		protected internal override void NetworkStreamAccept()
		{
		}

		protected internal override bool NetworkStreamRead(Stream data)
		{
			// One receive reads at most the stream's batch size and appends whatever arrived,
			// however few bytes that is.
			byte[] buffer = new byte[this.NetworkStream.GetReadBatchSize()];
			int count;
			try
			{
				count = this.Socket.Receive(buffer);
			}
			catch (SocketException ex)
			{
				throw new SocketError(ex.Message, ex.ErrorCode, ex);
			}
			// Receive returns 0 when the peer has shut down its side; this is reported as an
			// error, not as an empty read.
			if (count <= 0)
			{
				throw new SocketError("The connection was closed by the peer", 10054);
			}
			data.Write(buffer, 0, count);
			this.NetworkStream.UpdateProgress(count);
			return true;
		}

		protected internal override bool NetworkStreamWrite(Stream data, long size)
		{
			// Sends from the stream's position. A negative size, or one past the end, means the
			// rest: length 100, position 40 and size -1 give 60 bytes.
			if (size < 0 || data.Length - data.Position < size)
			{
				size = data.Length - data.Position;
			}
			byte[] buffer = new byte[size];
			size = data.Read(buffer, 0, buffer.Length);
			try
			{
				this.Socket.Send(buffer, 0, (int)size, SocketFlags.None);
			}
			catch (SocketException ex)
			{
				throw new SocketError(ex.Message, ex.ErrorCode, ex);
			}
			this.NetworkStream.UpdateProgress(size);
			return true;
		}

		/// <summary>
		/// Returns false without touching the stream or the peer end point.
		/// </summary>
		protected internal override bool NetworkStreamReadFrom(Stream data, ref EndPoint peerEP)
		{
			return false;
		}

		protected internal override bool NetworkStreamWriteTo(Stream data, EndPoint peerEP)
		{
			return false;
		}

		public override bool ReadData(Stream data)
		{
			return this.NetworkStream.Read(data);
		}

		public override bool WriteData(Stream data)
		{
			return this.NetworkStream.Write(data);
		}
	}
}
