using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for the DirectoryList event of the SFtpClient class that is raised when client receives file information in directory. 
	/// </summary>
	public class SFtpDirectoryListingEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the SFtpDirectoryListingEventArgs class.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="fileAttrs">File attributes.</param>
		public SFtpDirectoryListingEventArgs(string fileName, SFtpFileAttrs fileAttrs)
		{
			// Both values are stored as given; null is not rejected.
			FileName = fileName;
			// The private setters make the arguments read-only to event handlers.
			FileAttrs = fileAttrs;
		}

		/// <summary>
		/// Gets the file name.
		/// </summary>
		public string FileName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the file attributes.
		/// </summary>
		public SFtpFileAttrs FileAttrs
		{
			get;
			private set;
		}
	}
}
