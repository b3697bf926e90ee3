/*
 * Bounce categories as plain values 0 to 4, not flags, with None first.
 */
namespace PelsaLio.InetSuite
{
	public enum BounceReason
	{
		None,
		TemporaryFailed,
		Blocked,
		Failed,
		Unknown
	}
}
