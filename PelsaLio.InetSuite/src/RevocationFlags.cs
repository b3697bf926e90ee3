namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Defines the certificate revocation status checking modes. Also you can exclude the root certificate
	/// from checking by adding the <see cref="ExcludeRoot"/> flag.
	/// </summary>
	public enum RevocationFlags
	{
		/// <summary>
		/// Zero means no revocation checking. The values sit in the high bits, so CheckEndOnly or
		/// CheckAll can be combined with ExcludeRoot by bitwise OR without overlap.
		/// </summary>
		None = 0,

		/// <summary>
		/// Check the end certificate revocation status only.
		/// </summary>
		CheckEndOnly = 0x10000000,
		
		/// <summary>
		/// Check the revocation status of all the certificates in the certificate chain.
		/// </summary>
		CheckAll = 0x20000000,
		
		/// <summary>
		/// Exclude the root certificate when checking revocation status.
		/// </summary>
		ExcludeRoot = 0x40000000
	}
}
