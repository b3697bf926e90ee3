namespace PelsaLio.InetSuite
{
	using System;

	/// <summary>
	/// Defines S/MIME specific socket exception.
	/// </summary>
	/// <seealso cref="System.Net.Sockets.SocketException"/>
	[Serializable]
	public class SMimeError : CryptError
	{
		/// <summary>
		/// Defines the text of SMimeError exception signifying
		/// that the message is already signed.
		/// </summary>
		public const string MessageSigned = "The message is already signed";

		/// <summary>
		/// Defines the text of SMimeError exception signifying
		/// that the message is not signed.
		/// </summary>
		public const string MessageNotSigned = "The message is not signed";

		/// <summary>
		/// Defines the text of SMimeError exception signifying
		/// that the message is already encrypted.
		/// </summary>
		public const string MessageEncrypted = "The message is already encrypted";

		/// <summary>
		/// Defines the text of SMimeError exception signifying
		/// that the message is not encrypted.
		/// </summary>
		public const string MessageNotEncrypted = "The message is not encrypted";


		/// <summary>
		/// Defines the code of SMimeError exception signifying
		/// that the message is already signed.
		/// </summary>
		public const int MessageSignedCode = -12;

		/// <summary>
		/// Defines the code of SMimeError exception signifying
		/// that the message is not signed.
		/// </summary>
		public const int MessageNotSignedCode = -13;

		/// <summary>
		/// Defines the code of SMimeError exception signifying
		/// that the message is already encrypted.
		/// </summary>
		public const int MessageEncryptedCode = -14;

		/// <summary>
		/// Defines the code of SMimeError exception signifying
		/// that the message is not encrypted.
		/// </summary>
		public const int MessageNotEncryptedCode = -15;
	    

		/// <summary>
		/// Initializes a new instance of the SmimeError class with a specified message
		/// that describes the error and error code.
		/// </summary>
        /// <param name="message">A string that describes the error. The content of message is intended to be understood by humans.</param>
		/// <param name="errorCode">An integer associated with this exception instance.
		/// It could be error code sent by mail server.
		/// We recommend that you use the ErrorCode property to hold your socket error code values,
		/// rather than the Message field.</param>
		public SMimeError(string message, int errorCode)
			: base(message, errorCode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SMimeError class with a specified message
		/// that describes the error and error code. This constructor initializes Message and ErrorCode
		/// properties from the user information sent over the network.
		/// </summary>
        /// <param name="message">A string that describes the error. The content of message is intended to be understood by humans.</param>
		/// <param name="errorCode">An integer associated with this exception instance.
		/// It could be error code sent by mail server.
		/// We recommend that you use the ErrorCode property to hold your socket error code values,
		/// rather than the Message field.</param>
		/// <param name="innerException">Inner exception that describes all details.</param>
		public SMimeError(string message, int errorCode, Exception innerException)
			: base(message, errorCode, innerException)
		{
		}

	}
}
