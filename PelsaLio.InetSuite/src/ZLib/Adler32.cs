using System;
using PelsaLio.InetSuite.ZLib;

namespace PelsaLio.InetSuite.ZLib
{
	/// <summary>
	/// Computes Adler32 checksum for a stream of data.
	/// </summary>
	/// Class is not thread safe
	public sealed class Adler32 : ICheckSum
	{
		/// <summary>
		/// s1 lives in the low 16 bits and s2 in the high 16 bits; both are kept below BASE between
		/// updates.
		/// </summary>
		private static readonly uint BASE = 65521;   // largest prime smaller than 65536      
		private uint checksum;

		/// <summary>
		/// Returns the Adler32 data checksum computed so far.
		/// </summary>
		public long Value 
		{
			get
			{
				return checksum;
			}
		}

		/// <summary>
		/// Creates a new instance of the <tt>Adler32</tt> class.
		/// The checksum starts off with a value of 1.
		/// </summary>
		public Adler32() 
		{
           Reset();
		}

		/// Resets the Adler32 checksum to the initial value.
		public void Reset() 
		{
            // A reset state means s1 = 1, s2 = 0. One byte 97 then gives s1 = 98, s2 = 98, so the
            // checksum is 98 * 65536 + 98 = 6422626.
            checksum = 1; //Initialize to 1
		}

		/// <summary>
		/// Updates the checksum with the byte b.
		/// </summary>
		/// <param name="bval">The data value to add. The high byte of the int is ignored</param>
		public void Update(int bval) 
		{
            uint s1 = checksum & 0xFFFF;
            uint s2 = checksum >> 16;

            s1 = (s1 + ((uint)bval & 0xFF)) % BASE;
            s2 = (s1 + s2) % BASE;

            // s2 is below 65521, so the shift cannot overflow uint.
            checksum = (s2 << 16) + s1;
		}

		/// <summary>
		/// Updates the checksum with an array of bytes.
		/// </summary>
		/// <param name="buffer">the source of the data to update with</param>
		public void Update(byte[] buffer) 
		{
			Update(buffer, 0, buffer.Length);
		}   
		
		/// <summary>
		/// Updates the checksum with the bytes taken from the array.
		/// </summary>
		/// <param name="buf">
		/// buffer an array of bytes
		/// </param>
		/// <param name="off">
		/// offset the start of the data used for this update
		/// </param>
		/// <param name="len">
		/// length the number of bytes to use for this update
		/// </param>
		public void Update(byte[] buf, int off, int len) 
		{
			if (buf == null) 
			{
				throw new System.ArgumentNullException("buf");
			}
			if (off < 0 || len < 0 || off + len > buf.Length) 
			{
				throw new System.ArgumentOutOfRangeException();
			}
            
            uint s1 = checksum & 0xFFFF;
            uint s2 = checksum >> 16;			
			
			// A zero len skips the loop and leaves the checksum unchanged.
			while (len > 0)
			{
				// We can defer the modulo operation:
				// s1 maximally grows from 65521 to 65521 + 255 * 3800
				// s2 maximally grows by 3800 * median(s1) = 2090079800 < 2^31
				int n = 3800;
				if (n > len) 
				{
					n = len;
				}
				len -= n;
				while (--n >= 0) 
				{
					s1 = s1 + (uint)(buf[off++] & 0xFF);
					s2 = s2 + s1;
				}
				// Reducing after each block restarts the next block below BASE, which the
				// deferred-modulo bound relies on.
				s1 %= BASE;
				s2 %= BASE;			
			}
			checksum = (s2 << 16) | s1;		
		}
	}
}
