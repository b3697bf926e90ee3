/*
 * Declares the handler signature for events raised with a ConnectionAcceptedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void ConnectionAcceptedEventHandler(object sender, ConnectionAcceptedEventArgs e);
}
