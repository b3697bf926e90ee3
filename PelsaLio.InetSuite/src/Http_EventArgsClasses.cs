namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that handles an HTTP authentication request.
	/// </summary>
	public delegate void HttpAuthenticateEventHandler(object sender, HttpAuthenticateEventArgs e);

	/// <summary>
	/// Represents the method that supplies a certificate for SMIME encoding/decoding.
	/// </summary>
	public delegate void GetSMimeCertificateEventHandler(object sender, GetSMimeCertificateEventArgs e);
}
