/*
 * Kinds of cryptographic data numbered consecutively from 0x00 to 0x0b; without [Flags] each value
 * names exactly one kind, and None (0) means no kind.
 */
namespace PelsaLio.InetSuite
{
    public enum CryptDataType
    {
        None = 0x00,
        PemFormat = 0x01,
        RsaPrivateKey = 0x02,
        RsaPublicKey = 0x03,
        PublicKeyInfo = 0x04,
        Certificate = 0x05,
        CertificateRequest = 0x06,
        NewCertificateRequest = 0x07,
        Ssh2Format = 0x08,
        Ssh2EncryptedPrivateKey = 0x09,
        Ssh2PrivateKey = 0x0a,
        Ssh2PublicKey = 0x0b
    }
}
