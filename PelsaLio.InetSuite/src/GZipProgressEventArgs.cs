using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for GZip Progress event
	/// </summary>
	public class GZipProgressEventArgs : EventArgs
	{
		private long bytesProceed;
		private long totalBytes;
		
		/// <summary>
		/// Initializes a new instance of the GZipProgressEventArgs class
		/// </summary>
		/// <param name="bytesProceed">Number of the proceeded bytes</param>
		/// <param name="totalBytes">Overall number of bytes to be proceeded</param>
		public GZipProgressEventArgs(long bytesProceed, long totalBytes)
		{
			// Stored as given, with no check that bytesProceed stays within totalBytes. Handlers
			// computing a percentage must guard a zero total.
			this.bytesProceed = bytesProceed;
			this.totalBytes = totalBytes;
		}

		/// <summary>
		/// Gets the number of the proceeded bytes
		/// </summary>
		public long BytesProceed 
		{
			get {return bytesProceed;}
		}

		/// <summary>
		/// Gets the overall number of bytes to be proceeded
		/// </summary>
		public long TotalBytes 
		{
			get {return totalBytes;}
		}
	}
}
