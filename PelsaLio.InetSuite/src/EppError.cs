using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Exception that's thrown by the EPP client
	/// </summary>
	[Serializable]
	public class EppError : TcpClientError
	{
		/// <summary>
		/// Request has no any objects
		/// </summary>
		public const string NoRequestObjects = 
			"No request object is specified.";
		
		/// <summary>
		/// Server returned an unknown XML document
		/// </summary>
		public const string ResponseInvalid = 
			"The response is invalid.";

		/// <summary>
		/// Some object is inaccessible
		/// </summary>
		public const string ObjectInaccessible = 
			"The object is inaccessible: {0}.";

		/// <summary>
		/// Identifies the error caused when request has no any objects
		/// </summary>
		public const int NoRequestObjectsCode = 
			unchecked( -200 );
		
		/// <summary>
		/// Identifies the error caused when server returned an unknown XML document
		/// </summary>
		public const int ResponseInvalidCode =
			unchecked( -201 );

		/// <summary>
		/// Identifies the error caused when some object is inaccessible
		/// </summary>
		public const int ObjectInaccessibleCode = 
			unchecked( -202 );

		/// <summary>
		/// Initializes a new instance of the EppError class with a specified error message and a specified error code
		/// </summary>
		public EppError(string message, int errorCode) : base(message, errorCode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the EppError class with a specified  error message, a specified error
		/// code, and an inner exception
		/// </summary>
		public EppError(string message, int errorCode, Exception exception) 
			: base(message, errorCode, exception)
		{
		}
	}
}
