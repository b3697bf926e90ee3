/*
 * A serializable SocketError subclass for TCP client failures; FirewallInvalid and -101 give a
 * fixed message and code for an unsupported firewall type.
 */
using System;

namespace PelsaLio.InetSuite
{
	[Serializable]
	public class TcpClientError : SocketError
    {
		public const string FirewallInvalid = "Unsupported firewall type";
		public const int FirewallInvalidCode = -101;

		public TcpClientError(string message, int errorCode) : base(message, errorCode)
        {
        }

		public TcpClientError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}
    }
}
