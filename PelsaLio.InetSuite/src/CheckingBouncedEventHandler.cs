/*
 * Declares the handler signature for events raised with a CheckingBouncedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void CheckingBouncedEventHandler(object sender, CheckingBouncedEventArgs e);
}
