using System;
using System.IO;
using System.Net;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The plain stream of a connection: it hands the bytes straight to the connection's
	/// socket. TlsNetworkStream overrides it to encrypt them.
	/// </summary>
	public class NetworkStream : IDisposable
	{
		/// <summary>
		/// Set by a subclass when the peer ended the session and the connection is to be closed.
		/// </summary>
		protected internal bool needClose;
		private long bytesProceed;

		public NetworkStream()
		{
			this.needClose = false;
			this.NextAction = NetworkStreamAction.None;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected void SetNextAction(NetworkStreamAction action)
		{
			this.NextAction = action;
		}

		protected void ClearNextAction()
		{
			this.NextAction = NetworkStreamAction.None;
		}

		public virtual bool Connect(EndPoint endPoint)
		{
			return this.Connection.NetworkStreamConnect(endPoint);
		}

		public virtual void Accept()
		{
			this.Connection.NetworkStreamAccept();
		}

		public virtual void AcceptEnd()
		{
		}

		/// <summary>
		/// Appends what was received to data; false when the read could not be completed.
		/// </summary>
		public virtual bool Read(Stream data)
		{
			return this.Connection.NetworkStreamRead(data);
		}

		/// <summary>
		/// Sends data from its position; false when not all of it could go out yet.
		/// </summary>
		public virtual bool Write(Stream data)
		{
			return this.Connection.NetworkStreamWrite(data, -1);
		}

		/// <summary>
		/// The session is up and data can flow: the connection is told so.
		/// </summary>
		public virtual void StreamReady()
		{
			Action<Connection> handler = this.Connection.streamReady;
			if (handler != null)
			{
				handler(this.Connection);
			}
		}

		/// <summary>
		/// A plain stream has no session settings to hand on.
		/// </summary>
		public virtual void CopyTo(NetworkStream destination)
		{
		}

		/// <summary>
		/// A plain stream has no session to end.
		/// </summary>
		public virtual void Close(bool notifyPeer)
		{
		}

		public virtual void InitClientSession()
		{
		}

		public virtual void InitServerSession()
		{
		}

		public virtual int GetReadBatchSize()
		{
			return this.Connection.BatchSize;
		}

		public virtual int GetWriteBatchSize()
		{
			return this.Connection.BatchSize;
		}

		/// <summary>
		/// True when BytesToProceed is set (not -1) and that many bytes have been moved.
		/// </summary>
		public virtual bool IsProceedLimit()
		{
			return (this.Connection.BytesToProceed > -1) && (this.Connection.BytesToProceed <= this.bytesProceed);
		}

		public virtual void InitProgress()
		{
			this.bytesProceed = 0;
		}

		public virtual void UpdateProgress(long bytesProceed)
		{
			this.bytesProceed += bytesProceed;
		}

		public Connection Connection { get; internal set; }

		public NetworkStreamAction NextAction { get; private set; }

		/// <summary>
		/// Data was read and kept back, to be returned by the next Read.
		/// </summary>
		public bool HasReadData { get; protected set; }

		/// <summary>
		/// The local address of the connection.
		/// </summary>
		public IPAddress IP
		{
			get
			{
				IPEndPoint ep = this.Connection.Socket.LocalEndPoint as IPEndPoint;
				return (ep == null) ? IPAddress.None : ep.Address;
			}
		}
	}
}
