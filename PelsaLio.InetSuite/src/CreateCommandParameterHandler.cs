/*
 * Callback that takes a CommandConnection and returns a TcpCommandParams built for it.
 */
namespace PelsaLio.InetSuite
{
    public delegate TcpCommandParams CreateCommandParameterHandler(CommandConnection connection);
}
