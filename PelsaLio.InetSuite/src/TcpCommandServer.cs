using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// An exception which is thrown when maximum data size is exceeded.
    /// </summary>
    [Serializable]
    public class MaxDataSizeError : TcpCommandServerError
    {
        /// <summary>
        /// -350 continues the server error code range after the TcpServerError codes from -300 to
        /// -303.
        /// </summary>
        public const string MaxDataSizeErrorText = "Data size limit is exceeded";
        public const int MaxDataSizeErrorCode = -350;

        public MaxDataSizeError() : base(MaxDataSizeErrorText, MaxDataSizeErrorCode)
        {
        }
    }

	/// <summary>
	/// Implements CTP and SMTP support on the server side.
	/// </summary>
	[ToolboxBitmap(typeof(TcpCommandServer), "Resources.TcpCommandServer.bmp")]
	public class TcpCommandServer : TcpServerTls
	{
		private static readonly object commandReceived = new object();
	    private static readonly object responseSent = new object();

        private static readonly object createCommandParams = new object();
        private static readonly object customCommand = new object();
        private static readonly object multipleLinesSent = new object();

	    /// <summary>
		/// Initializes a new instance of the TcpCommandServer.
		/// </summary>
	    public TcpCommandServer()
	    {
	        // The list has to exist before GetCommands, which overrides use to register commands.
	        this.Commands = new TcpCommandList(this);
	        GetCommands();
            this.CharSet = string.Empty;
            this.MaxDataSize = -1;
        }

        private void HandleMultiLineData(CommandConnection connection, ProcessDataContext context)
        {
            ProcessMultiLineContext multiLineContext = (ProcessMultiLineContext)context;
            TcpCommandParams parsedCommand = DoCreateCommandParams(connection);
            parsedCommand.FromRawMultiLine(multiLineContext);
            ProcessCommand(connection, multiLineContext.Command, parsedCommand);
        }

        private void HandleLineData(CommandConnection connection, ProcessDataContext context)
        {
            ProcessLineContext lineContext = (ProcessLineContext)context;
            TcpCommandParams parsedCommand = DoCreateCommandParams(connection);
            parsedCommand.FromRawLine(lineContext);
            ProcessCommand(connection, lineContext.Command, parsedCommand);
        }

        private void HandleCommandData(CommandConnection connection, ProcessDataContext context)
        {
            ProcessCommandContext eventContext = (ProcessCommandContext)context;

            foreach (TcpCommandParams parsedCommand in eventContext.Commands)
            {
                // Unregistered names fall back to GetNullCommand, which by default creates a fresh
                // custom command each time.
                TcpCommandInfo command = Commands[parsedCommand.Command];

                if (command == null)
                {
                    command = GetNullCommand(parsedCommand);
                }

                ProcessCommand(connection, command, parsedCommand);
            }
        }

        private TcpCommandParams DoCreateCommandParams(CommandConnection connection)
        {
            CreateCommandParamsEventArgs e = new CreateCommandParamsEventArgs(connection);
            OnCreateCommandParams(e);

            // A handler of CreateCommandParams can supply a subclass of parameters; otherwise the
            // base type is used.
            if (e.CommandParams != null)
            {
                return e.CommandParams;
            }

            return new TcpCommandParams();
        }

        private ProcessCommandHandler DoCreateCommandHandler(CommandConnection connection)
        {
            return new ProcessCommandHandler(this, new ProcessDataEventHandler(HandleCommandData),
                new CreateCommandParameterHandler(DoCreateCommandParams));
        }

        private string GetLinesTrailer(string linesTrailer)
        {
            // Adds CRLF to a trailer with no line ending, so ".", for example, becomes ".\r\n".
            if (!StringUtils.IsEmpty(linesTrailer) && linesTrailer[linesTrailer.Length - 1] != '\n')
            {
                return linesTrailer + "\r\n";
            }

            return linesTrailer;
        }

        private void WriteLine(CommandConnection connection, Stream stream, string line)
        {
            byte[] buf = Translator.GetBytes(line, GetWriteCharSet(connection, line));
            if (buf != null && buf.Length > 0)
            {
                stream.Write(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Runs after every completed write, so a long reply is sent one batch per write completion
        /// and not all at once.
        /// </summary>
        private void NextMultipleLines(CommandConnection connection)
        {
            // The MultipleLinesSent event fires on the write completion after the trailer was
            // queued, so it reports data that has really gone out.
            if (connection.linesSent)
            {
                connection.linesSent = false;
                OnMultipleLinesSent(new TcpCommandConnectionEventArgs(connection));
            }

            lock (connection)
            {
                if (connection.lines == null)
                {
                    return;
                }

                using (Stream stream = new MemoryStream())
                {
                    bool needFlush = false;

                    while (connection.currentLine < connection.linesCount)
                    {
                        string s = (string)connection.lines[connection.currentLine];

                        // A single line longer than a batch forces flushing mode; from then on,
                        // lines are appended without the size check until the loop ends.
                        needFlush = needFlush || s.Length > this.BatchSize + 3;
                        // 3 bytes are reserved per line for a possible stuffed dot plus CRLF; the
                        // check counts characters, not encoded bytes.
                        if (needFlush || (stream.Length == 0) || (stream.Length + 3 + s.Length <= this.BatchSize))
                        {

                            if (s.Length > 0)
                            {
                                // Dot-stuffing applies only when the trailer is ".\r\n", so a data
                                // line beginning with "." cannot be read as the end marker.
                                if (!StringUtils.IsEmpty(connection.linesTrailer)
                                    && connection.linesTrailer == ".\r\n" && s[0] == '.')
                                {

                                    WriteLine(connection, stream, ".");
                                }
                                WriteLine(connection, stream, s);
                            }
                            WriteLine(connection, stream, "\r\n");
                        }
                        else if (stream.Length > 0)
                        {
                            // The full batch is written and the same line is tried again in an
                            // empty buffer, which is why currentLine is not advanced.
                            stream.Position = 0;
                            connection.WriteData(stream);
                            stream.SetLength(0);
                            stream.Position = 0;

                            continue;
                        }

                        connection.currentLine++;
                    }

                    if (stream.Length > 0)
                    {
                        stream.Position = 0;
                        connection.WriteData(stream);
                        stream.SetLength(0);
                        stream.Position = 0;
                    }

                    // The trailer is written into the buffer that was just emptied and is sent as
                    // its own write, even when there is no trailer.
                    if (!StringUtils.IsEmpty(connection.linesTrailer))
                    {
                        WriteLine(connection, stream, connection.linesTrailer);
                    }
                    connection.linesSent = true;
                    connection.lines = null;
                    connection.linesTrailer = string.Empty;
                    stream.Position = 0;
                    connection.WriteData(stream);
                }
            }
        }

	    #region overrides

        /// <summary>
        /// Retrieves the predefined commands from the server.
        /// </summary>
        protected virtual void GetCommands()
        {
            //does nothing
        }

        /// <summary>
        /// Gets the command handler to be called when a command is not found.
        /// </summary>
        /// <param name="parameters">Incoming command parameters.</param>
        /// <returns>A command handler which handles all unrecognized commands.</returns>
        protected virtual TcpCommandInfo GetNullCommand(TcpCommandParams parameters)
        {
            return new TcpCustomCommandInfo("COMMAND", false) { server = this };
        }

        /// <summary>
        /// Unhandled exception callback. Called by the server when an unhandled exception occurs.
        /// </summary>
        /// <param name="connection">A CommandConnection object for unhandled exception callback.</param>
        /// <param name="parameters">Command parameters for a command that has caused an exception.</param>
        /// <param name="ex">An exception being thrown.</param>
        protected virtual void ProcessUnhandledError(CommandConnection connection, TcpCommandParams parameters, Exception ex)
        {
            //does nothing
        }

        /// <summary>
        /// This method is called when the MaxDataSize property is exceeded.
        /// </summary>
        /// <param name="connection">A CommandConnection object for exception callback.</param>
        /// <param name="handled">If true, the TCP server does nothing else with this error.
        /// Otherwise, the server closes the connection and rethrows the exception.</param>
        protected virtual void ProcessMaxDataSizeError(CommandConnection connection, ref bool handled)
        {
            //does nothing
        }

        /// <summary>
        /// Gets the encoding to use for writing data. Override this method when you need each communication channel
        /// be encoded differently.
        /// </summary>
        /// <param name="connection">CommandConnection object to operate with.</param>
        /// <param name="text">Text with possibly contains different code fragments (e.g. commands-related SMTP data).</param>
        /// <returns>Name of encoding. If the value is null then ASCII encoding is to be used.</returns>
        protected internal virtual string GetWriteCharSet(CommandConnection connection, string text)
        {
            return CharSet;
        }

        /// <summary>
        /// Gets the encoding to use for reading data. Override this method when you need each communication channel
        /// be encoded differently.
        /// </summary>
        /// <param name="connection">CommandConnection object to operate with.</param>
        /// <param name="stream">Data stream. Can be used for deciding which encoding to use.</param>
        /// <returns>Name of encoding. If the value is null then ASCII encoding is to be used.</returns>
        protected internal virtual string GetReadCharSet(CommandConnection connection, Stream stream)
        {
            return CharSet;
        }

        protected internal override void ReadConnection(UserConnection connection)
		{
            CommandConnection c = (CommandConnection) connection;
            ProcessDataContext context = null;
	        try
	        {
                lock (c)
                {
                    // Any pending TLS start is performed before reading, under the same lock as
                    // reading.
                    InternalStartTls(c);

                    // False means no data is available or the connection is finished; the finally
                    // block still calls BeginRead.
                    if (!ReadData(c, c.dataHandler.RawData))
                    {
                        return;
                    }

                    OnConnectionRead(new ConnectionDataEventArgs(c, c.dataHandler.RawData));
                    context = c.dataHandler.GenContext(this.MaxDataSize);
                }
	        }
	        finally
	        {
                // The next read is queued before the commands run, so commands run outside the
                // connection lock.
                BeginRead(connection);
	        }

            try
            {
                if (c != null)
                {
                    c.dataHandler?.HandleData(context);
                }
            }
            catch (MaxDataSizeError)
            {
                // An override may set handled to keep the connection open; otherwise the
                // connection is closed and the error goes back to the caller.
                bool handled = false;
                ProcessMaxDataSizeError(c, ref handled);
                if (!handled)
                {
                    CloseConnection(c);
                    throw;
                }
            }
		}

        protected internal override void OnConnectionWrite(ConnectionEventArgs e)
        {
            base.OnConnectionWrite(e);
            // Each finished write pulls the next batch of a pending multi-line reply.
            NextMultipleLines((CommandConnection)e.Connection);
        }

        protected internal override UserConnection CreateNewConnection()
        {
            CommandConnection result = (CommandConnection)base.CreateNewConnection();
            // Every new connection starts in command mode.
            AcceptCommands(result);

            return result;
        }

        protected internal virtual void OnCustomCommand(TcpCommandEventArgs e)
        {
            ((TcpCommandEventHandler)Events[customCommand])?.Invoke(this, e);
        }

        protected virtual void OnCommandReceived(TcpCommandEventArgs e)
		{
			((TcpCommandEventHandler)Events[commandReceived])?.Invoke(this, e);
		}

	    protected virtual void OnResponseSent(TcpResponseEventArgs e)
	    {
	        ((TcpResponseEventHandler) Events[responseSent])?.Invoke(this, e);
	    }

        protected virtual void OnCreateCommandParams(CreateCommandParamsEventArgs e)
        {
            ((CreateCommandParamsEventHandler)Events[createCommandParams])?.Invoke(this, e);
        }

        protected virtual void OnMultipleLinesSent(TcpCommandConnectionEventArgs e)
	    {
	        ((TcpCommandConnectionEventHandler) Events[multipleLinesSent])?.Invoke(this, e);
	    }

        protected override UserConnection CreateDefaultConnection()
        {
            return new CommandConnection();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sends data in reply to a client request.
        /// </summary>
        /// <param name="connection">A connection to send the response to.</param>
        /// <param name="command">Name of a command to send the response for.</param>
        /// <param name="response">Response text to send.</param>
        public void SendResponse(CommandConnection connection, string command, string response)
		{
			using (MemoryStream stream = new MemoryStream())
            {
                // Every response gets CRLF appended, so the text passed in must not end with its
                // own line break.
                string text = response + "\r\n";
			    byte[] buf = Translator.GetBytes(text, GetWriteCharSet(connection, text));

			    stream.Write(buf, 0, buf.Length);
			    stream.Seek(0, SeekOrigin.Begin);
                connection.WriteData(stream);
            }
            OnResponseSent(new TcpResponseEventArgs(connection, command, response));
		}

        /// <summary>
        /// Sends data in reply to a client request.
        /// </summary>
        /// <param name="connection">A connection to send the response to.</param>
        /// <param name="command">Name of a command to send the response for.</param>
        /// <param name="args">Response arguments.</param>
        /// <param name="response">Response text to send.</param>
        public void SendResponse(CommandConnection connection, string command, string response, params object[] args)
        {
            SendResponse(connection, command, string.Format(response, args));
        }

        /// <summary>
        /// Send data in reply to a client request and closes a connection.
        /// </summary>
        /// <param name="connection">A connection to send the response to.</param>
        /// <param name="command">Name of a command to send the response for.</param>
        /// <param name="response">Response text to send.</param>
        public void SendResponseAndClose(CommandConnection connection, string command, string response)
		{
            // Unlike SendResponse, the event fires before the data is written.
            OnResponseSent(new TcpResponseEventArgs(connection, command, response));
            using (MemoryStream stream = new MemoryStream())
            {
                string text = response + "\r\n";
                byte[] buf = Translator.GetBytes(text, GetWriteCharSet(connection, text));
                
                stream.Write(buf, 0, buf.Length);
                stream.Seek(0, SeekOrigin.Begin);
                connection.WriteDataAndClose(stream);
            }    
		}

        public void SendMultipleLines(CommandConnection connection, IList lines, string linesTrailer)
        {
            SendMultipleLines(connection, lines, linesTrailer, 0);
        }

        /// <summary>
        /// Sends multiple lines.
        /// </summary>
        /// <param name="connection">A connection to send the response to.</param>
        /// <param name="lines">A list of lines to send.</param>
        /// <param name="linesTrailer">A string to send after the last line.</param>
        /// <param name="linesCount">An amount of lines to process.</param>
        public void SendMultipleLines(CommandConnection connection, IList lines, string linesTrailer, int linesCount)
        {
            lock (connection)
            {
                // A new call while a reply is still pending is ignored; only the sent flag is
                // cleared, so that reply's MultipleLinesSent event does not fire.
                connection.linesSent = false;

                if (connection.lines == null)
                {
                    connection.lines = lines;
                    connection.linesTrailer = GetLinesTrailer(linesTrailer);
                    connection.linesCount = linesCount;

                    // Zero, or a count above lines.Count, means send all lines.
                    if (connection.linesCount == 0 || connection.linesCount > lines.Count)
                    {
                        connection.linesCount = lines.Count;
                    }

                    connection.currentLine = 0;
                    NextMultipleLines(connection);
                }
            }
        }

        /// <summary>
        /// Accepts a custom data to process.
        /// </summary>
        /// <param name="connection">A connection to get data from.</param>
        /// <param name="handler">Data handler to process incoming data.</param>
        public void AcceptData(CommandConnection connection, ProcessDataHandler handler)
        {
            lock (connection)
            {
                // Under the connection lock, the handler switch cannot overlap a read in
                // ReadConnection.
                connection.SetDataHandler(handler);
            }
        }

	    /// <summary>
	    /// Accepts CTP and SMTP commands.
	    /// </summary>
	    /// <param name="connection">A connection to get data from.</param>
	    public void AcceptCommands(CommandConnection connection)
	    {
            AcceptData(connection, DoCreateCommandHandler(connection));
        }

        /// <summary>
        /// Accepts lines.
        /// </summary>
        /// <param name="connection">A connection to get data from.</param>
        /// <param name="command">Command context to process.</param>
	    public void AcceptLines(CommandConnection connection, TcpCommandInfo command)
	    {
            AcceptData(connection, new ProcessLineHandler(this, new ProcessDataEventHandler(HandleLineData), command));
        }

        /// <summary>
        /// Accepts a finite input stream.
        /// </summary>
        /// <param name="connection">A connection to get data from.</param>
        /// <param name="command">Command context to process.</param>
        public void AcceptMultipleLines(CommandConnection connection, TcpCommandInfo command)
        {
            AcceptData(connection, new ProcessMultiLineHandler(this,
                new ProcessDataEventHandler(HandleMultiLineData), command));
        }

        /// <summary>
        /// Accepts a finite input stream of fixed size.
        /// </summary>
        /// <param name="connection">A connection to get data from.</param>
        /// <param name="command">Command context to process.</param>
        /// <param name="size">Amount of bytes to process.</param>
        public void AcceptFixedBytes(CommandConnection connection, TcpCommandInfo command, long size)
        {
            AcceptData(connection, new ProcessFixedBytesHandler(this,
                new ProcessDataEventHandler(HandleMultiLineData), command, size));
        }

        /// <summary>
        /// Processes commands associated with a connection.
        /// </summary>
        /// <param name="connection">A connection to process.</param>
        /// <param name="command">Command to process.</param>
        /// <param name="parameters">Command parameters to pass into the command.</param>
        public void ProcessCommand(CommandConnection connection, TcpCommandInfo command,
            TcpCommandParams parameters)
        {

            try
            {
                // OOB commands skip cmdLock, so they can run while a normal command on the same
                // connection is still executing.
                if (command.IsOOB)
                {
                    OnCommandReceived(new TcpCommandEventArgs(connection, parameters));
                    command.Execute(connection, parameters);
                }
                else
                {
                    lock (connection.cmdLock)
                    {
                        OnCommandReceived(new TcpCommandEventArgs(connection, parameters));
                        command.Execute(connection, parameters);
                    }
                }
            }
            catch (TcpCommandServerError e)
            {
                // Protocol errors become a reply carrying the error message; other exceptions go
                // to ProcessUnhandledError and are then rethrown.
                if (e.NeedClose)
                {
                    SendResponseAndClose(connection, e.Command, e.Message);
                }
                else
                {
                    SendResponse(connection, e.Command, e.Message);
                }
            }
            catch (Exception ex)
            {
                ProcessUnhandledError(connection, parameters, ex);
                throw;
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the server command list containing the command-handler pairs.
        /// </summary>
        [Browsable(false)]
        public TcpCommandList Commands
        {
            get;
        }

        /// <summary>
        /// Maximum memory size available for receiving data from a client.
        /// </summary>
        [DefaultValue(-1)]
        public int MaxDataSize
        {
            get;
            set;
        }

        /// <summary>
        /// The identifier of charset, to be used in all communications
        /// For incoming data set to empty string if you need charset auto-detection
        /// (takes place only if 40% or more of incoming data is "pure" ASCII)
        /// </summary>
        [DefaultValue("")]
        public string CharSet
        {
            get;
            set;
        }

        #endregion

        #region events

        /// <summary>
        /// Occurs when a command is received.
        /// </summary>
        public event TcpCommandEventHandler CommandReceived
		{
			add { Events.AddHandler(commandReceived, value); }
			remove { Events.RemoveHandler(commandReceived, value); }
		}

        /// <summary>
        /// Occurs when a response is sent.
        /// </summary>
        public event TcpResponseEventHandler ResponseSent
	    {
	        add { Events.AddHandler(responseSent, value); }
	        remove { Events.RemoveHandler(responseSent, value); }
	    }

        /// <summary>
        /// Occurs when a command parameter is created.
        /// </summary>
        public event CreateCommandParamsEventHandler CreateCommandParams
        {
            add { Events.AddHandler(createCommandParams, value); }
            remove { Events.RemoveHandler(createCommandParams, value); }
        }

        /// <summary>
        /// Occurs before a custom command is processed.
        /// </summary>
        public event TcpCommandEventHandler CustomCommand
        {
                add { Events.AddHandler(customCommand, value); }
                remove { Events.RemoveHandler(customCommand, value); }
        }

        /// <summary>
        /// Occurs after multiple lines has been sent.
        /// </summary>
        public event TcpCommandConnectionEventHandler MultipleLinesSent
        {
            add { Events.AddHandler(multipleLinesSent, value); }
            remove { Events.RemoveHandler(multipleLinesSent, value); }
        }

        #endregion
    }
}
