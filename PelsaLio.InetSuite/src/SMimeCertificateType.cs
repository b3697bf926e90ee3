namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Defines the class of certificate to be used in the SMIME encoding/decoding.
	/// </summary>
	public enum SMimeCertificateType
	{
		/// <summary>
		/// Certificate for encryption.
		/// </summary>
		Encryption = 0,
		/// <summary>
		/// Certificate for signing.
		/// </summary>
		Signing = 1,
	}
}
