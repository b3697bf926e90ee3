namespace PelsaLio.InetSuite.CryptApi
{
	/// <summary>
	/// Contains values that represent the version of an X509 standard certificate.
	/// </summary>
	public enum CertificateVersion : int
	{
		/// <summary>X509 certificate version 1.</summary>
		CERT_V1 = 0,
		/// <summary>X509 certificate version 2.</summary>
		CERT_V2 = 1,
		/// <summary>X509 certificate version 3.</summary>
		CERT_V3 = 2
	}
}
