/*
 * Declares the handler signature for events raised with a BodyDataAddedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void BodyDataAddedEventHandler(object sender, BodyDataAddedEventArgs e);
}
