/*
 * Declares the handler signature for events raised with a ConnectionEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);
}
