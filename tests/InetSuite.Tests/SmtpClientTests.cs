/*
 * Runs the Smtp and EmailValidatorClient classes against a live SmtpServer on a free loopback
 * port. Each test checks what the client sees and also the order of command verbs the server
 * received. StartServer subscribes to CommandReceived and appends each verb to a shared list under
 * a lock, because the handler can run on a server thread. The tests compare that list with an
 * expected array only after using the clients.
 */
using System.Collections.Generic;
using PelsaLio.InetSuite;
using PelsaLio.InetSuite.Sspi;
using Xunit;

namespace InetSuite.Tests
{
    public class SmtpClientTests
    {
        private static SmtpServer StartServer(List<string> commands)
        {
            SmtpServer server = new SmtpServer();
            server.LocalBinding = "127.0.0.1";
            server.Port = LineClient.FreePort();
            // This is the only account the server knows: "secret" logs in, and any other password
            // fails.
            server.UserAccounts.Add(new MailUserAccountItem("user", "secret", "User", "user@mx.test"));
            server.CommandReceived += (s, e) => { lock (commands) commands.Add(e.CommandParams.Command); };
            server.Start();
            return server;
        }

        private static Smtp NewClient(int port)
        {
            Smtp smtp = new Smtp();
            smtp.Server = "127.0.0.1";
            smtp.Port = port;
            smtp.TimeOut = 5000;
            return smtp;
        }

        [Fact]
        public void OpenGreetsAndLogsInAndCloseSaysQuit()
        {
            List<string> commands = new List<string>();
            using (SmtpServer server = StartServer(commands))
            using (Smtp smtp = NewClient(server.Port))
            {
                smtp.UserName = "user";
                smtp.Password = "secret";
                smtp.Open();
                Assert.True(smtp.Active);
                smtp.Close();
                Assert.False(smtp.Active);
                // A second Close on a client that is already closed must not throw.
                smtp.Close();

                smtp.Password = "wrong";
                // The server answers the wrong password with 535, which surfaces as
                // TcpCommandError carrying that code, and the client stays inactive.
                TcpCommandError error = Assert.Throws<TcpCommandError>(() => smtp.Open());
                Assert.Equal(535, error.ErrorCode);
                Assert.False(smtp.Active);
            }
            // In this list each login shows as two AUTH entries. The failed second session ends
            // with no QUIT.
            Assert.Equal(new[] { "EHLO", "AUTH", "AUTH", "QUIT", "EHLO", "AUTH", "AUTH" }, commands.ToArray());
        }

        [Fact]
        public void LoginIsUsedWhenCramMd5IsNotOfferedAndHeloWhenEhloIsRefused()
        {
            List<string> commands = new List<string>();
            using (SmtpServer server = StartServer(commands))
            using (Smtp smtp = NewClient(server.Port))
            {
                // With only LOGIN offered, the exchange of mechanism, user name and password shows
                // as three AUTH entries.
                server.SaslFlags = ServerSaslFlags.UseLogin;
                smtp.UserName = "user";
                smtp.Password = "secret";
                smtp.Open();
                smtp.Close();
                Assert.Equal(new[] { "EHLO", "AUTH", "AUTH", "AUTH", "QUIT" }, commands.ToArray());

                commands.Clear();
                // Once EHLO is gone from the server's command table, the server refuses it and the
                // client retries with HELO. An empty UserName skips AUTH entirely.
                server.Commands.Remove("EHLO");
                smtp.UserName = "";
                smtp.Open();
                smtp.Close();
                Assert.Equal(new[] { "EHLO", "HELO", "QUIT" }, commands.ToArray());
            }
        }

        [Fact]
        public void OpenWhereNothingListensFailsWithSocketError()
        {
            // A freshly released free port has no listener, so the connect fails with the
            // library's SocketError exception.
            using (Smtp smtp = NewClient(LineClient.FreePort()))
            {
                Assert.Throws<SocketError>(() => smtp.Open());
                Assert.False(smtp.Active);
            }
        }

        [Fact]
        public void ValidatorClientChecksMailboxes()
        {
            List<string> commands = new List<string>();
            using (SmtpServer server = StartServer(commands))
            using (EmailValidatorClient client = new EmailValidatorClient())
            {
                client.Server = "127.0.0.1";
                client.Port = server.Port;
                client.TimeOut = 5000;
                client.Open();
                client.Hello();
                // Each check sends RSET, MAIL and RCPT, as the final list shows. An empty sender
                // still produces a MAIL command.
                client.ValidateMailbox("", "user@mx.test");
                // The unauthenticated session gets 550 for a foreign-domain recipient. That is
                // reported as RecipientsFailedCode, with the per-recipient code kept in
                // FailedRecipients.
                SmtpError error = Assert.Throws<SmtpError>(() => client.ValidateMailbox("user@mx.test", "nobody@other.test"));
                Assert.Equal(SmtpError.RecipientsFailedCode, error.ErrorCode);
                Assert.Equal(550, client.FailedRecipients[0].ErrorCode);
                // The empty mailbox is refused by the client after RSET and before MAIL, which is
                // why the list has a lone RSET before QUIT.
                Assert.Throws<EmailValidatorError>(() => client.ValidateMailbox("", ""));
                client.Quit();
            }
            Assert.Equal(new[] { "HELO", "RSET", "MAIL", "RCPT", "RSET", "MAIL", "RCPT", "RSET", "QUIT" }, commands.ToArray());
        }

        [Fact]
        public void IdnEmailTurnsTheDomainIntoAscii()
        {
            // Only the part after '@' is IDN-encoded, and a string without '@' comes back
            // unchanged.
            Assert.Equal("user@xn--bcher-kva.example", MailUtils.GetIdnEmail("user@bücher.example"));
            Assert.Equal("no-at-sign", MailUtils.GetIdnEmail("no-at-sign"));
        }

        [Fact]
        public void TlsSessionEndsInSspiErrorWithoutWindows()
        {
            List<string> commands = new List<string>();
            using (SmtpServer server = StartServer(commands))
            using (Smtp smtp = NewClient(server.Port))
            {
                server.UseTls = ServerTlsMode.ExplicitAllow;
                // In explicit mode the client sends STARTTLS after EHLO. The handshake then fails
                // with ProviderNotAvailableCode, and no later command reaches the server.
                smtp.UseTls = ClientTlsMode.Explicit;
                smtp.TlsFlags = TlsFlags.IgnoreInvalidCertificate;
                SspiError error = Assert.Throws<SspiError>(() => smtp.Open());
                Assert.Equal(SspiError.ProviderNotAvailableCode, error.ErrorCode);
                Assert.False(smtp.Active);
            }
            Assert.Equal(new[] { "EHLO", "STARTTLS" }, commands.ToArray());
        }
    }
}
