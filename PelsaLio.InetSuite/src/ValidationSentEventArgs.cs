namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// Arguments for ValidationSent event.
	/// </summary>
	public class ValidationSentEventArgs : EventArgs
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationSentEventArgs"/> class.
		/// </summary>
		/// <param name="emailToValidate">The email address which was validated.</param>
		public ValidationSentEventArgs(string emailToValidate)
			: base()
		{
			// The address is stored as given, and the private setter stops handlers from changing
			// it after the event is raised.
			this.EmailToValidate = emailToValidate;
		}

		/// <summary>
		/// Gets the email address which was validated.
		/// </summary>
		public string EmailToValidate
		{
			get;
			private set;
		}
	}
}
