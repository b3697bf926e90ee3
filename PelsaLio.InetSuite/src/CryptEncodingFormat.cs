/*
 * Encoding formats for cryptographic data; None is 0, apart from Pem and Ssh2.
 */
namespace PelsaLio.InetSuite
{
    public enum CryptEncodingFormat
    {
        None = 0x00,
        Pem = 0x01,
        Ssh2 = 0x02
    }
}
