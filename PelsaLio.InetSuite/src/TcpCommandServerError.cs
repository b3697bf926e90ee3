using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A protocol error of a command server; the server answers it with the message as the reply.
	/// </summary>
	[Serializable]
	public class TcpCommandServerError : TcpCommandError
	{
		public TcpCommandServerError(string message, int errorCode) : base(string.Empty, message, errorCode)
		{
		}

		public TcpCommandServerError(string command, string message, int errorCode) : base(command, message, errorCode)
		{
		}

		public TcpCommandServerError(string command, string message, int errorCode, bool needClose)
			: base(command, message, errorCode, needClose)
		{
		}

		public TcpCommandServerError(string command, string message, int errorCode, Exception exception)
			: base(command, message, errorCode, exception)
		{
		}

		public TcpCommandServerError(string command, string message, int errorCode, Exception exception, bool needClose)
			: base(command, message, errorCode, exception, needClose)
		{
		}
	}
}
