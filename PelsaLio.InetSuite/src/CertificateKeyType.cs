/*
 * Certificate key kinds with explicit values 1 and 2; zero matches no member.
 */
namespace PelsaLio.InetSuite
{
    public enum CertificateKeyType
    {
        KeyExchange = 1,
        Signature = 2
    }
}
