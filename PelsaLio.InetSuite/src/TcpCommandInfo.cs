namespace PelsaLio.InetSuite
{
    /// <summary>
    /// A command a TcpCommandServer runs; the server's command list sets the back-reference.
    /// </summary>
    public abstract class TcpCommandInfo
    {
        internal TcpCommandServer server;

        protected TcpCommandInfo(string name) : this(name, false)
        {
        }

        protected TcpCommandInfo(string name, bool isOOB)
        {
            this.Name = name;
            this.IsOOB = isOOB;
        }

        public abstract void Execute(CommandConnection connection, TcpCommandParams parameters);

        public string Name { get; }

        /// <summary>
        /// An out-of-band command runs even while another command of the connection is running.
        /// </summary>
        public bool IsOOB { get; }

        public TcpCommandServer Server
        {
            get { return this.server; }
        }
    }
}
