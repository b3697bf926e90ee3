namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the LOGIN authentication step.
	/// </summary>
	public delegate void SmtpLoginAuthEventHandler(object sender, SmtpLoginAuthEventArgs e);

	/// <summary>
	/// Represents the method that will handle the AUTH authentication step.
	/// </summary>
	public delegate void SmtpAuthAuthEventHandler(object sender, SmtpAuthAuthEventArgs e);
}
