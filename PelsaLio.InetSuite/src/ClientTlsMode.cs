/*
 * TLS modes for a client connection, explicitly numbered 0 to 3 with None as 0.
 */
namespace PelsaLio.InetSuite
{
	public enum ClientTlsMode : int
	{
		None = 0,
		Automatic = 1,
		Implicit = 2,
		Explicit = 3
	}
}
