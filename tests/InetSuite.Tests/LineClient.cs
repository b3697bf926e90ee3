/*
 * Connects a TCP socket to a loopback port and speaks a line protocol over it for the server
 * tests. Send encodes a string as ASCII with CR LF appended and writes it to the network stream.
 * Reply reads through a StreamReader on that same stream until it sees a final reply line, and
 * Command pairs the two. IsClosedByServer reads through the same reader, so a test should consume
 * each reply before it checks for a close.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace InetSuite.Tests
{
    /// <summary>
    /// A raw line client for the server tests: it sends lines and reads whole replies.
    /// </summary>
    internal sealed class LineClient : IDisposable
    {
        private readonly System.Net.Sockets.TcpClient client;
        private readonly StreamReader reader;
        private readonly Stream stream;

        public LineClient(int port)
        {
            this.client = new System.Net.Sockets.TcpClient();
            this.client.Connect(IPAddress.Loopback, port);
            // Ten seconds in milliseconds: a read that gets no data in that time throws instead of
            // hanging the test.
            this.client.ReceiveTimeout = 10000;
            this.stream = this.client.GetStream();
            this.reader = new StreamReader(this.stream, Encoding.ASCII);
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port. The listener is stopped straight away
        /// so that a server or client can bind that number.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Send(string line)
        {
            // Non-ASCII characters become '?' under the ASCII encoding.
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            this.stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a reply up to its last line ("ddd " or "ddd"); null when the server closed.
        /// </summary>
        public string Reply()
        {
            StringBuilder reply = new StringBuilder();
            while (true)
            {
                string line = this.reader.ReadLine();
                if (line == null)
                {
                    // A close in the middle of a reply returns the lines gathered so far. Null is
                    // returned only when nothing was read.
                    return reply.Length == 0 ? null : reply.ToString();
                }
                // Lines are rejoined with '\n', so tests compare against text such as "334 ...\n".
                reply.Append(line).Append('\n');
                // "250-mx.test" continues the reply, while "250 SIZE 200" ends it; a line shorter
                // than four characters, such as "250", also ends it.
                if (line.Length < 4 || line[3] != '-')
                {
                    return reply.ToString();
                }
            }
        }

        public string Command(string line)
        {
            this.Send(line);
            return this.Reply();
        }

        public bool IsClosedByServer()
        {
            try
            {
                // End of stream gives true and any line of data gives false. An IOException,
                // including the ten-second receive timeout, also counts as closed.
                return this.reader.ReadLine() == null;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            this.client.Close();
        }
    }
}
