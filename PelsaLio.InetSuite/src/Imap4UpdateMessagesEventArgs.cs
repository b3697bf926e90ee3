namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Encapsulates data that is specify values of Imap4UpdateMessage(s) event.
	/// </summary>
	public class Imap4UpdateMessagesEventArgs: Imap4MailBoxEventArgs
	{
		/// <summary>
		/// The list is held by reference and handed to handlers as given.
		/// </summary>
		private Imap4MessageList messages;

		/// <summary>
		/// Creates a new <B>Imap4UpdateMessagesEventArgs</B> instance.
		/// </summary>
		public Imap4UpdateMessagesEventArgs(Imap4CommandConnection connection, string mailBox,
			Imap4MessageList messages) : base(connection, mailBox)
		{
			// No null check is made, so a handler may receive null here.
			this.messages = messages;
		}

		/// <summary>
		/// Gets a collection of updated messages.
		/// </summary>
		public Imap4MessageList Messages 
		{
			get
			{
				return messages;
			}
		}
	}
}
