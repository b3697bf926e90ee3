namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Specifies the data type received by client from the SMTP server.
	/// </summary>
	public enum SmtpReceivingData
	{
		/// <summary>Command lines.</summary>
		Command = 0,
		/// <summary>User name authentication data.</summary>
		User = 1,
		/// <summary>Password authentication data.</summary>
		Password = 2,
		/// <summary>CRAM-MD5 authentication data.</summary>
		CramMD5 = 3,
		/// <summary>NTLM authentication data.</summary>
		NTLM = 4,
		/// <summary>E-mail data.</summary>
		Data = 5
	};
}
