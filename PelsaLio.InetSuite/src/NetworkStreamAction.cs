namespace PelsaLio.InetSuite
{
	/// <summary>
	/// What a network stream needs next to go on with a handshake: nothing, a read or a write.
	/// </summary>
	public enum NetworkStreamAction
	{
		None,
		Read,
		Write
	}
}
