namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Specifies the data type received by client from the POP3 server.
	/// </summary>
	public enum Pop3ReceivingData
	{
		/// <summary>Command lines.</summary>
		Command = 0,
		/// <summary>CRAM-MD5 authentication data.</summary>
		CramMD5 = 1,
		/// <summary>NTLM authentication data.</summary>
		NTLM = 2
	};
}
