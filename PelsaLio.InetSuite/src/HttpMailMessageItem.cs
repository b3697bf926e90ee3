namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents an HTTP-Mail message item. Special entity of message list.
	/// </summary>
	public class HttpMailMessageItem
	{
		/// <summary>
		/// The fields are only written from outside this class, since no setter or constructor is
		/// shown; derived classes and this assembly fill them when building a message list.
		/// </summary>
		internal protected string href_;
		internal protected string response_;
		internal protected bool   isRead_;
		/// <summary>
		/// A long is used here, so sizes beyond the int range are kept whole.
		/// </summary>
		internal protected long   contentLength_;
		internal protected string subject_;
		internal protected string date_;
		internal protected string from_;

		/// <summary>
		/// Gets the path to the message.
		/// </summary>
		public string Href
		{
			get
			{
				return href_;
			}
		}

		/// <summary>
		/// Gets the message response.
		/// </summary>
		public string Response
		{
			get
			{
				return response_;
			}
		}

		/// <summary>
		/// Indicates whether the message has been read.
		/// </summary>
		public bool IsRead
		{
			get
			{
				return isRead_;
			}
		}

		/// <summary>
		/// Gets the message content length.
		/// </summary>
		public long ContentLength
		{
			get
			{
				return contentLength_;
			}
		}

		/// <summary>
		/// Gets the subject of the message.
		/// </summary>
		public string Subject
		{
			get
			{
				return subject_;
			}
		}

		/// <summary>
		/// Gets the date of the message.
		/// </summary>
		public string Date
		{
			get
			{
				return date_;
			}
		}

		/// <summary>
		/// Gets the author of the message.
		/// </summary>
		public string From
		{
			get
			{
				return from_;
			}
		}
	}
}
