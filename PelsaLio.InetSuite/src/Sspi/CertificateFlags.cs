using System;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// Contains values used to specify the options used for server certificate validation .
	/// </summary> 
	[Flags()]
	public enum CertificateFlags : long
	{
		/// <summary>No specific options specified (no flags).</summary>
		None = 0,
		/// <summary>Ignores failures related to certification authority revocation.</summary>
		IgnoreRevocation = 0x00000080,
		/// <summary>Ignores failures related to untrusted certification authority (CA).</summary>
		IgnoreUnknownAuthority = 0x00000100,
		/// <summary>Ignores failures related to enhanced key usage.</summary>
		IgnoreWrongUsage = 0x00000200,
		/// <summary>Ignores failures related to the certificate common name not matching the server name.</summary>
		IgnoreCommonNameInvalid = 0x00001000,
		/// <summary>Ignores failures related to the failures related to the certificate date being invalid.</summary>
		IgnoreDateInvalid = 0x00002000,
	}
}
