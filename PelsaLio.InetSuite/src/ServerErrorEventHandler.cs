/*
 * Signature of the handlers that receive a server's error reports.
 */
namespace PelsaLio.InetSuite
{
	public delegate void ServerErrorEventHandler(object sender, ServerErrorEventArgs e);
}
