namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Represents predefined custom command in CTP and SMTP protocols callback.
    /// </summary>
    public class TcpCustomCommandInfo : TcpCommandInfo
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">Command name.</param>
        /// <param name="isOOB">Specifies whether the command is Out Of Band (OOB).</param>
        public TcpCustomCommandInfo(string name, bool isOOB) : base(name, isOOB)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">Command name.</param>
        public TcpCustomCommandInfo(string name) : base(name)
        {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="connection">A CommandConnection object the command was received on.</param>
        /// <param name="parameters">Command parameters. Calling the Execute method implies
        /// that no specific overload of a protocol command was found.</param>
        public override void Execute(CommandConnection connection, TcpCommandParams parameters)
        {
            // Delegates to the server's CustomCommand event; this is also the handler used for
            // names not found in the list.
            Server.OnCustomCommand(new TcpCommandEventArgs(connection, parameters));
        }
    }
}
