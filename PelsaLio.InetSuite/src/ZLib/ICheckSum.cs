namespace PelsaLio.InetSuite.ZLib
{
	using System;
	
	/// <summary>
	/// Computes an Adler-32 checksum.
	/// </summary>
	public interface ICheckSum
	{
		/// <summary>
		/// Returns the Adler32 data checksum computed so far.
		/// </summary>
		long Value{get;}
		
		/// <summary>
		/// Resets the Adler32 checksum.
		/// </summary>
		void Reset();

        /// <summary>
		/// Updates the checksum with the byte b.
        /// </summary>
		/// <param name="bval"></param>
		void Update(int bval);

        /// <summary>
        /// Updates the checksum with the bytes taken from the array.
        /// </summary>
        /// <param name="buffer">
		/// Buffer an array of bytes
		/// </param>
		void Update(byte[] buffer);

        /// <summary>
        /// Adds the byte array to the data checksum.
        /// </summary>
        /// <param name="buf">
		/// The buffer which contains the data
        /// </param>
        /// <param name="off">
		/// The offset in the buffer where the data starts
        /// </param>
        /// <param name="len">
		/// the number of data bytes to add.
        /// </param>
		void Update(byte[] buf, int off, int len);
	}
}
