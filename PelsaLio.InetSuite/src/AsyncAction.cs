/*
 * Names four asynchronous operations; members take implicit values 0 to 3 in declaration order.
 */
namespace PelsaLio.InetSuite
{
	public enum AsyncAction : int
	{
		Connect,
		Disconnect,
		Read,
		Write
	}
}
