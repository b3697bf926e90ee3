using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A socket connection and the network stream that reads and writes through it. The
	/// stream calls back into the NetworkStream* members to move the bytes.
	/// </summary>
	public abstract class Connection : IDisposable
	{
		private NetworkStream networkStream;
		private bool isStopping;
		private Socket socket;
		internal Action<Connection> streamReady;

		protected Connection()
		{
			this.BatchSize = 8192;
			this.BytesToProceed = -1;
			this.BitsPerSec = 0;
		}

		~Connection()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && (this.networkStream != null))
			{
				this.networkStream.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The stream asks for the connection to be closed, as after the peer ended a TLS session.
		/// </summary>
		protected virtual bool GetNeedClose()
		{
			return (this.networkStream != null) && this.networkStream.needClose;
		}

		protected internal abstract bool NetworkStreamConnect(EndPoint endPoint);
		protected internal abstract void NetworkStreamAccept();
		protected internal abstract bool NetworkStreamRead(Stream data);
		protected internal abstract bool NetworkStreamWrite(Stream data, long size);
		protected internal abstract bool NetworkStreamReadFrom(Stream data, ref EndPoint peerEP);
		protected internal abstract bool NetworkStreamWriteTo(Stream data, EndPoint peerEP);

		public abstract bool ReadData(Stream data);
		public abstract bool WriteData(Stream data);

		protected void SetActive(bool value)
		{
			this.Active = value;
			if (value)
			{
				this.isStopping = false;
			}
		}

		/// <summary>
		/// Starts a new progress count on the stream.
		/// </summary>
		protected void InitProgress(long bytesProceed, long totalBytes)
		{
			if (this.networkStream != null)
			{
				this.networkStream.InitProgress();
				this.networkStream.UpdateProgress(bytesProceed);
			}
		}

		/// <summary>
		/// Holds the transfer to BitsPerSec: the bytes just moved take the time they would at that
		/// rate.
		/// </summary>
		protected void DoSleep(int bytes)
		{
			if ((this.BitsPerSec > 0) && (bytes > 0))
			{
				Thread.Sleep((int)((long)bytes * 8 * 1000 / this.BitsPerSec));
			}
		}

		/// <summary>
		/// True once Close was called, or when the stream has moved BytesToProceed bytes.
		/// </summary>
		protected bool NeedStop()
		{
			return this.isStopping || ((this.networkStream != null) && this.networkStream.IsProceedLimit());
		}

		/// <summary>
		/// Ends the stream's session and closes the socket.
		/// </summary>
		public virtual void Close()
		{
			this.isStopping = true;
			this.Active = false;
			Socket socket = this.Socket;
			if (socket == null)
			{
				return;
			}
			try
			{
				if (this.networkStream != null)
				{
					this.networkStream.Close(false);
				}
			}
			catch (SocketError)
			{
			}
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			socket.Close();
		}

		public NetworkStream NetworkStream
		{
			get { return this.networkStream; }
			set
			{
				this.networkStream = value;
				if (value != null)
				{
					value.Connection = this;
				}
			}
		}

		public Socket Socket
		{
			get { return this.socket; }
			protected internal set
			{
				this.socket = value;
				IPEndPoint ep = (value == null) ? null : value.RemoteEndPoint as IPEndPoint;
				this.PeerIP = (ep == null) ? IPAddress.None : ep.Address;
			}
		}

		public bool Active { get; private set; }

		public bool NeedClose
		{
			get { return GetNeedClose(); }
		}

		/// <summary>
		/// The peer's address, taken when a connected socket is assigned.
		/// </summary>
		public IPAddress PeerIP { get; private set; } = IPAddress.None;

		public int BatchSize { get; set; }

		/// <summary>
		/// The bytes after which the transfer stops; -1 for no limit.
		/// </summary>
		public long BytesToProceed { get; set; }

		public int BitsPerSec { get; set; }
	}
}
