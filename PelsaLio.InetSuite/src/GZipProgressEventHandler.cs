namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that handles a GZip progress event.
	/// </summary>
	public delegate void GZipProgressEventHandler(object sender, GZipProgressEventArgs e);
}
