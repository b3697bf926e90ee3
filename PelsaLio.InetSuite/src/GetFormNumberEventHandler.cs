namespace PelsaLio.InetSuite
{
	/// <summary>
	/// This delegate defines the format of a method that will handle the
	/// <see cref="HttpClientConnection.DoOnGetFormNumber"/> event.
	/// </summary>
	public delegate void GetFormNumberEventHandler(object sender, GetFormNumberEventArgs e);
}
