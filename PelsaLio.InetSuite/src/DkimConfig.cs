namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A configuration class that extends class <see cref="Config" /> and
	/// defines specific DKIM types for Message Canonicalization and
	/// Signature and Public Key Algorithms.
	/// </summary>
	/// <seealso cref="Config" />
	/// <seealso cref="PelsaLio.InetSuite.Config" />
	public class DkimConfig : Config
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DkimConfig" /> class.
		/// </summary>
		/// <seealso cref="PelsaLio.InetSuite.DkimConfig" />
		public DkimConfig()
		{
			// Keys are the algorithm and canonicalization names as written in signature header
			// tags, mapping each to the class that implements it.
			SetType("sha1", typeof(Sha1));
			SetType("sha256", typeof(Sha256));

			SetType("rsa-sha1", typeof(SignatureRsaSha1));
			SetType("rsa-sha256", typeof(SignatureRsaSha256));

			SetType("simple", typeof(DkimSimpleCanonicalizer));
			SetType("relaxed", typeof(DkimRelaxedCanonicalizer));

			// The key type name maps to the RSA key class used by both rsa-sha1 and rsa-sha256.
			SetType("rsa", typeof(CryptRsaKey));
		}
	}
}
