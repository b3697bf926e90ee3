namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Holds the enumeration constants that specify certificate enhanced key usage.
	/// </summary>
	public class CertificateEnhancedUsage
	{
		/// <summary>
		/// The private constructor stops instances; the class only holds string constants. The
		/// first five OIDs share the OID_PKIX_KP prefix, with the usages as child arcs .1 to .4.
		/// The last two sit under a separate arc.
		/// </summary>
		private CertificateEnhancedUsage()
		{
		}

		/// <summary>
		/// OID for all extended key usages
		/// </summary>
		public const string OID_PKIX_KP = "1.3.6.1.5.5.7.3";

		/// <summary>
		/// OID enhancedKeyUsage for server authentication
		/// </summary>
		public const string OID_PKIX_KP_SERVER_AUTH = "1.3.6.1.5.5.7.3.1";

		/// <summary>
		/// OID enhancedKeyUsage for client authentication
		/// </summary>
		public const string OID_PKIX_KP_CLIENT_AUTH = "1.3.6.1.5.5.7.3.2";

		/// <summary>
		/// OID enhancedKeyUsage for code signing
		/// </summary>
		public const string OID_PKIX_KP_CODE_SIGNING = "1.3.6.1.5.5.7.3.3";

		/// <summary>
		/// OID enhancedKeyUsage for e-mail protection
		/// </summary>
		public const string OID_PKIX_KP_EMAIL_PROTECTION = "1.3.6.1.5.5.7.3.4";

		/// <summary>
		/// OID enhancedKeyUsage for certificate trust list signing
		/// </summary>
		public const string OID_KP_CTL_USAGE_SIGNING = "1.3.6.1.4.1.311.10.3.1";

		/// <summary>
		/// OID enhancedKeyUsage for time stamp signing
		/// </summary>
		public const string OID_KP_TIME_STAMP_SIGNING = "1.3.6.1.4.1.311.10.3.2";
	}
}
