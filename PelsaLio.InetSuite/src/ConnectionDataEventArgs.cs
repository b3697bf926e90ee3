/*
 * Declares the handler signature for events raised with a ConnectionDataEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void ConnectionDataEventHandler(object sender, ConnectionDataEventArgs e);
}
