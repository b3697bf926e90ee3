/*
 * Bit flags selecting bounce categories; All ORs the four bits, 1|2|4|8 = 15.
 */
using System;

namespace PelsaLio.InetSuite
{
	[Flags]
	public enum BounceDeleteFlags
	{
		None = 0,
		TemporaryFailed = 1,
		Blocked = 2,
		Failed = 4,
		Unknown = 8,

		All = TemporaryFailed | Blocked | Failed | Unknown
	}
}
