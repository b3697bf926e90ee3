/*
 * Binds a command name to a handler delegate; executing it passes the connection, the stored name
 * and the parameters to that delegate.
 */
namespace PelsaLio.InetSuite {
	public class FtpCommandInfo : TcpCommandInfo {
		private FtpCommandHandler handler;

		public FtpCommandInfo(string name, FtpCommandHandler handler, bool isOOB) : base(name, isOOB) {
			this.handler = handler;
		}

		public FtpCommandInfo(string name, FtpCommandHandler handler) : base(name) {
			this.handler = handler;
		}

		public override void Execute(CommandConnection connection, TcpCommandParams parameters) {
			// The cast throws InvalidCastException unless the connection is an
			// FtpCommandConnection.
			handler((FtpCommandConnection)connection, Name, parameters);
		}
	}
}
