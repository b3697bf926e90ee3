using System.Net.Security;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides utility static methods and properties for communication through firewalls
	/// </summary>
	public sealed class FirewallUtils
	{
		/// <summary>
		/// Used as the starting port by FirewallSettings.Clear and as the designer default for its
		/// Port.
		/// </summary>
		public const int DefaultFirewallPort = 1080;

		private FirewallUtils()
		{
		}
	}
}
