using System;

namespace PelsaLio.InetSuite
{
	public delegate void GetCertificateEventHandler(object sender, GetCertificateEventArgs e);

	public delegate void VerifyPeerEventHandler(object sender, VerifyPeerEventArgs e);

	public delegate void VerifyClientEventHandler(object sender, VerifyClientEventArgs e);

	/// <summary>
	/// Asks for the local certificate of a TLS session; ExtraCerts are sent along with it.
	/// </summary>
	public class GetCertificateEventArgs : EventArgs
	{
		public GetCertificateEventArgs()
		{
			this.Certificate = null;
			this.ExtraCerts = new CertificateList(false);
		}

		public Certificate Certificate { get; set; }

		public CertificateList ExtraCerts { get; }
	}
}
