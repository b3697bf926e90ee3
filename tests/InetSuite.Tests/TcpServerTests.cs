/*
 * Drives a TcpServer and a TcpCommandServer over loopback with a LineClient. The first test checks
 * the order in which the server raises its connection events. The second checks that a custom
 * command sent by the client reaches the CustomCommand handler and that the handler's reply gets
 * back to the client.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PelsaLio.InetSuite;
using Xunit;

namespace InetSuite.Tests
{
    public class TcpServerTests
    {
        [Fact]
        public void PlainServerRaisesItsConnectionEvents()
        {
            using (TcpServer server = new TcpServer())
            {
                server.LocalBinding = "127.0.0.1";
                // The port comes from LineClient.FreePort and is set before Start, so the test
                // does not clash with other listeners.
                server.Port = LineClient.FreePort();
                List<string> events = new List<string>();
                ManualResetEvent written = new ManualResetEvent(false);
                ManualResetEvent closed = new ManualResetEvent(false);
                // Handlers run on server threads, so every append locks the list. The two reset
                // events let the test wait for the write and close events, which arrive after the
                // client has its reply.
                server.ConnectionAccepted += (s, e) => { lock (events) events.Add("accepted"); };
                server.ConnectionRead += (s, e) =>
                {
                    string text = new StreamReader(e.Data).ReadToEnd();
                    lock (events) events.Add("read " + text.Trim());
                    // Replying from inside the read handler is what produces the ConnectionWrite
                    // event that the test later waits for.
                    e.Connection.WriteData(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("hi\r\n")));
                };
                server.ConnectionWrite += (s, e) => { lock (events) events.Add("write"); written.Set(); };
                server.ConnectionClosed += (s, e) => { lock (events) events.Add("closed"); closed.Set(); };
                server.Start();

                using (LineClient client = new LineClient(server.Port))
                {
                    client.Send("hello");
                    // The server sent "hi\r\n", and the test expects Reply to return it as "hi\n".
                    Assert.Equal("hi\n", client.Reply());
                    Assert.True(written.WaitOne(5000));
                }
                // Disposing the client closes the socket, which the server reports as
                // ConnectionClosed. Only after that is the list complete in the order accepted,
                // read, write, closed.
                Assert.True(closed.WaitOne(5000));
                Assert.Equal(new[] { "accepted", "read hello", "write", "closed" }, events.ToArray());
                server.Stop();
                // After Stop, reading Connections is expected to throw TcpServerError.
                Assert.Throws<TcpServerError>(() => server.Connections);
            }
        }

        [Fact]
        public void CustomCommandRunsThroughTheCommandList()
        {
            using (TcpCommandServer server = new TcpCommandServer())
            {
                server.LocalBinding = "127.0.0.1";
                server.Port = LineClient.FreePort();
                // Only PING is added to the command list. The test expects the handler's own reply
                // both for PING and for the unregistered OTHER.
                server.Commands.AddCustomCommand("PING");
                server.CustomCommand += (s, e) =>
                {
                    string reply = e.CommandParams.Command == "PING" ? "200 PONG " + e.CommandParams.Parameters : "500 unknown";
                    ((TcpCommandServer)s).SendResponse(e.Connection, e.CommandParams.Command, reply);
                };
                server.Start();
                using (LineClient client = new LineClient(server.Port))
                {
                    // The client sends lowercase "ping", yet the handler's check against "PING" is
                    // expected to pass, with the parameters arriving as "x y".
                    Assert.Equal("200 PONG x y\n", client.Command("ping x y"));
                    Assert.Equal("500 unknown\n", client.Command("OTHER"));
                }
            }
        }
    }
}
