/*
 * Turns the bytes buffered on a connection into contexts for the command server, with one handler
 * per input mode. Each ExtractData override reads the whole buffered stream, sets unprocessedBytes
 * to how many bytes stay unconsumed, and returns a context whose IsReady flag says whether the
 * command may run. ProcessMultiLineHandler waits for a terminator line, ProcessFixedBytesHandler
 * waits for a byte count, and ProcessCommandHandler splits complete lines into TcpCommandParams
 * made by a supplied creator. Once the size limit is hit, the single-command handlers set
 * IsMaxDataSize and keep consuming until their end condition while storing no text.
 */
using System;
using System.IO;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Finite input stream handler.
    /// </summary>
    public class ProcessMultiLineHandler : ProcessSingleCommandHandler
    {
        /// <summary>
        /// Only the tail is tested: a stream of exactly 3 or 5 bytes, or a longer one capped to its
        /// last 5, while lengths 0 to 2 and 4 return false without reading.
        /// </summary>
        private bool CheckEof(Stream data)
        {
            long unprocessedLength = data.Length;
            if (unprocessedLength > 5)
            {
                unprocessedLength = 5;
            }
            if (unprocessedLength != 3 && unprocessedLength != 5)
            {
                return false;
            }

            // Seeking from the end reads just the tail and leaves the position at the end of the
            // stream.
            data.Seek(-unprocessedLength, SeekOrigin.End);
            byte[] buf = new byte[(int)unprocessedLength];
            data.Read(buf, 0, buf.Length);

            // The five-byte form is the three-byte form preceded by the same two-byte line break,
            // so a lone terminator line after earlier data matches here.
            if (buf.Length == 5)
            {
                return (buf[0] == 13 && buf[1] == 10 && buf[2] == 0x2E && buf[3] == 13 && buf[4] == 10);
            }

            // Reached for the three-byte form only when the whole stream is the terminator,
            // meaning an empty body.
            return (buf.Length == 3 && (buf[0] == 0x2E && buf[1] == 13 && buf[2] == 10));
        }

        /// <summary>
        /// Strips one leading '.' from each line that has one, so '..x' becomes '.x' and '.'
        /// becomes empty, undoing the prefix NextMultipleLines adds when sending.
        /// </summary>
        private void RemoveDoubleDot(StringCollectionEx data)
        {
            for (int j = 0; j < data.Count; j++)
            {
                string s = data[j];
                if (s.Length > 0 && s[0] == '.')
                {
                    data[j] = s.Substring(1);
                }
            }
        }

        protected override ProcessDataContext ExtractData(Stream data,
            ref long unprocessedBytes, long maxDataSize)
        {

            // By default the whole buffer stays unprocessed, so later reads append to it until the
            // terminator arrives.
            unprocessedBytes = data.Length;

            if (this.IsMaxDataSize)
            {
                if (data.Length > 5)
                {
                    // After overflow only the last five bytes are kept, enough for CheckEof to
                    // find a terminator that arrives split across reads.
                    unprocessedBytes = 5;
                }
            }
            else
            {
                if (CheckMaxDataSize(data.Length, maxDataSize))
                {
                    // Nothing in this handler clears the flag once set, so later calls take the
                    // branch above.
                    this.IsMaxDataSize = true;
                }
            }

            ProcessMultiLineContext result = new ProcessMultiLineContext(Command);

            if (CheckEof(data))
            {
                if (!this.IsMaxDataSize)
                {
                    data.Seek(0, SeekOrigin.Begin);
                    result.Data.AddTextStream(data, Server.GetReadCharSet(Connection, data));
                    // Drops the last parsed line, the terminator detected by CheckEof.
                    result.Data.RemoveAt(result.Data.Count - 1);
                    RemoveDoubleDot(result.Data);
                }
                // A ready context consumes the whole buffer; after overflow it is still marked
                // ready but carries no lines.
                unprocessedBytes = 0;
                result.IsReady = true;
            }

            return result;
        }

        public ProcessMultiLineHandler(TcpCommandServer server, ProcessDataEventHandler handler, TcpCommandInfo command)
            : base(server, handler, command)
        {
        }
    }

    /// <summary>
    /// Handles a finite input stream of specified size.
    /// </summary>
    public class ProcessFixedBytesHandler : ProcessSingleCommandHandler
    {
        /// <summary>
        /// size is the requested byte count; totalSize sums reads across calls once the limit is
        /// exceeded.
        /// </summary>
        private long size;
        private long totalSize;

        protected override ProcessDataContext ExtractData(Stream data,
            ref long unprocessedBytes, long maxDataSize)
        {

            if (this.IsMaxDataSize)
            {
                // After overflow the earlier bytes were dropped, so each read's length is added;
                // otherwise the buffer still holds everything. Example: size 100, limit 50: a
                // 60-byte read overflows and is dropped, then a 40-byte read brings the total to
                // 100 and finishes.
                totalSize += data.Length;
            }
            else
            {
                totalSize = data.Length;
            }

            unprocessedBytes = totalSize;
            if (CheckMaxDataSize(totalSize, maxDataSize))
            {
                this.IsMaxDataSize = true;
                unprocessedBytes = 0;
            }

            ProcessMultiLineContext result = new ProcessMultiLineContext(Command);
            if (totalSize >= size)
            {
                if (!this.IsMaxDataSize)
                {
                    data.Seek(0, SeekOrigin.Begin);
                    // Reads only the first size bytes even when more are buffered.
                    result.Data.AddTextStream(data, false, size, Server.GetReadCharSet(Connection, data));
                }
                unprocessedBytes = 0;
                result.IsReady = true;
                // Reset so the next transfer counts from zero.
                totalSize = 0;
            }

            return result;
        }

        public ProcessFixedBytesHandler(TcpCommandServer server, ProcessDataEventHandler handler, TcpCommandInfo command, long size)
            : base(server, handler, command)
        {

            this.size = size;
        }
    }

    /// <summary>
    /// Handles CTP and SMTP command input stream.
    /// </summary>
    public class ProcessCommandHandler : ProcessDataHandler
    {
        /// <summary>
        /// Initializes a new instance of the ProcessCommandHandler
        /// </summary>
        /// <param name="server">Associated server object.</param>
        /// <param name="handler">Event handelr to handle incoming data.</param>
        /// <param name="parameterCreator">Hander to create command parameters.</param>
        public ProcessCommandHandler(TcpCommandServer server, ProcessDataEventHandler handler,
            CreateCommandParameterHandler parameterCreator) : base(server, handler)
        {

            if (parameterCreator == null)
            {
                throw new ArgumentNullException("parameterCreator");
            }
            this.parameterCreator = parameterCreator;
        }

        private CreateCommandParameterHandler parameterCreator;

        private void ParseCommands(StringCollectionEx rawCommands, ProcessCommandContext context)
        {
            foreach (string s in rawCommands)
            {
                string line = s.Trim();
                if (StringUtils.IsEmpty(line))
                {
                    continue;
                }

                // The params object is added to the context first, and FromRawCommand then fills
                // in that same instance.
                context.AddCommand(parameterCreator(Connection)).FromRawCommand(line);
            }
        }

        protected override ProcessDataContext ExtractData(Stream data, ref long unprocessedBytes, long maxDataSize)
        {
            ProcessCommandContext result = CreateCommandContext();

            // On overflow nothing is parsed and the buffer is discarded; the returned context is
            // still ready but holds no commands.
            if (CheckMaxDataSize(data.Length, maxDataSize))
            {
                this.IsMaxDataSize = true;
                unprocessedBytes = 0;
            }
            else
            {
                data.Seek(0, SeekOrigin.Begin);
                StringCollectionEx rawCommands = new StringCollectionEx();
                // A nonzero result means trailing bytes were left over; the last collected line is
                // then removed so that it is parsed again once more data arrives.
                unprocessedBytes = rawCommands.AddTextStream(data, Server.GetReadCharSet(Connection, data));
                if (unprocessedBytes > 0 && rawCommands.Count > 0)
                {
                    rawCommands.RemoveAt(rawCommands.Count - 1);
                }
                else
                {
                    unprocessedBytes = 0;
                }
                ParseCommands(rawCommands, result);
            }

            return result;
        }

        /// <summary>
        /// The default context is ready as soon as it is built, so every extraction in command mode
        /// runs its commands at once.
        /// </summary>
        protected virtual ProcessCommandContext CreateCommandContext()
        {
            return new ProcessCommandContext();
        }
    }
}
