/*
 * Drives SmtpServer through the raw LineClient so that every reply code can be checked, and also
 * tests ServerGuard on its own. StartServer gives each test a server named mx.test on a free
 * loopback port with the single account user/secret. Tests adjust properties such as MaxDataSize,
 * BatchSize or SessionTimeOut and attach event handlers after Start but before any client
 * connects. The handlers (MailFrom, RecipientTo, Authenticate, MessageReceived) either change the
 * reply sent to the client or capture what was delivered, and the test asserts on that once the
 * client is closed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PelsaLio.InetSuite;
using Xunit;

namespace InetSuite.Tests
{
    public class SmtpServerTests
    {
        private static SmtpServer StartServer()
        {
            SmtpServer server = new SmtpServer();
            server.LocalBinding = "127.0.0.1";
            server.Port = LineClient.FreePort();
            server.HostName = "mx.test";
            server.UserAccounts.Add(new MailUserAccountItem("user", "secret", "User", "user@mx.test"));
            server.Start();
            return server;
        }

        [Fact]
        public void StartOnAUsedPortFailsWith10048AndStopFreesThePort()
        {
            using (SmtpServer first = StartServer())
            using (SmtpServer second = new SmtpServer())
            {
                second.LocalBinding = "127.0.0.1";
                second.Port = first.Port;
                // Binding a port held by another server fails with code 10048 and leaves the
                // second server inactive. After first.Stop releases the port, the same second
                // instance can start.
                SocketError error = Assert.Throws<SocketError>(() => second.Start());
                Assert.Equal(10048, error.ErrorCode);
                Assert.False(second.Active);

                first.Stop();
                Assert.False(first.Active);
                second.Start();
                Assert.True(second.Active);
            }
        }

        [Fact]
        public void SessionDeliversAMessageThroughTheEvents()
        {
            using (SmtpServer server = StartServer())
            {
                List<string> message = null;
                string[] recipients = null;
                // The handlers choose the outcome per address: Reject leads to 553 and BadAddress
                // leads to 500, as the asserts below expect.
                server.MailFrom += (s, e) => { if (e.MailFrom == "bad@else.test") e.Action = SmtpMailFromAction.Reject; };
                server.RecipientTo += (s, e) => { if (e.RcptTo == "nobody@mx.test") e.Action = SmtpRcptToAction.BadAddress; };
                server.MessageReceived += (s, e) => { message = new List<string>(e.Message.ToArray()); recipients = e.Recipients; };

                using (LineClient client = new LineClient(server.Port))
                {
                    Assert.StartsWith("220 mx.test", client.Reply());
                    // MAIL before any HELO or EHLO is out of sequence, so the server answers 503.
                    Assert.StartsWith("503", client.Command("MAIL FROM:<a@b.test>"));
                    string ehlo = client.Command("EHLO client.test");
                    Assert.StartsWith("250-mx.test Hello client.test", ehlo);
                    // The EHLO reply spans several lines, and Reply gathers them all so the AUTH
                    // capability line can be searched.
                    Assert.Contains("250-AUTH LOGIN CRAM-MD5 NTLM", ehlo);
                    Assert.StartsWith("553", client.Command("MAIL FROM:<bad@else.test>"));
                    Assert.StartsWith("250", client.Command("MAIL FROM:<sender@else.test>"));
                    Assert.StartsWith("500", client.Command("RCPT TO:<nobody@mx.test>"));
                    Assert.StartsWith("250", client.Command("RCPT TO:<user@mx.test>"));
                    Assert.StartsWith("354", client.Command("DATA"));
                    client.Send("Subject: hi");
                    client.Send("");
                    // The line starts with an extra dot, which the server strips on receipt, so
                    // the stored message holds ".a line with a dot". A lone "." ends DATA and is
                    // not stored.
                    client.Send("..a line with a dot");
                    client.Send("last line");
                    Assert.StartsWith("250", client.Command("."));
                    Assert.StartsWith("250", client.Command("NOOP"));
                    Assert.StartsWith("250", client.Command("RSET"));
                    Assert.StartsWith("500", client.Command("BOGUS"));
                    Assert.StartsWith("221", client.Command("QUIT"));
                    // After 221 the server closes the connection, so the next read hits end of
                    // stream.
                    Assert.True(client.IsClosedByServer());
                }

                Assert.Equal(new[] { "user@mx.test" }, recipients);
                Assert.Contains("Subject: hi", message);
                Assert.Contains(".a line with a dot", message);
                Assert.Equal("last line", message[message.Count - 1]);
                // The server adds a Message-ID header to the stored message, and the test checks
                // only its prefix.
                Assert.Contains(message, line => line.StartsWith("Message-ID: <"));
            }
        }

        [Fact]
        public void HeloAndRelayRules()
        {
            using (SmtpServer server = StartServer())
            using (LineClient client = new LineClient(server.Port))
            {
                client.Reply();
                Assert.StartsWith("250 mx.test Hello c", client.Command("HELO c"));
                // A second HELO gets 503. AUTH after HELO rather than EHLO also gets 503.
                Assert.StartsWith("503", client.Command("HELO c"));
                Assert.StartsWith("503", client.Command("AUTH LOGIN"));
                Assert.StartsWith("250", client.Command("MAIL FROM:<x@y.test>"));
                // Without a login, a recipient outside mx.test is refused with 550, so DATA with
                // no recipients gets 503.
                Assert.StartsWith("550", client.Command("RCPT TO:<someone@other.test>"));
                Assert.StartsWith("503", client.Command("DATA"));
            }
        }

        [Fact]
        public void AuthLoginAndCramMd5CheckTheAccounts()
        {
            using (SmtpServer server = StartServer())
            {
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    client.Command("EHLO c");
                    // The prompts are compared as exact base64 text.
                    Assert.Equal("334 VXNlcm5hbWU6\n", client.Command("AUTH LOGIN"));
                    Assert.Equal("334 UGFzc3dvcmQ6\n", client.Command(B64("user")));
                    Assert.StartsWith("235", client.Command(B64("secret")));
                    client.Command("MAIL FROM:<user@mx.test>");
                    // Once logged in, the session may send to a foreign domain, unlike the
                    // unauthenticated case in HeloAndRelayRules.
                    Assert.StartsWith("250", client.Command("RCPT TO:<x@other.test>"));
                }
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    client.Command("EHLO c");
                    // The user name goes on the AUTH line itself, so the next line sent is taken
                    // as the password.
                    client.Command("AUTH LOGIN " + B64("user"));
                    Assert.StartsWith("535", client.Command(B64("wrong")));
                }
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    client.Command("EHLO c");
                    string challenge = client.Command("AUTH CRAM-MD5");
                    // The challenge is the base64 after "334 ". The answer is base64 of the user
                    // name, a space, and the HMAC_MD5 result built from the decoded challenge and
                    // the password.
                    string key = PelsaLio.InetSuite.Encoder.Decode(challenge.Substring(4).Trim(), EncodeMethod.Base64);
                    Assert.StartsWith("535", client.Command(B64("user " + CryptUtils.HMAC_MD5(key, "wrong"))));
                    // A failed attempt leaves the session unauthenticated so AUTH can be sent
                    // again, and the challenge is decoded afresh from the new reply.
                    challenge = client.Command("AUTH CRAM-MD5");
                    key = PelsaLio.InetSuite.Encoder.Decode(challenge.Substring(4).Trim(), EncodeMethod.Base64);
                    Assert.StartsWith("235", client.Command(B64("user " + CryptUtils.HMAC_MD5(key, "secret"))));
                }
            }
        }

        [Fact]
        public void AuthenticateEventDecidesAndAbortAndBadBase64AreRefused()
        {
            using (SmtpServer server = StartServer())
            {
                // Setting Handled lets the event's decision replace the account check. Any
                // password therefore passes for "event", as the 235 for "anything" shows.
                server.Authenticate += (s, e) => { e.Handled = true; e.IsAuthorized = e.UserName == "event"; };
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    client.Command("EHLO c");
                    client.Command("AUTH LOGIN");
                    // "*" cancels the exchange and "%%%" is not valid base64; both get 501.
                    Assert.StartsWith("501", client.Command("*"));
                    client.Command("AUTH LOGIN");
                    Assert.StartsWith("501", client.Command("%%%"));
                    client.Command("AUTH LOGIN " + B64("event"));
                    Assert.StartsWith("235", client.Command(B64("anything")));
                }
            }
        }

        [Fact]
        public void AuthNtlmAnswersAnErrorWithoutWindows()
        {
            using (SmtpServer server = StartServer())
            using (LineClient client = new LineClient(server.Port))
            {
                client.Reply();
                client.Command("EHLO c");
                // The mechanism is accepted with 334, but processing the base64 token sent next
                // fails where the provider is unavailable. That failure is answered with 501, and
                // the NOOP shows the session is still usable.
                Assert.StartsWith("334", client.Command("AUTH NTLM"));
                Assert.StartsWith("501", client.Command("TlRMTVNTUAABAAAAB4IIogAAAAAAAAAAAAAAAAAAAAAGAbEdAAAADw=="));
                Assert.StartsWith("250", client.Command("NOOP"));
            }
        }

        [Fact]
        public void MaxDataSizeRefusesTheMessageAndResetsTheEnvelope()
        {
            using (SmtpServer server = StartServer())
            {
                // The limit is advertised in EHLO as SIZE 200.
                server.MaxDataSize = 200;
                int received = 0;
                server.MessageReceived += (s, e) => received++;
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    Assert.EndsWith("250 SIZE 200\n", client.Command("EHLO c"));
                    client.Command("AUTH LOGIN " + B64("user"));
                    client.Command(B64("secret"));
                    client.Command("MAIL FROM:<a@b.test>");
                    client.Command("RCPT TO:<user@mx.test>");
                    client.Command("DATA");
                    // 300 characters exceed the 200 limit, so the server answers 552 at the dot
                    // and resets the envelope. A new MAIL is then accepted without RSET.
                    client.Send(new string('x', 300));
                    Assert.StartsWith("552", client.Command("."));
                    Assert.StartsWith("250", client.Command("MAIL FROM:<a@b.test>"));
                    Assert.StartsWith("250", client.Command("RCPT TO:<user@mx.test>"));
                    Assert.StartsWith("354", client.Command("DATA"));
                    Assert.StartsWith("250", client.Command("."));
                }
                // Only the second, empty message fires MessageReceived.
                Assert.Equal(1, received);
            }
        }

        [Fact]
        public void LongMultiLineReplyLosesNoLine()
        {
            using (SmtpServer server = StartServer())
            {
                // The 60-character help line is sent as "214-", 60 characters and CR LF, which is
                // 66 bytes against a batch size of 64, so that one reply line must span batches.
                server.BatchSize = 64;
                server.HelpText = new[] { "short", new string('h', 60), "after" };
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    string help = client.Command("HELP");
                    Assert.Contains("214-" + new string('h', 60) + "\n", help);
                    Assert.EndsWith("214-after\n214 End Of Help\n", help);
                }
            }
        }

        [Fact]
        public void IdleConnectionIsClosedAfterTheSessionTimeout()
        {
            using (SmtpServer server = StartServer())
            {
                // The sleep waits the minimum timeout plus 2500 ms, which gives the server time to
                // notice the idle session and close it.
                server.SessionTimeOut = TcpServer.MinSessionTimeout;
                using (LineClient client = new LineClient(server.Port))
                {
                    client.Reply();
                    Thread.Sleep(TcpServer.MinSessionTimeout + 2500);
                    Assert.True(client.IsClosedByServer());
                }
            }
        }

        [Fact]
        public void GuardLimitsConnectionsAndChecksLogins()
        {
            ServerGuard guard = new ServerGuard();
            guard.ConnectionLimit.Max = 2;
            guard.LoginDelay.Increment = 10;
            guard.LockedUsers = new[] { "locked" };
            Assert.True(guard.Connect("10.1.1.1", 25));
            Assert.True(guard.Connect("10.1.1.1", 25));
            Assert.False(guard.Connect("10.1.1.1", 25));
            Assert.True(guard.Connect("10.1.1.2", 25));
            // A locked user is refused even when the credentials are reported as valid.
            Assert.False(guard.Login("locked", true, "10.1.1.1", 25));
            Assert.False(guard.Login("user", false, "10.1.1.1", 25));
            // The failed login leaves one entry in Users, and the later successful login for that
            // user removes it.
            Assert.Single(guard.Users);
            Assert.True(guard.Login("user", true, "10.1.1.1", 25));
            Assert.Empty(guard.Users);

            using (SmtpServer server = StartServer())
            {
                server.Guard = new ServerGuard();
                server.Guard.ConnectionLimit.Max = 1;
                using (LineClient first = new LineClient(server.Port))
                {
                    Assert.StartsWith("220", first.Reply());
                }
                using (LineClient second = new LineClient(server.Port))
                {
                    // With a limit of one, this second connection is closed without a greeting,
                    // even though the first client has already been disposed.
                    Assert.True(second.IsClosedByServer());
                }
            }
        }

        private static string B64(string text)
        {
            // Base64-encodes text through the library Encoder to build AUTH lines.
            return PelsaLio.InetSuite.Encoder.EncodeToString(text, EncodeMethod.Base64);
        }
    }
}
