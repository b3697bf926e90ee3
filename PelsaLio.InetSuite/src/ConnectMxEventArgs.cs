/*
 * Declares the handler signature for events raised with a ConnectMxEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void ConnectMxEventHandler(object sender, ConnectMxEventArgs e);
}
