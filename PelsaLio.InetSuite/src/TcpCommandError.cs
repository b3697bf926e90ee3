using System;
using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents an error raised while processing a TCP command.
	/// </summary>
	[Serializable()]
	public class TcpCommandError : SocketError
	{
		private string command;
		/// <summary>
		/// Defaults to false in the constructors that do not take needClose.
		/// </summary>
		private bool needClose;
		/// <summary>
		/// Creates a new instance of TcpCommandError.
		/// </summary>
		/// <param name="command">Specifies a command that triggered the error.</param>
		/// <param name="message">Specifies an error message.</param>
		/// <param name="errorCode">Specifies an error code.</param>
		public TcpCommandError(string command, string message, int errorCode) : base(message, errorCode)
		{
			// needClose keeps its default of false here.
			this.command = command;
		}

		/// <summary>
		/// Creates a new instance of TcpCommandError.
		/// </summary>
		/// <param name="command">Specifies a command that triggered the error.</param>
		/// <param name="message">Specifies an error message.</param>
		/// <param name="errorCode">Specifies an error code.</param>
		/// <param name="needClose">Defines if an underlying connection has to be closed.</param>
		public TcpCommandError(string command, string message, int errorCode, bool needClose) : base(message, errorCode)
		{
			this.command = command;
			this.needClose = needClose;
		}

		/// <summary>
		/// Creates a new instance of TcpCommandError.
		/// </summary>
		/// <param name="command">Specifies a command that triggered the error.</param>
		/// <param name="message">Specifies an error message.</param>
		/// <param name="errorCode">Specifies an error code.</param>
		/// <param name="exception">Specifies the exception that causes the error.</param>
		public TcpCommandError(string command, string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
			// The inner exception goes to the base class. needClose stays false.
			this.command = command;
		}

		/// <summary>
		/// Creates a new instance of TcpCommandError.
		/// </summary>
		/// <param name="command">Specifies a command that triggered the error.</param>
		/// <param name="message">Specifies an error message.</param>
		/// <param name="errorCode">Specifies an error code.</param>
		/// <param name="exception">Specifies the exception that causes the error.</param>
		/// <param name="needClose">Defines if an underlying connection has to be closed.</param>
		public TcpCommandError(string command, string message, int errorCode, Exception exception, bool needClose) : base(message, errorCode, exception)
		{
			this.command = command;
			this.needClose = needClose;
		}

		/// <summary>
		/// Gets a command that triggered the error.
		/// </summary>
		public string Command
		{
			get
			{
				return command;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an underlying connection has to be closed.
		/// </summary>
		public bool NeedClose
		{
			get
			{
				return needClose;
			}
		}

	}
}
