/*
 * Checks the SSPI layer in ways that need no working security provider: the translation of TLS
 * flags into provider bits, the text of error messages, and that client TLS, NTLM and an
 * implicit-TLS SmtpServer each end in SspiError where the provider cannot be used.
 */
using System;
using System.IO;
using System.Threading;
using PelsaLio.InetSuite;
using PelsaLio.InetSuite.Sspi;
using Xunit;

namespace InetSuite.Tests
{
    public class SspiTests
    {
        [Fact]
        public void TlsFlagsTranslateIntoTheProviderBitsOfEachSide()
        {
            TlsFlags flags = TlsFlags.UseTLS | TlsFlags.UseTLS12;
            // The same flags give different bits depending on the boolean argument, and flags that
            // select no protocol give 0.
            Assert.Equal(0x80 | 0x800, TlsSspi.GetProtocols(flags, false));
            Assert.Equal(0x40 | 0x400, TlsSspi.GetProtocols(flags, true));
            Assert.Equal(0, TlsSspi.GetProtocols(TlsFlags.IgnoreInvalidCertificate, false));
        }

        [Fact]
        public void StatusCodesGiveReadableMessages()
        {
            Assert.Equal("The certificate has expired", SspiError.GetSspiErrorMessage(SspiError.CERT_E_EXPIRED));
            // An unknown status falls back to "SSPI error 0x" followed by eight hex digits.
            Assert.Equal("SSPI error 0x80091234", SspiError.GetSspiErrorMessage(unchecked((int)0x80091234)));
        }

        [Fact]
        public void ClientHandshakeAndNtlmEndInSspiErrorWithoutWindows()
        {
            using (TlsClientSspi client = new TlsClientSspi())
            {
                client.TargetName = "localhost";
                Assert.Throws<SspiError>(() => client.GenContext(new MemoryStream(), new CertificateList(false), false));
            }
            using (NtAuthServerSspi ntlm = new NtAuthServerSspi())
            {
                Assert.Throws<SspiError>(() => ntlm.GenChallenge("NTLM", new MemoryStream(new byte[] { 1 })));
            }
        }

        [Fact]
        public void ImplicitTlsServerAsksForItsCertificateThenEndsInSspiError()
        {
            using (SmtpServer server = new SmtpServer())
            using (ManualResetEvent failed = new ManualResetEvent(false))
            {
                server.LocalBinding = "127.0.0.1";
                server.Port = LineClient.FreePort();
                server.UseTls = ServerTlsMode.Implicit;
                bool asked = false;
                Exception error = null;
                server.GetCertificate += (s, e) => asked = true;
                // ServerError is raised on a server thread, and the ManualResetEvent lets the test
                // wait for it.
                server.ServerError += (s, e) => { error = e.Exception; failed.Set(); };
                server.Start();

                using (LineClient client = new LineClient(server.Port))
                {
                    // The bytes give the implicit-TLS session input to process. The server asks
                    // for its certificate through GetCertificate and then reports an SspiError
                    // through ServerError within ten seconds.
                    client.Send("\x16\x03\x01");
                    Assert.True(failed.WaitOne(10000));
                }
                Assert.True(asked);
                Assert.IsType<SspiError>(error);
            }
        }
    }
}
