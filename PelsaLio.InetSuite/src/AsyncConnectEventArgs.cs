using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Contains data for AsyncConnect event
	/// </summary>
	public class AsyncConnectEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the AsyncConnectEventArgs class
		/// </summary>
		/// <param name="nextAction">An action to be executed after SSL/TLS/SASL handshake</param>
		public AsyncConnectEventArgs(NetworkStreamAction nextAction)
		{
			// Stored as given and exposed read-only; this class never runs the action.
			this.nextAction = nextAction;
		}

		private NetworkStreamAction nextAction;

		/// <summary>
		/// An action to be executed after SSL/TLS/SASL handshake
		/// </summary>
		public NetworkStreamAction NextAction
		{
			get {return nextAction;}
		}

	}
}
