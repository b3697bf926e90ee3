namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the 
	/// <see cref="Imap4ClientConnection.GotGetMessages"/> event.
	/// </summary>
	public delegate void Imap4GetMessagesEventHandler(object sender, Imap4GetMessagesEventArgs e);
}
