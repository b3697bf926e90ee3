/*
 * Certificate store locations with fixed explicit values; no member has the value zero.
 */
namespace PelsaLio.InetSuite
{
    public enum CertificateStoreLocation
    {
        CurrentUser = 0x10000,
        LocalMachine = 0x20000
    }
}
