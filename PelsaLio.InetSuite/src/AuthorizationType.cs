/*
 * Lists authorization types by position: Basic is 0 and AutoDetect is 1.
 */
namespace PelsaLio.InetSuite
{
	public enum AuthorizationType : int
	{
	    Basic,
        AutoDetect,
	}
}
