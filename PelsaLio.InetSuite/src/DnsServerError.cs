/*
 * Exception type for DNS server failures that reuses the UDP server error base and adds only
 * constructors.
 */
using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents a DNS server error.
	/// </summary>
	[Serializable()]
	public class DnsServerError: UdpServerError
	{
		/// <summary>
		/// The message text is looked up from the error code through DnsError.GetMessageText.
		/// </summary>
		public DnsServerError(int errorCode)
			: base(DnsError.GetMessageText(errorCode), errorCode)
		{
		}
		
		public DnsServerError(string message, int errorCode)
			: base(message, errorCode)
		{
		}
		
		public DnsServerError(string message, int errorCode, Exception exception)
			: base(message, errorCode, exception)
		{
		}
	}
}
