/*
 * Bit flags for certificate chain verification, based on long because CheckCacheOnly's 0x80000000
 * lies beyond the int range.
 */
using System;

namespace PelsaLio.InetSuite
{
	[Flags]
	public enum CertificateChainVerifyFlags : long
	{
		None = 0,
		CheckEndOnly = 0x10000000,
		CheckAll = 0x20000000,
		ExcludeRoot = 0x40000000,
		CacheEndCert = 0x00000001,
		CheckCacheOnly = 0x80000000,
		UseCacheOnlyUrlRetrieval = 0x00000004,
		DisableRootAutoUpdate = 0x0100,
		AccumulativeTimeout = 0x08000000,
	}
}
