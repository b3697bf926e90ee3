/*
 * Error type for FTP failures that passes its message, code and optional inner exception to
 * TcpClientError. Its two fixed messages pair with codes -200 and -201: a required CustomFtpProxy
 * event that is not assigned, and required passive mode.
 */
namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides details on FTP protocol error.
	/// </summary>
	[System.Serializable]
	public class FtpError : TcpClientError
	{
		public const string CustomFtpProxyRequired = "CustomFtpProxy event required but not assigned";
		public const string PassiveFtpModeRequired = "The passive FTP mode is required";
		public const int CustomFtpProxyRequiredCode = -200;
		public const int PassiveFtpModeRequiredCode = -201;

		public FtpError(string message, int errorCode) : base(message, errorCode)
		{
		}

		public FtpError(string message, int errorCode, System.Exception exception) : base(message, errorCode, exception)
		{
		}
	}
}
