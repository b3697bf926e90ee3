namespace PelsaLio.InetSuite
{
	using System;
	using System.Collections;

	/// <summary>
	/// Arguments for CheckingFailed and CheckingTemporaryFailed events.
	/// </summary>
	public class CheckingSignatureEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CheckingSignatureEventArgs"/> class.
		/// </summary>
		/// <param name="signatures">The specific signatures.</param>
		/// <param name="message">The message.</param>
		public CheckingSignatureEventArgs(string[] signatures, IList message)
			: base()
		{
			// The signature array and message list are stored by reference, so a handler that
			// edits the array changes what the caller sees.
			this.Signatures = signatures;
			this.Message = message;
			// Both flags start false, so when no handler sets them the caller sees that nothing
			// was found and nothing was handled.
			this.IsFound = false;
			this.Handled = false;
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
		/// Gets the specific signature.
		/// </summary>
		/// <value>
		/// The specific signature.
		/// </value>
		public string[] Signatures
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the specific signature was found.
		/// </summary>
		/// <value>
		///   <c>true</c> if the specific signature was found; otherwise, <c>false</c>.
		/// </value>
		public bool IsFound
		{
			get;
			// The public setter lets a handler report the outcome of its own match back to the
			// code that raised the event.
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether signature checking is handled.
		/// </summary>
		/// <value>
		///   <c>true</c> if the signature checking was handled; otherwise, <c>false</c>.
		/// </value>
		public bool Handled
		{
			get;
			set;
		}
	}
}
