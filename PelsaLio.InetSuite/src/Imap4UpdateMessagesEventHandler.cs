namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the 
	/// <see cref="Imap4ClientConnection.GotUpdateMessages"/> event.
	/// </summary>
	public delegate void Imap4UpdateMessagesEventHandler(object sender, Imap4UpdateMessagesEventArgs e);
}
