/*
 * Declares the handler signature for events raised with a CreateConnectionEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void CreateConnectionEventHandler(object sender, CreateConnectionEventArgs e);
}
