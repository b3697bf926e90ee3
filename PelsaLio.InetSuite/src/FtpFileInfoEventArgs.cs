namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for 
	/// <see cref="FtpClientConnection.GetFileInfo"/>, 
	/// <see cref="FtpClientConnection.GetRecentFileInfo"/>,
	/// <see cref="FtpClientConnection.BeginSession"/> and 
	/// <see cref="FtpClientConnection.CreateDirectory"/>
	/// methods events.
	/// </summary>
	public class FtpFileInfoEventArgs: FtpStatusEventArgs
	{
		private string name;
		/// <summary>
		/// Info is writable, so a handler may swap the file information that the raiser reads back
		/// after the event.
		/// </summary>
		private FtpFileInfo info;

		/// <summary>
		/// Creates a new <B>FtpFileInfoEventArgs</B> instance.
		/// </summary>
		public FtpFileInfoEventArgs(FtpCommandConnection connection, string name, FtpFileInfo info,
			bool success):
			base(connection, success)
		{
			// Name and info are stored as given, and either may be null when success is false.
			this.name = name;
			this.info = info;
		}

		/// <summary>
		/// Gets the name of a file.
		/// </summary>
		public string Name 
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets or sets a file information.
		/// </summary>
		public FtpFileInfo Info 
		{
			get
			{
				return info;
			}
			// Only Info has a setter, so Name stays fixed for the life of the event.
			set 
			{
				info = value;
			}
		}
	}
}
