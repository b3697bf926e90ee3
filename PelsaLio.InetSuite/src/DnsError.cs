/*
 * Exception type for DNS failures that pairs a numeric code with a message. The codes 1 to 5
 * follow the DNS response codes, and the integer constructor turns a code into its text through
 * GetMessageText.
 */
using System;

namespace PelsaLio.InetSuite
{
	[Serializable]
	public class DnsError : SocketError
	{
		public const int DnsFormatErrorCode = 1;
		public const int DnsServerFailureCode = 2;
		public const int DnsNameErrorCode = 3;
		public const int DnsNotImplementedCode = 4;
		public const int DnsRefusedCode = 5;
		public const int DnsDatagramInvalidCode = -1;

		/// <summary>
		/// These are static fields rather than constants, so the texts can be reassigned, and
		/// GetMessageText returns whatever they hold at the time of the call.
		/// </summary>
		public static string DnsFormatError = "Format error";
		public static string DnsServerFailure = "Server failure";
		public static string DnsNameError = "No such name";
		public static string DnsNotImplemented = "Not implemented";
		public static string DnsRefused = "Refused";
		public static string DnsUnspecifiedError = "Unspecified error";
		public static string DnsDatagramInvalid = "The size of the datagram is invalid";

		public static string GetMessageText(int errorCode)
		{
			// Any code outside 1 to 5, -1 included, keeps the unspecified text.
			string msg = DnsUnspecifiedError;

			switch (errorCode)
			{
				case DnsFormatErrorCode:
					msg = DnsFormatError;
					break;
				case DnsServerFailureCode:
					msg = DnsServerFailure;
					break;
				case DnsNameErrorCode:
					msg = DnsNameError;
					break;
				case DnsNotImplementedCode:
					msg = DnsNotImplemented;
					break;
				case DnsRefusedCode:
					msg = DnsRefused;
					break;
			}

			return msg;
		}

		public DnsError(int errorCode) 
			: base(GetMessageText(errorCode), errorCode)
		{
		}

		public DnsError(string message, int errorCode) 
			: base(message, errorCode)
		{
		}

		public DnsError(string message, int errorCode, Exception exception) 
			: base(message, errorCode, exception)
		{
		}
	}
}
