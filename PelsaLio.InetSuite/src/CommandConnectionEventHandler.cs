namespace PelsaLio.InetSuite
{
	/// <summary>Represents the method that will handle connection commands.</summary>
	public delegate void CommandConnectionEventHandler(object sender, CommandConnectionEventArgs e);
}
