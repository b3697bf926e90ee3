/*
 * Bit flags for certificate import; each member is a distinct single bit, so they combine with |.
 */
namespace PelsaLio.InetSuite
{
    using System;

    [Flags]
    public enum CertificateImportFlags
    {
        None = 0,
        MakeExportable = 1,
        StrongProtection = 2,
        MachineKeyset = 0x20,
        UserKeyset = 0x1000,
        AllowOverwriteKey = 0x4000
    }
}
