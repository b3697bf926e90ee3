namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Provides data for the TcpCommandEventHandler event.
    /// </summary>
    public class TcpCommandConnectionEventArgs : ConnectionEventArgs
    {
        public TcpCommandConnectionEventArgs(CommandConnection connection) : base(connection)
        {
        }

        public CommandConnection Connection
        {
            // The same connection as the base property, typed as CommandConnection.
            get { return (CommandConnection) base.Connection; }
        }
    }

    /// <summary>
    /// Provides data for the TcpCommandEventHandler event.
    /// </summary>
    public class TcpCommandEventArgs : TcpCommandConnectionEventArgs
    {
        private readonly TcpCommandParams commandParams;

        public TcpCommandEventArgs(CommandConnection connection, TcpCommandParams commandParams) : base(connection)
        {
            this.commandParams = commandParams;
        }

        /// <summary>
        /// Gets command parameters.
        /// </summary>
        public TcpCommandParams CommandParams
        {
            get { return this.commandParams; }
        }
    }

    /// <summary>
    /// Provides data for the CreateCommandParamsEventHandler event.
    /// </summary>
    public class CreateCommandParamsEventArgs : TcpCommandConnectionEventArgs
    {
        private TcpCommandParams commandParams;

        public CreateCommandParamsEventArgs(CommandConnection connection) : base(connection)
        {
            // Stays null unless a handler sets it, and a null value makes the server create
            // default parameters.
            this.commandParams = null;
        }

        /// <summary>
        /// Gets or sets command parameters.
        /// </summary>
        public TcpCommandParams CommandParams
        {
            get { return this.commandParams; }
            set { this.commandParams = value; }
        }
    }

    /// <summary>
    /// Provides data for the ResponseSent event.
    /// </summary>
    public class TcpResponseEventArgs : TcpCommandConnectionEventArgs
    {
        private readonly string command;
        private readonly string response;

        public TcpResponseEventArgs(CommandConnection connection, string command, string response)
            : base(connection)
        {

            this.command = command;
            this.response = response;
        }

        /// <summary>
        /// Gets the command name the response was sent on.
        /// </summary>
        public string Command
        {
            get { return this.command; }
        }

        /// <summary>
        /// Gets a response text sent.
        /// </summary>
        public string Response
        {
            get { return this.response; }
        }
    }
}
