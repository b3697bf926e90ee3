using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Holds the state of an asynchronous accept operation.
	/// </summary>
	internal class AsyncAcceptStatusObject : AsyncStatusObject
	{
		/// <summary>
		/// Filled in once the accept completes. Until then it is null.
		/// </summary>
		public Socket AcceptedSocket;

		public AsyncAcceptStatusObject(Socket sock) : base(sock)
		{
		}
	}
}
