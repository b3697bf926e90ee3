namespace PelsaLio.InetSuite
{
	using System;
	using System.Collections;

	/// <summary>
	/// Arguments for CheckingBounced event.
	/// </summary>
	public class CheckingBouncedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CheckingBouncedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public CheckingBouncedEventArgs(IList message)
			: base()
		{
			this.Message = message;
			// The reason starts as None and Handled as false, so a handler must set both to supply
			// its own classification.
			this.BounceReason = BounceReason.None;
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
		/// Gets or sets the bounce reason.
		/// </summary>
		/// <value>
		/// The bounce reason.
		/// </value>
		public BounceReason BounceReason
		{
			get;
			// The public setter is how a handler returns its result to the caller.
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether bounce checking is handled.
		/// </summary>
		/// <value>
		///   <c>true</c> if the bounce checking is handled; otherwise, <c>false</c>.
		/// </value>
		public bool Handled
		{
			get;
			set;
		}
	}
}
