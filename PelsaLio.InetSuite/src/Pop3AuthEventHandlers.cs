namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the APOP authentication step.
	/// </summary>
	public delegate void Pop3APopAuthEventHandler(object sender, Pop3APopAuthEventArgs e);

	/// <summary>
	/// Represents the method that will handle the AUTH authentication step.
	/// </summary>
	public delegate void Pop3AuthAuthEventHandler(object sender, Pop3AuthAuthEventArgs e);
}
