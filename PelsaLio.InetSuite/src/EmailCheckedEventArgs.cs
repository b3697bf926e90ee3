namespace PelsaLio.InetSuite
{
	using System;
	using System.Collections;

	/// <summary>
	/// Arguments for EmailChecked event.
	/// </summary>
	public class EmailCheckedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EmailCheckedEventArgs"/> class.
		/// </summary>
		/// <param name="email">The email address which was checked.</param>
		/// <param name="message">The message.</param>
		/// <param name="bounceReason">The bounce reason.</param>
		public EmailCheckedEventArgs(string email, IList message, BounceReason bounceReason)
			: base()
		{
			// The message list is kept by reference, not copied, so changes made by the caller
			// after the event is raised are visible through this property.
			this.Email = email;
			this.Message = message;
			this.BounceReason = bounceReason;
		}

		/// <summary>
		/// Gets the email address which was checked.
		/// </summary>
		/// <value>
		/// The email address which was checked.
		/// </value>
		public string Email
		{
			get;
			// All three values are read-only for handlers; this event reports a result and cannot
			// change it.
			private set;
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
