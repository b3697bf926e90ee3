using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents an exception
	/// </summary>
	[Serializable()]
	public class MailMessageError : Exception
	{
		private int errorCode;

		/// <summary>
		/// Initializes a new instance of the MailMessageError class
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="errorCode">Error code</param>
		public MailMessageError(string message, int errorCode) : base(message) 
		{
			// The code travels with the exception. SMimeMessageError defines -2 to -5 for signed
			// and encrypted states.
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Initializes a new instance of the MailMessageError class
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="errorCode">Error code</param>
		/// <param name="exception">Original exception</param>
		public MailMessageError(string message, int errorCode, Exception exception) : base(message, exception)
		{
			// The given exception becomes InnerException.
			this.errorCode = errorCode;
		}
		
		/// <summary>
		/// Gets the error code
		/// </summary>
		public int ErrorCode {get {return this.errorCode;}}
	}
}
