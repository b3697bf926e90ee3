/*
 * Delegate signatures for the server's command, response and per-connection events, each with
 * typed arguments.
 */
namespace PelsaLio.InetSuite
{
	public delegate void TcpCommandEventHandler(object sender, TcpCommandEventArgs e);
    public delegate void TcpResponseEventHandler(object sender, TcpResponseEventArgs e);
    public delegate void TcpCommandConnectionEventHandler(object sender, TcpCommandConnectionEventArgs e);
}
