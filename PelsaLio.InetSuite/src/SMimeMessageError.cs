using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents an exception
	/// </summary>
	[Serializable()]
	public class SMimeMessageError : MailMessageError
	{
		#region "Predefined error codes"

		/// <summary>
		/// Predefined error message
		/// </summary>
		public const string MessageSigned = "The message is already signed";

		/// <summary>
		/// Predefined error message
		/// </summary>
		public const string MessageNotSigned = "The message is not signed";

		/// <summary>
		/// Predefined error message
		/// </summary>
		public const string MessageEncrypted = "The message is already encrypted";

		/// <summary>
		/// Predefined error message
		/// </summary>
		public const string MessageNotEncrypted = "The message is not encrypted";

		/// <summary>
		/// Predefined error code
		/// </summary>
		/// <remarks>Can be passed to <see cref="SMimeMessageError"/> constructor</remarks>
		public const int MessageSignedCode = -2;

		/// <summary>
		/// Predefined error code
		/// </summary>
		/// <remarks>Can be passed to <see cref="SMimeMessageError"/> constructor</remarks>
		public const int MessageNotSignedCode = -3;

		/// <summary>
		/// Predefined error code
		/// </summary>
		/// <remarks>Can be passed to <see cref="SMimeMessageError"/> constructor</remarks>
		public const int MessageEncryptedCode = -4;

		/// <summary>
		/// Predefined error code
		/// </summary>
		/// <remarks>Can be passed to <see cref="SMimeMessageError"/> constructor</remarks>
		public const int MessageNotEncryptedCode = -5;

		#endregion

		/// <summary>
		/// Initializes a new instance of the SMimeMessageError class
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="errorCode">Error code</param>
		public SMimeMessageError(string message, int errorCode) : base(message, errorCode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SMimeMessageError class
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="errorCode">Error code</param>
		/// <param name="exception">Original exception</param>
		public SMimeMessageError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}
	}
}
