using System.Globalization;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Represents command parameters used as arguments for commands.
    /// </summary>
    public class TcpCommandParams
    {
        public TcpCommandParams(string command, string parameters)
        {

            this.command = command;
            this.parameters = parameters;

            this.rawCommand = string.Empty;
            this.rawData = null;
        }

        public TcpCommandParams()
        {

            this.command = string.Empty;
            this.parameters = string.Empty;

            this.rawCommand = string.Empty;
            this.rawData = null;
        }

        private string command;
        private string parameters;

        private string rawCommand;
        private StringCollectionEx rawData;

        /// <summary>
        /// Parses the raw command string and fills in the Command and Line properties.
        /// </summary>
        /// <param name="rawCommand">Raw command string to parse.</param>
        public virtual void FromRawCommand(string rawCommand)
        {
            this.rawCommand = rawCommand;
            this.rawData = null;

            // Splits at the first space only: "mail FROM:<a>" gives Command "MAIL" and Parameters
            // "FROM:<a>".
            int p = rawCommand.IndexOf(' ');
            if (p > -1)
            {
                // Invariant upper-casing keeps the lookup key the same whatever the server's
                // culture.
                this.command = rawCommand.Substring(0, p).ToUpper(CultureInfo.InvariantCulture);
                this.parameters = rawCommand.Substring(p + 1);
            }
            else
            {
                this.command = rawCommand.ToUpper(CultureInfo.InvariantCulture);
                this.parameters = string.Empty;
            }
        }

        /// <summary>
        /// Processes data sent by client in accordance with the ProcessLineContext.Line property.
        /// Used to fill in command parameters and data for commands previously registered with
        /// the AcceptLines methods.
        /// </summary>
        /// <param name="context">Raw context to parse.</param>
        public virtual void FromRawLine(ProcessLineContext context)
        {
            // Line and multi-line data carry no command word, so the name comes from the command
            // registered for the context.
            this.command = context.Command.Name;
            this.parameters = context.Line;
            this.rawCommand = string.Empty;
            this.rawData = null;
        }

        /// <summary>
        /// Processes data sent by client in accordance with the ProcessMultiLineContext.Data property.
        /// Used to fill in command parameters and data for commands previously registered with
        /// the AcceptMultipleLines methods.
        /// </summary>
        /// <param name="context">Raw context to parse.</param>
        public virtual void FromRawMultiLine(ProcessMultiLineContext context)
        {
            this.command = context.Command.Name;
            this.parameters = string.Empty;
            this.rawCommand = string.Empty;
            this.rawData = context.Data;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the command name.
        /// </summary>
        public string Command
        {
            get { return this.command; }
            set { this.command = value; }
        }

        /// <summary>
        /// Gets or sets command parameters information.
        /// </summary>
        public string Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }

        public string RawCommand
        {
            get { return this.rawCommand; }
            set { this.rawCommand = value; }
        }

        public StringCollectionEx RawData
        {
            get { return this.rawData; }
            set { this.rawData = value; }
        }

        #endregion
    }
}
