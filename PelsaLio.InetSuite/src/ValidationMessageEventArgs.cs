namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// Arguments for ValidatingMessage event.
	/// </summary>
	public class ValidationMessageEventArgs : EventArgs
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationMessageEventArgs"/> class.
		/// </summary>
		/// <param name="emailToValidate">The email address to validate.</param>
		/// <param name="emailFrom">The email address that sends verification messages.</param>
		/// <param name="subject">The message subject.</param>
		/// <param name="body">The message body.</param>
		public ValidationMessageEventArgs(string emailToValidate, string emailFrom, string subject, string body)
			: base()
		{
			// Message starts as an empty collection created here, so handlers may add lines to it
			// without a null check.
			this.Message = new StringCollectionEx();
			// The address to validate has a private setter, while sender, subject and body can be
			// changed by handlers before the message is built.
			this.EmailToValidate = emailToValidate;
			this.EmailFrom = emailFrom;
			this.Subject = subject;
			this.Body = body;
		}

		/// <summary>
		/// Gets the full message.
		/// </summary>
		/// <value>
		/// The full message.
		/// </value>
		public StringCollectionEx Message
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the email address to validate.
		/// </summary>
		/// <value>
		/// The email address to validate.
		/// </value>
		public string EmailToValidate
		{
			// This stays read-only, so a handler can reshape the message but not change which
			// address is validated.
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the email address that sends verification messages.
		/// </summary>
		/// <value>
		/// The email address that sends verification messages.
		/// </value>
		public string EmailFrom
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message subject.
		/// </summary>
		/// <value>
		/// The message subject.
		/// </value>
		public string Subject
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message body.
		/// </summary>
		/// <value>
		/// The message body.
		/// </value>
		public string Body
		{
			get;
			set;
		}
	}
}
