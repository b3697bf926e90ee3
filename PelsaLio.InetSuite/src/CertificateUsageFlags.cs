namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// Defines the key usage flags of a certificate.
	/// </summary>
	[Flags]
	public enum CertificateUsageFlags
	{
		/// <summary>
		/// Bit values follow the key-usage bit order, highest bit first, so values can be combined
		/// with a bitwise OR.
		/// </summary>
		CERT_DIGITAL_SIGNATURE_KEY_USAGE = 128,
		CERT_NON_REPUDIATION_KEY_USAGE = 64,
		CERT_KEY_ENCIPHERMENT_KEY_USAGE = 32,
		CERT_DATA_ENCIPHERMENT_KEY_USAGE = 16,
		CERT_KEY_AGREEMENT_KEY_USAGE = 8,
		CERT_KEY_CERT_SIGN_KEY_USAGE = 4,
		CERT_OFFLINE_CRL_SIGN_KEY_USAGE = 2,
	}
}
