namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the method that will handle the LOGIN authentication step.
	/// </summary>
	public delegate void Pop3LoginAuthEventHandler(object sender, Pop3LoginAuthEventArgs e);
}
