using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Base of the library's network errors; ErrorCode holds the socket error number, or a
	/// negative code of the library's own.
	/// </summary>
	[Serializable]
	public class SocketError : Exception
	{
		private int errorCode;

		public SocketError(string message, int errorCode) : base(message)
		{
			this.errorCode = errorCode;
		}

		public SocketError(string message, int errorCode, Exception exception) : base(message, exception)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return this.errorCode; }
		}
	}
}
