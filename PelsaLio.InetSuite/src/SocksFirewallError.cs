/*
 * Defines a serializable SocketError subclass for failures reported by a SOCKS proxy, with fixed
 * message texts for SOCKS4 and SOCKS5 reply outcomes. A caller picks one of the constants as the
 * message and supplies a numeric code. Both constructors hand these to the base class unchanged.
 */
using System;

namespace PelsaLio.InetSuite
{
	[Serializable]
	public class SocksFirewallError : SocketError
    {
		public const string SocksUnknown = "Unknown SOCKS error occured";
		/// <summary>
		/// Two of the texts describe successful replies rather than failures: this one and
		/// Socks5Succeeded.
		/// </summary>
		public const string Socks4RequestOk = "Request granted";
        public const string Socks4RequestFail = "SOCKS error: request rejected or failed";
        public const string Socks4IdentdConnectFail = "SOCKS error: request rejected becasue SOCKS server cannot connect to identd on the client";
        public const string Socks4IdentdDiffer = "SOCKS error: request rejected because the client program and identd report different user-ids";
        public const string Socks5AuthError = "SOCKS error: authentication failed";
        public const string Socks5AuthMethodError = "SOCKS error: No acceptable authentication methods";
        public const string Socks5Succeeded = "Succeeded";
        public const string Socks5Failure = "General SOCKS server failure";
        public const string Socks5Denied = "SOCKS error: connection not allowed by ruleset";
        public const string Socks5NetworkError = "SOCKS error: Network unreachable";
        public const string Socks5HostError = "SOCKS error: Host unreachable";
        public const string Socks5ConnectionError = "SOCKS error: Connection refused";
        public const string Socks5Timeout = "SOCKS error: TTL expired";
        public const string Socks5CommandError = "SOCKS error: Command not supported";
        public const string Socks5AddressError = "SOCKS error: Address type not supported";

        /// <summary>
        /// Forwards the message and code to SocketError without checking or altering either.
        /// </summary>
        public SocksFirewallError(string message, int errorCode)
            : base(message, errorCode)
        {
        }

        /// <summary>
        /// Works like the two-argument form, and also passes the causing exception on to
        /// SocketError.
        /// </summary>
        public SocksFirewallError(string message, int errorCode, Exception exception)
			: base(message, errorCode, exception)
		{
		}
    }
}
