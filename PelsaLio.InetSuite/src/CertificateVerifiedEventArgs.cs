/*
 * Declares the handler signature for events raised with a CertificateVerifiedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void CertificateVerifiedEventHandler(object sender, CertificateVerifiedEventArgs e);
}
