namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The kind of proxy a client connects through.
	/// </summary>
	public enum FirewallType
	{
		Socks4,
		Socks5
	}
}
