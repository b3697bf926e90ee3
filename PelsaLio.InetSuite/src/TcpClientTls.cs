using System.ComponentModel;
using PelsaLio.InetSuite.Sspi;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A client that can run its connection over TLS: from the start (Implicit) or after the
	/// protocol's STARTTLS command (Explicit, and Automatic when the server offers it).
	/// </summary>
	public class TcpClientTls : TcpClient
	{
		public TcpClientTls()
		{
			this.UseTls = ClientTlsMode.None;
			this.TlsFlags = TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12;
		}

		protected override NetworkStream CreateNetworkStream()
		{
			if (this.UseTls == ClientTlsMode.Implicit)
			{
				return this.CreateTlsStream();
			}
			return base.CreateNetworkStream();
		}

		private TlsNetworkStream CreateTlsStream()
		{
			TlsNetworkStream tls = new TlsNetworkStream();
			tls.TargetName = this.Server;
			tls.TlsFlags = this.TlsFlags;
			return tls;
		}

		/// <summary>
		/// Runs the TLS handshake of the connection's stream until it needs nothing more.
		/// </summary>
		private void Handshake()
		{
			NetworkStream stream = this.Connection.NetworkStream;
			stream.InitClientSession();
			while (stream.NextAction != NetworkStreamAction.None)
			{
				if (stream.NextAction == NetworkStreamAction.Write)
				{
					stream.Write(null);
				}
				else
				{
					stream.Read(null);
				}
			}
		}

		protected override void AfterConnect()
		{
			if (this.IsTls)
			{
				this.Handshake();
			}
			base.AfterConnect();
		}

		/// <summary>
		/// Switches the open connection to TLS; the protocol's STARTTLS command must have been
		/// accepted first.
		/// </summary>
		protected void StartTls()
		{
			this.Connection.NetworkStream = this.CreateTlsStream();
			this.Handshake();
		}

		[Browsable(false)]
		public bool IsTls
		{
			get { return this.Active && (this.Connection.NetworkStream is TlsNetworkStream); }
		}

		[DefaultValue(ClientTlsMode.None)]
		public ClientTlsMode UseTls { get; set; }

		[DefaultValue(TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12)]
		public TlsFlags TlsFlags { get; set; }
	}
}
