using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// An exception thrown when a compression or decompression error occured.
	/// </summary>
	[Serializable]
	public class ZLibError : Exception
	{
		/// <summary>
		/// Each message below is paired with the code of the same name further down; keep the pairs
		/// in step when adding entries.
		/// </summary>
		public const string ZLibInputNotProcessed = "Old input was not completely processed";
		public const string ZLibInvalidStreamOperation = "Invalid Stream operation";
		public const string ZLibInvalidCrc = "Uncompressing error - invalid crc";
		public const string ZLibInvalidDataSize = "Uncompressing error - invalid data size";
		public const string ZLibInvalidBitBuffer = "Bit buffer is not byte aligned";
		public const string ZLibOutOfRange = "Argument out of range";
		public const string ZLibInvariantViolated = "Heap invariant violated";
		public const string ZLibInvalidCompressFunc = "Invalid compress function";
		public const string ZLibInvalidState = "Invalid state for this operation";
		public const string ZLibUnknownError = "Unknown error";
		public const string ZLibTreeLengthError = "Static tree length illegal";
		public const string ZLibWindowFull = "Window is full";
		public const string ZLibInvalidOperation = "Invalid operation";
		public const string ZLibHeaderChecksumError = "Header checksum illegal";
		public const string ZLibCompressionMethodError = "Compression Method unknown";
		public const string ZLibRepLengthError = "Illegal rep length code";
		public const string ZLibRepDistError = "Illegal rep dist code";
		public const string ZLibInflaterModeError = "Inflater unknown mode";
		public const string ZLibAdlerChecksumError = "Adler chksum does not match";
		public const string ZLibUnknownBlockType = "Unknown block type ";
		public const string ZLibBrockenBlock = "Broken uncompressed block";
		public const string ZLibNeedDictionary = "Need a dictionary";
		public const string ZLibDeflateInputError = "Can not deflate all input";

		/// <summary>
		/// Codes are negative and start at -101, one per message, in the same order as the
		/// messages.
		/// </summary>
		public const int ZLibInputNotProcessedCode = -101;
		public const int ZLibInvalidStreamOperationCode = -102;
		public const int ZLibInvalidCrcCode = -103;
		public const int ZLibInvalidDataSizeCode = -104;
		public const int ZLibInvalidBitBufferCode = -105;
		public const int ZLibOutOfRangeCode = -106;
		public const int ZLibInvariantViolatedCode = -107;
		public const int ZLibInvalidCompressFuncCode = -108;
		public const int ZLibInvalidStateCode = -109;
		public const int ZLibUnknownErrorCode = -110;
		public const int ZLibTreeLengthErrorCode = -111;
		public const int ZLibWindowFullCode = -112;
		public const int ZLibInvalidOperationCode = -113;
		public const int ZLibHeaderChecksumErrorCode = -114;
		public const int ZLibCompressionMethodErrorCode = -115;
		public const int ZLibRepLengthErrorCode = -116;
		public const int ZLibRepDistErrorCode = -117;
		public const int ZLibInflaterModeErrorCode = -118;
		public const int ZLibAdlerChecksumErrorCode = -119;
		public const int ZLibUnknownBlockTypeCode = -120;
		public const int ZLibBrockenBlockCode = -121;
		public const int ZLibNeedDictionaryCode = -122;
		public const int ZLibDeflateInputErrorCode = -123;

		private int errorCode;

		/// <summary>
		/// Initializes a new instance of the ZLibError class with the specified 
		/// error message and exception code.
		/// </summary>
		/// <param name="message">A message, explaining the reason for this exception.</param>
		/// <param name="errorCode">The exception code.</param>
		public ZLibError(string message, int errorCode) : base(message)
		{
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Initializes a new instance of the ZLibError class with the specified 
		/// error message, exception code and inner exception.
		/// </summary>
		/// <param name="message">A message, explaining the reason for this exception.</param>
		/// <param name="errorCode">The exception code.</param>
		/// <param name="exception">Inner exception.</param>
		public ZLibError(string message, int errorCode, Exception exception) : base(message, exception)
		{
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Gets the exception code.
		/// </summary>
		public int ErrorCode
		{
			// Callers should branch on this code rather than on the message text.
			get {return this.errorCode;}
		}
	}
}
