using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Error raised by the cryptography helpers; ErrorCode holds the system error number, or a
	/// negative code of the library's own.
	/// </summary>
	[Serializable]
	public class CryptError : Exception
	{
		private int errorCode;

		public CryptError(string message, int errorCode) : base(message)
		{
			this.errorCode = errorCode;
		}

		public CryptError(string message, int errorCode, Exception innerException) : base(message, innerException)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return this.errorCode; }
		}
	}
}
