namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// Arguments for AsyncError events.
	/// </summary>
	public class AsyncErrorEventArgs : EventArgs
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncErrorEventArgs"/> class.
		/// </summary>
		/// <param name="asyncAction">The value which specifies the operation that is being performed.</param>
		/// <param name="errorCode">SMTP error code</param>
		/// <param name="message">The error description.</param>
		public AsyncErrorEventArgs(AsyncAction asyncAction, int errorCode, string message)
			: base()
		{
			// The values are stored as given, with no validation, so a null message or any error
			// code passes through to handlers unchanged.
			this.AsyncAction = asyncAction;
			this.ErrorCode = errorCode;
			this.Message = message;
		}

		/// <summary>
		/// Gets the value which specifies the operation that is being performed.
		/// </summary>
		public AsyncAction AsyncAction
		{
			get;
			// The private setter keeps the arguments read-only for handlers once the event is
			// raised.
			private set;
		}

		/// <summary>
		/// Gets the error code received from the mail server.
		/// </summary>
		public int ErrorCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the error description received from the mail server.
		/// </summary>
		public string Message
		{
			get;
			private set;
		}
	}
}
