using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Base class for all context objects.
    /// </summary>
    public abstract class ProcessDataContext
    {
        private bool isReady;

        protected ProcessDataContext()
        {
            // Multi-line and fixed-size handlers set this only after the whole block has arrived.
            this.isReady = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether context is ready (all data have been received)
        /// and the command can be executed with the context.
        /// </summary>
        public bool IsReady
        {
            get { return this.isReady; }
            set { this.isReady = value; }
        }
    }

    /// <summary>
    /// Base class for all contexts associated with a single command.
    /// </summary>
    public abstract class ProcessSingleCommandContext : ProcessDataContext
    {
        private readonly TcpCommandInfo command;

        protected ProcessSingleCommandContext(TcpCommandInfo command)
        {
            this.command = command;
        }

        /// <summary>
        /// Gets a command associated with the context.
        /// </summary>
        public TcpCommandInfo Command
        {
            get { return this.command; }
        }
    }

    /// <summary>
    /// Represents a context for CTP and SMTP commands.
    /// </summary>
    public class ProcessCommandContext : ProcessDataContext
    {
        protected List<TcpCommandParams> parsedCommands;

        public ProcessCommandContext()
        {
            this.parsedCommands = new List<TcpCommandParams>();
            // Command batches are always complete once parsed, so this context starts ready.
            this.IsReady = true;
        }

        /// <summary>
        /// Returns the same object, so the caller can fill it in after adding it.
        /// </summary>
        public TcpCommandParams AddCommand(TcpCommandParams command)
        {
            this.parsedCommands.Add(command);
            return command;
        }

        /// <summary>
        /// Gets all the commands passed in the current iteration.
        /// </summary>
        public IEnumerable<TcpCommandParams> Commands
        {
            get { return this.parsedCommands; }
        }
    }
}
