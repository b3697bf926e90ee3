namespace PelsaLio.InetSuite
{
	/// <summary>
	/// How a server offers TLS. The values match ClientTlsMode's for the same mode.
	/// </summary>
	public enum ServerTlsMode
	{
		None = 0,
		ExplicitAllow = 1,
		Implicit = 2,
		ExplicitRequire = 3
	}
}
