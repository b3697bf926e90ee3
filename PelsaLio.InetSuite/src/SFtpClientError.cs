using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// An exception thrown when an SFTP error occured. 
	/// </summary>
	[Serializable]
	public class SFtpClientError : SocketError 
	{
		/// <summary>
		/// ErrorCode for SFtpVersionError exception if server does not support version 3 of the SFTP protocol.
		/// </summary>
		public const string SFtpVersionError = "Cannot receive the protocol version";

		/// <summary>
		/// ErrorCode for SFtpUnknownStatus exception.
		/// </summary>
		public const string SFtpUnknownStatus = "Unknown status code";

		/// <summary>
		/// ErrorCode for SFtpOperationError exception.
		/// </summary>
		public const string SFtpOperationError = "The operation failure";

		/// <summary>
		/// ErrorCode for SFtpPathError exception.
		/// </summary>
		public const string SFtpPathError = "The path operation failure";

		/// <summary>
		/// ErrorCode for SFtpOldVersionError exception.
		/// </summary>
		public const string SFtpOldVersionError = "The server is too old to support this operation";

		/// <summary>
		/// Initializes a new instance of the SFtpClientError class with the specified 
		/// error message and exception code.
		/// </summary>
		/// <param name="message">A message, explaining the reason for this exception.</param>
		/// <param name="errorCode">The exception code.</param>
		///<list type="table">
		///<item><term>SFtpVersionError</term><description>Cannot receive the protocol version.</description></item>
		///<item><term>SFtpUnknownStatus</term><description>Unknown status code.</description></item>
		///<item><term>SFtpOperationError</term><description>The operation failure.</description></item>
		///<item><term>SFtpPathError</term><description>The path operation failure.</description></item>
		///<item><term>SFtpOldVersionError</term><description>The server is too old to support this operation.</description></item>
		///<item><term>SFtpStatusErrorBase</term><description>Any other SFTP3 error can be retrieved from the SFtpClient.SFtpStatusCode property when SFTP client receives a status code with OP_STATUS command and this SFtpClientError exception is thrown.</description></item>
		///</list>
		public SFtpClientError(string message, int errorCode) : base(message, errorCode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SFtpClientError class with the specified 
		/// error message, exception code and inner exception.
		/// </summary>
		/// <param name="message">A message, explaining the reason for this exception.</param>
		/// <param name="errorCode">The exception code.</param>
		/// <param name="exception">Inner exception.</param>
		///<list type="table">
		///<item><term>SFtpVersionError</term><description>Cannot receive the protocol version.</description></item>
		///<item><term>SFtpUnknownStatus</term><description>Unknown status code.</description></item>
		///<item><term>SFtpOperationError</term><description>The operation failure.</description></item>
		///<item><term>SFtpPathError</term><description>The path operation failure.</description></item>
		///<item><term>SFtpOldVersionError</term><description>The server is too old to support this operation.</description></item>
		///<item><term>SFtpStatusErrorBase</term><description>Any other SFTP3 error can be retrieved from the SFtpClient.SFtpStatusCode property when SFTP client receives a status code with OP_STATUS command and this SFtpClientError exception is thrown.</description></item>
		///</list>
		public SFtpClientError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}
	}
}
