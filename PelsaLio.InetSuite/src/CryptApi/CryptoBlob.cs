using System;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.CryptApi
{
	/// <summary>
	/// Contains arbitrary length encoded strings.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CryptoBlob
	{
		/// <summary>The number of bytes in the blob data.</summary> 
		public int cbData;
		/// <summary>A pointer to the blob data.</summary> 
		public IntPtr pbData;
	}
}
