namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for <B>Imap4GetMessages</B> event.
	/// </summary>
	public class Imap4GetMessagesEventArgs: Imap4MailBoxEventArgs
	{
		/// <summary>
		/// Handlers get the same list instance that was passed in, not a copy.
		/// </summary>
		private Imap4MessageList messages;

		/// <summary>
		/// Creates a new <B>Imap4GetMessagesEventArgs</B> instance.
		/// </summary>
		public Imap4GetMessagesEventArgs(Imap4CommandConnection connection, string mailBox,
			Imap4MessageList messages) : base(connection, mailBox)
		{
			// The list is stored without any checks, so null is passed through.
			this.messages = messages;
		}

		/// <summary>
		/// Gets a collection of the fetched messages.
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
