namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the IMAP connection state.
	/// </summary>
	public enum ImapConnectionState
	{
		/// <summary>
		/// The explicit values keep the numeric form stable if members are reordered.
		/// </summary>
		NonAuthenticated = 0,
		Authenticated = 1,
		Selected = 2
	};
}
