using System;

namespace PelsaLio.InetSuite
{
	///<summary>
	/// Represents an FTP server error.
	///</summary>
	[
	Serializable
	]
	public class FtpServerError : TcpCommandServerError {

                ///<summary>
                /// Instantiates the FtpServerError class with the specified arguments.
                ///</summary>
                ///
                ///<param name='message'> Specifies a user-defined error message. </param>
                ///<param name='errorCode'> Specifies the FTP status code corresponding to the error. </param>
		public FtpServerError(string message, int errorCode) : base(message ,errorCode) {
		}

                ///<summary>
                /// Instantiates the FtpServerError class with the specified arguments.
                ///</summary>
                ///
                ///<param name='command'> Specifies the command that issued the error. </param>
                ///<param name='message'> Specifies a user-defined error message. </param>
                ///<param name='errorCode'> Specifies the FTP status code corresponding to the error. </param>
		public FtpServerError(string command, string message, int errorCode) : base(command, message, errorCode) {
		}

		/// <summary>
		/// Instantiates the FtpServerError class with the specified arguments.
		/// </summary>
		/// <param name="command">Specifies the command that issued the error.</param>
		/// <param name="message">Specifies a user-defined error message.</param>
		/// <param name="errorCode">Specifies the FTP status code corresponding to the error.</param>
		/// <param name="needClose">Specifies whether the current agent terminates execution.</param>
		public FtpServerError(string command, string message, int errorCode, bool needClose) : base(command, message, errorCode, needClose) {
		}

		/// <summary>
		/// Instantiates the FtpServerError class with the specified arguments.
		/// </summary>
		/// <param name="command">Specifies the command that issued the error.</param>
		/// <param name="message">Specifies a user-defined error message.</param>
		/// <param name="errorCode">Specifies the FTP status code corresponding to the error.</param>
		/// <param name="exception">Specifies the associated exception instance that occured under the parent execution stack.</param>
		public FtpServerError(string command, string message, int errorCode, Exception exception) : base(command, message, errorCode, exception) {
		}

		/// <summary>
		/// Instantiates the FtpServerError class with the specified arguments.
		/// </summary>
		/// <param name="command">Specifies the command that issued the error.</param>
		/// <param name="message">Specifies a user-defined error message.</param>
		/// <param name="errorCode">Specifies the FTP status code corresponding to the error.</param>
		/// <param name="exception">Specifies the associated exception instance that occured under the parent execution stack.</param>
		/// <param name="needClose">Specifies whether the current agent terminates execution.</param>
		public FtpServerError(string command, string message, int errorCode, Exception exception, bool needClose) : base(command, message, errorCode, exception, needClose) {
		}
	}
}
