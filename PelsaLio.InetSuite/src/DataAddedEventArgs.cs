/*
 * Declares the handler signature for events raised with a DataAddedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void DataAddedEventHandler(object sender, DataAddedEventArgs e);
}
