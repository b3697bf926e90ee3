using System.IO;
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
            Assert.Equal(0x80 | 0x800, TlsSspi.GetProtocols(flags, false));
            Assert.Equal(0x40 | 0x400, TlsSspi.GetProtocols(flags, true));
            Assert.Equal(0, TlsSspi.GetProtocols(TlsFlags.IgnoreInvalidCertificate, false));
        }

        [Fact]
        public void StatusCodesGiveReadableMessages()
        {
            Assert.Equal("The certificate has expired", SspiError.GetSspiErrorMessage(SspiError.CERT_E_EXPIRED));
            Assert.Equal("SSPI error 0x80091234", SspiError.GetSspiErrorMessage(unchecked((int)0x80091234)));
        }

        [Fact]
        public void HandshakesAndNtlmEndInSspiErrorWithoutWindows()
        {
            using (TlsClientSspi client = new TlsClientSspi())
            {
                client.TargetName = "localhost";
                Assert.Throws<SspiError>(() => client.GenContext(new MemoryStream(), new CertificateList(false), false));
            }
            using (TlsServerSspi server = new TlsServerSspi())
            {
                Assert.Throws<SspiError>(() => server.GenContext(new MemoryStream(new byte[] { 22, 3, 1 }), new CertificateList(false), false));
            }
            using (NtAuthServerSspi ntlm = new NtAuthServerSspi())
            {
                Assert.Throws<SspiError>(() => ntlm.GenChallenge("NTLM", new MemoryStream(new byte[] { 1 })));
            }
        }
    }
}
