namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that handles an asynchronous connect event.
	/// </summary>
	public delegate void AsyncConnectEventHandler(object sender, AsyncConnectEventArgs e);
}
