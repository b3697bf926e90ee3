using System;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Thrown by Encoder when an error occurs
    /// </summary>
    [Serializable]
    public class EncoderError: Exception
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="EncoderError"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        public EncoderError(string message, int errorCode) : base(message)
		{
			// The code stores an encoder-specific number such as ErrorUnsupportedCode or
			// ErrorWrongSymbolsCode.
			ErrorCode = errorCode;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="EncoderError"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="exception">The exception.</param>
        public EncoderError(string message, int errorCode, Exception exception) 
			: base(message, exception)
		{
			ErrorCode = errorCode;
        }

		/// <summary>
		/// Gets the error code.
		/// </summary>
		/// <value>The error code.</value>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// Specifies that the source format is not supported by this encoder.
		/// </summary>
		public const string ErrorUnsupported = "Unsupported format";

		/// <summary>
		/// Specifies that the source string format cannot be decoded.
		/// </summary>
		public const string ErrorWrongSymbols = "Wrong symbols in source stream";

		/// <summary>
		/// Specifies that the source format is not supported by this encoder.
		/// </summary>
		public const int ErrorUnsupportedCode = -1;

		/// <summary>
		/// Specifies that the source string format cannot be decoded.
		/// </summary>
		public const int ErrorWrongSymbolsCode = -2;
	}
}
