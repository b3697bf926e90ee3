namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Defines the type of authentication to be used with a given protocol.
	/// </summary>
	public enum AuthenticationType
	{
		/// <summary>
		/// Specifies Basic authentication requests. 
		/// When the server is challenged for authentication, 
		/// it sends the Basic challenge, regardless of what IIS is expecting to receive. 
		/// Specifies only Basic authentication. 
		/// Client requests that provide other authentication types, such as NTLM, are rejected.
		/// </summary>
		Basic = 0,
		/// <summary>
		/// Specifies automatic detection of the authentication schema to use. 
		/// When the server is challenged for authentication, 
		/// it always provides the server with the negotiated authentication if possible and 
		/// never sends an authentication challenge. 
		/// </summary>
		AutoDetect = 1,
	}
}
