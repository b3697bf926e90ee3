/*
 * Declares the handler signature for events raised with an AsyncErrorEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void AsyncErrorEventHandler(object sender, AsyncErrorEventArgs e);
}
