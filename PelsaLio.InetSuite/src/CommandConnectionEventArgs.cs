using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Event data for the CommandConnection.Command and CommandConnection.ResponseSent events.
	/// </summary>
	public class CommandConnectionEventArgs : ConnectionEventArgs
	{
		private string command;
		private string text;
		/// <param name="connection">The connection that had received the command.</param>
		/// <param name="command">The protocol command.</param>
		/// <param name="text">The command text.</param>
		public CommandConnectionEventArgs(CommandConnection connection, string command, string text) : base(connection)
		{
			// Both values are stored as given, with no null check.
			this.command = command;
			this.text = text;
		}

		/// <summary>
		/// Returns the protocol command.
		/// </summary>
		public string Command
		{
			get {return command;}
		}
		/// <summary>
		/// Returns command text.
		/// </summary>
		public string Text
		{
			get {return text;}
		}
	}
}
