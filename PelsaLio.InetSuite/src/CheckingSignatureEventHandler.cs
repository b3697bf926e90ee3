/*
 * Declares the handler signature for events raised with a CheckingSignatureEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void CheckingSignatureEventHandler(object sender, CheckingSignatureEventArgs e);
}
