using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The state handed through an asynchronous socket call: the socket it was started on.
	/// </summary>
	internal class AsyncStatusObject
	{
		public Socket Socket;

		public AsyncStatusObject(Socket sock)
		{
			this.Socket = sock;
		}
	}
}
