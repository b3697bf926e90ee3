/*
 * Certificate versions whose implicit values are one less than the number: V1 is 0, V3 is 2.
 */
namespace PelsaLio.InetSuite
{
    public enum CertificateVersion
    {
        V1,
        V2,
        V3
    }
}
