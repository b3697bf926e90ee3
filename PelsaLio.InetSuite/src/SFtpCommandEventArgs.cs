using System;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for events of the SFtpClient class that are raised 
	/// when SFTP client sends available commands to a client.
	/// </summary>
	public class SFtpCommandEventArgs : EventArgs 
	{
		/// <summary>
		/// Initializes a new instance of the SFtpCommandEventArgs class.
		/// </summary>
		/// <param name="fxpCommand">The available command.</param>
		/// <param name="buffer">The buffer with additional data.</param>
		public SFtpCommandEventArgs(int fxpCommand, Stream buffer)
		{
			// Values are set once here; the private setters keep them fixed for event handlers.
			this.FxpCommand = fxpCommand;
			// The stream is stored as given; its position and lifetime are up to the raiser and
			// the handlers.
			this.Buffer = buffer;
		}

		/// <summary>
		/// Gets the available command code got from SFtpClient as a SftpConst.SSH_FXP_* constant.
		/// </summary>
		public int FxpCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the buffer available for the client.
		/// </summary>
		public Stream Buffer
		{
			get;
			private set;
		}
	}
}
