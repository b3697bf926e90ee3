/*
 * Binds an SMTP command name to a handler delegate; Execute casts the connection to
 * SmtpCommandConnection, so an invocation with any other connection type throws
 * InvalidCastException.
 */
namespace PelsaLio.InetSuite
{
    public class SmtpCommandInfo : TcpCommandInfo
    {
        private SmtpCommandHandler handler;

        public SmtpCommandInfo(string name, SmtpCommandHandler handler)
            : base(name)
        {
            this.handler = handler;
        }

        public override void Execute(CommandConnection connection, TcpCommandParams parameters)
        {
            handler((SmtpCommandConnection)connection, Name, parameters);
        }
    }
}
