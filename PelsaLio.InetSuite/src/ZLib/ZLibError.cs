/*
 * Defines a serializable exception for the ZLib code that carries an integer error code along with
 * its message. Paired public constants give a message text and a negative code for each failure
 * kind, so a thrower passes one of each to a constructor and a catcher can branch on ErrorCode
 * instead of parsing the message.
 */
namespace PelsaLio.InetSuite.ZLib
{
	using System;
	
	[Serializable]
	public class ZLibError : Exception
	{
		/// <summary>
		/// Message texts; each has a matching constant with the same name plus Code below, and
		/// nothing but the naming ties a message to its code.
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
		/// Codes run consecutively from -101 down to -123, one per message above and in the same
		/// order, so each failure kind has a distinct value.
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

		/// <summary>
		/// Set only by the constructors and read back through ErrorCode; no member changes it
		/// afterwards.
		/// </summary>
		private int errorCode;

		/// <summary>
		/// Leaves InnerException empty; the three-argument form is the one to use when the failure
		/// comes from another caught exception.
		/// </summary>
		public ZLibError(string message, int errorCode)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Passes exception to the base constructor so it becomes InnerException, and stores the
		/// code as the two-argument form does.
		/// </summary>
		public ZLibError(string message, int errorCode, Exception exception)
			: base(message, exception)
		{
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Returns the code given at construction, for example -119 when thrown with
		/// ZLibAdlerChecksumError and its code.
		/// </summary>
		public int ErrorCode
		{
			get
			{
				return this.errorCode;
			}
		}
	}
}
