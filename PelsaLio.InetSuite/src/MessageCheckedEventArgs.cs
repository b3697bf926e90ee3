namespace PelsaLio.InetSuite
{
	using System;
	using System.Collections;

	/// <summary>
	/// Arguments for MessageChecked event.
	/// </summary>
	public class MessageCheckedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MessageCheckedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="bounceReason">The bounce reason.</param>
		/// <param name="messageNo">The message number.</param>
		public MessageCheckedEventArgs(IList message, BounceReason bounceReason, int messageNo)
			: base()
		{
			// The list reference is stored, not copied, so handlers see the same list the caller
			// passed, including any later changes to it.
			this.Message = message;
			this.BounceReason = bounceReason;
			this.MessageNo = messageNo;
		}


		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>
		/// The message.
		/// </value>
		public IList Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the message number.
		/// </summary>
		/// <value>
		/// The message number.
		/// </value>
		public int MessageNo
		{
			get;
			// The number is stored as given, and nothing here checks its range.
			private set;
		}

		/// <summary>
		/// Gets the bounce reason.
		/// </summary>
		/// <value>
		/// The bounce reason.
		/// </value>
		public BounceReason BounceReason
		{
			get;
			private set;
		}
	}
}
