using System.IO;

namespace PelsaLio.InetSuite
{
    public delegate void ProcessDataEventHandler(CommandConnection connection, ProcessDataContext context);

    /// <summary>
    /// Collects the bytes read on a command connection and cuts them into the units its
    /// subclass knows: commands, a line, a block ending in a dot line, or a fixed size.
    /// </summary>
    public abstract class ProcessDataHandler
    {
        private readonly ProcessDataEventHandler handler;

        protected ProcessDataHandler(TcpCommandServer server, ProcessDataEventHandler handler)
        {
            this.Server = server;
            this.handler = handler;
            this.RawData = new MemoryStream();
        }

        /// <summary>
        /// Sets unprocessedBytes to the count of bytes at the end of data that are kept for the
        /// next read.
        /// </summary>
        protected abstract ProcessDataContext ExtractData(Stream data, ref long unprocessedBytes, long maxDataSize);

        /// <summary>
        /// A maxDataSize of 0 or less means no limit.
        /// </summary>
        protected bool CheckMaxDataSize(long size, long maxDataSize)
        {
            return (maxDataSize > 0) && (size > maxDataSize);
        }

        public ProcessDataContext GenContext(long maxDataSize)
        {
            long unprocessedBytes = 0;
            ProcessDataContext result = ExtractData(this.RawData, ref unprocessedBytes, maxDataSize);

            byte[] rest = new byte[unprocessedBytes];
            this.RawData.Seek(-unprocessedBytes, SeekOrigin.End);
            this.RawData.Read(rest, 0, rest.Length);
            this.RawData.SetLength(0);
            this.RawData.Write(rest, 0, rest.Length);
            return result;
        }

        /// <summary>
        /// Hands a ready context on; a ready context of data over the size limit raises
        /// MaxDataSizeError instead.
        /// </summary>
        public void HandleData(ProcessDataContext context)
        {
            if ((context == null) || !context.IsReady)
            {
                return;
            }
            if (this.IsMaxDataSize)
            {
                this.IsMaxDataSize = false;
                throw new MaxDataSizeError();
            }
            this.handler(this.Connection, context);
        }

        public TcpCommandServer Server { get; }

        public CommandConnection Connection { get; internal set; }

        /// <summary>
        /// The bytes read and not yet processed; reads append at its end.
        /// </summary>
        public Stream RawData { get; }

        public bool IsMaxDataSize { get; protected set; }
    }

    public abstract class ProcessSingleCommandHandler : ProcessDataHandler
    {
        protected ProcessSingleCommandHandler(TcpCommandServer server, ProcessDataEventHandler handler, TcpCommandInfo command)
            : base(server, handler)
        {
            this.Command = command;
        }

        public TcpCommandInfo Command { get; }
    }

    /// <summary>
    /// Takes one line at a time; what follows it waits for the next context.
    /// </summary>
    public class ProcessLineHandler : ProcessSingleCommandHandler
    {
        public ProcessLineHandler(TcpCommandServer server, ProcessDataEventHandler handler, TcpCommandInfo command)
            : base(server, handler, command)
        {
        }

        protected override ProcessDataContext ExtractData(Stream data, ref long unprocessedBytes, long maxDataSize)
        {
            unprocessedBytes = data.Length;
            if (CheckMaxDataSize(data.Length, maxDataSize))
            {
                this.IsMaxDataSize = true;
                unprocessedBytes = 0;
                return new ProcessLineContext(Command, string.Empty);
            }

            data.Seek(0, SeekOrigin.Begin);
            int ch;
            long lineLength = 0;
            while ((ch = data.ReadByte()) > -1)
            {
                if (ch == 10)
                {
                    data.Seek(0, SeekOrigin.Begin);
                    StringCollectionEx line = new StringCollectionEx();
                    line.AddTextStream(data, false, lineLength + 1, Server.GetReadCharSet(Connection, data));
                    unprocessedBytes = data.Length - lineLength - 1;
                    return new ProcessLineContext(Command, line[0]);
                }
                lineLength++;
            }
            return null;
        }
    }

    public class ProcessLineContext : ProcessSingleCommandContext
    {
        public ProcessLineContext(TcpCommandInfo command, string line) : base(command)
        {
            this.Line = line;
            this.IsReady = true;
        }

        public string Line { get; }
    }

    public class ProcessMultiLineContext : ProcessSingleCommandContext
    {
        public ProcessMultiLineContext(TcpCommandInfo command) : base(command)
        {
            this.Data = new StringCollectionEx();
        }

        public StringCollectionEx Data { get; }
    }
}
