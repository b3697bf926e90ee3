using System.Collections;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// A connection of a TcpCommandServer: its current data handler and the multi-line reply
    /// that is being sent.
    /// </summary>
    public class CommandConnection : UserConnectionTls
    {
        internal readonly object cmdLock = new object();
        internal ProcessDataHandler dataHandler;
        internal IList lines;
        internal string linesTrailer = string.Empty;
        internal int linesCount;
        internal int currentLine;
        internal bool linesSent;

        /// <summary>
        /// Bytes the old handler has not processed yet go on to the new one.
        /// </summary>
        internal void SetDataHandler(ProcessDataHandler handler)
        {
            handler.Connection = this;
            if (this.dataHandler != null)
            {
                StreamUtils.Copy(this.dataHandler.RawData, handler.RawData, 0);
            }
            this.dataHandler = handler;
        }
    }
}
