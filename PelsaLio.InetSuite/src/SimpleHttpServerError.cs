namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// The exception that is raised when SimpleHttpServer encounters an error.
	/// </summary>
	[Serializable]
	public class SimpleHttpServerError: SocketError
	{
		/// <summary>
		/// Declares SimpleHttpServer invalid HTTP request format.
		/// </summary>
		public const string InvalidHTTPRequestFormat = "Invalid HTTP request format";
		/// <summary>
		/// Declares SimpleHttpServer invalid HTTP request format code.
		/// </summary>
		public const int InvalidHTTPRequestFormatCode = -100;


		/// <summary>
		/// Initializes a new instance of the SimpleHttpServerError class.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="errorCode">Error code.</param>
		public SimpleHttpServerError(string message, int errorCode) : base(message, errorCode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SimpleHttpServerError class.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="errorCode">Error code.</param>
		/// <param name="exception">The exception that is the cause of the current exception.</param>
		public SimpleHttpServerError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}
	}
}
