namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the 
	/// <see cref="FtpClientConnection.GotFileInfo"/>, 
	/// <see cref="FtpClientConnection.GotRecentFileInfo"/>,
	/// and 
	/// <see cref="FtpClientConnection.GotCreateDirectory"/>
	/// events.
	/// </summary>
	public delegate void FtpFileInfoEventHandler(object sender, FtpFileInfoEventArgs e);
}
