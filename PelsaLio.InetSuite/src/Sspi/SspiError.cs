/*
 * Defines the exception for Windows security provider failures, names the status codes the TLS
 * code compares against, and turns a code into a readable message. The constructor that takes only
 * a code gets its message from GetSspiErrorMessage. The other constructors pass the caller's
 * message and the code straight to SocketError.
 */
using System;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// An error of the Windows security provider (SSPI); ErrorCode holds its status code.
	/// </summary>
	[Serializable]
	public class SspiError : SocketError
	{
		/// <summary>
		/// Codes with the SEC_I_ prefix are informational results that the handshake and decrypt
		/// code act on instead of throwing. The SEC_E_ and CERT_E_ codes have the high bit set, so
		/// they are negative as int.
		/// </summary>
		public const int SEC_E_OK = 0;
		public const int SEC_I_CONTINUE_NEEDED = 0x00090312;
		public const int SEC_I_CONTEXT_EXPIRED = 0x00090317;
		public const int SEC_I_INCOMPLETE_CREDENTIALS = 0x00090320;
		public const int SEC_I_RENEGOTIATE = 0x00090321;
		/// <summary>
		/// unchecked is needed because these hex literals exceed int.MaxValue. The cast keeps the
		/// same bit pattern, so the constants compare equal to the int statuses the provider
		/// returns.
		/// </summary>
		public const int SEC_E_INCOMPLETE_MESSAGE = unchecked((int)0x80090318);
		public const int SEC_E_LOGON_DENIED = unchecked((int)0x8009030C);
		public const int SEC_E_UNKNOWN_CREDENTIALS = unchecked((int)0x8009030D);
		public const int SEC_E_NO_CREDENTIALS = unchecked((int)0x8009030E);
		public const int SEC_E_INVALID_TOKEN = unchecked((int)0x80090308);
		public const int SEC_E_INVALID_HANDLE = unchecked((int)0x80090301);
		public const int SEC_E_SECPKG_NOT_FOUND = unchecked((int)0x80090305);
		public const int SEC_E_UNSUPPORTED_FUNCTION = unchecked((int)0x80090302);
		public const int SEC_E_ALGORITHM_MISMATCH = unchecked((int)0x80090331);
		public const int SEC_E_CERT_EXPIRED = unchecked((int)0x80090328);
		public const int SEC_E_UNTRUSTED_ROOT = unchecked((int)0x80090325);
		public const int SEC_E_WRONG_PRINCIPAL = unchecked((int)0x80090322);
		public const int CERT_E_EXPIRED = unchecked((int)0x800B0101);
		public const int CERT_E_UNTRUSTEDROOT = unchecked((int)0x800B0109);
		public const int CERT_E_CN_NO_MATCH = unchecked((int)0x800B010F);
		public const int CERT_E_REVOKED = unchecked((int)0x800B010C);

		/// <summary>
		/// The code given when the provider itself cannot be loaded, as on systems without
		/// Windows SSPI.
		/// </summary>
		public const int ProviderNotAvailableCode = -500;
		public const string ProviderNotAvailable = "The Windows security provider (SSPI) is not available on this system";

		/// <summary>
		/// The message is computed by a static call because a constructor cannot run its own code
		/// before the base constructor.
		/// </summary>
		public SspiError(int errorCode) : base(GetSspiErrorMessage(errorCode), errorCode)
		{
		}

		public SspiError(string message, int errorCode) : base(message, errorCode)
		{
		}

		public SspiError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}

		/// <summary>
		/// Returns a fixed sentence for each named code and falls back to a hex form for any other
		/// code, so the result is never null.
		/// </summary>
		public static string GetSspiErrorMessage(int errorCode)
		{
			switch (errorCode)
			{
				case SEC_E_OK: return "The operation completed successfully";
				case SEC_E_INCOMPLETE_MESSAGE: return "The message is incomplete";
				case SEC_E_LOGON_DENIED: return "The logon attempt failed";
				case SEC_E_UNKNOWN_CREDENTIALS: return "The credentials supplied to the package were not recognized";
				case SEC_E_NO_CREDENTIALS: return "No credentials are available in the security package";
				case SEC_E_INVALID_TOKEN: return "The token supplied to the function is invalid";
				case SEC_E_INVALID_HANDLE: return "The handle specified is invalid";
				case SEC_E_SECPKG_NOT_FOUND: return "The requested security package does not exist";
				case SEC_E_UNSUPPORTED_FUNCTION: return "The function requested is not supported";
				case SEC_E_ALGORITHM_MISMATCH: return "The client and server cannot communicate, because they do not possess a common algorithm";
				// The SEC_E and CERT_E forms of the same certificate fault share one message, so
				// callers see the same text whichever layer reported the fault.
				case SEC_E_CERT_EXPIRED:
				case CERT_E_EXPIRED: return "The certificate has expired";
				case SEC_E_UNTRUSTED_ROOT:
				case CERT_E_UNTRUSTEDROOT: return "The certificate chain was issued by an authority that is not trusted";
				case SEC_E_WRONG_PRINCIPAL:
				case CERT_E_CN_NO_MATCH: return "The certificate's name does not match the target name";
				case CERT_E_REVOKED: return "The certificate has been revoked";
				case ProviderNotAvailableCode: return ProviderNotAvailable;
			}
			// X8 pads to eight uppercase hex digits. A negative code prints in two's-complement
			// form; for example, -1 gives "SSPI error 0xFFFFFFFF".
			return string.Format("SSPI error 0x{0:X8}", errorCode);
		}
	}
}
