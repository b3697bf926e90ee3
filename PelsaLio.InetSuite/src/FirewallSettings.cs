/*
 * Holds the settings for connecting through a firewall or proxy: the firewall type, user name,
 * password, server, port and a resolve flag. The constructor calls Clear, so a new instance holds
 * the same values that the DefaultValue attributes on the properties declare.
 * ExpandableObjectConverter lets a property grid expand the object into these fields.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Defines the settings for connecting through a firewall or proxy
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FirewallSettings
	{
		private FirewallType firewallType;
		private string userName;
		private string password;
		private string server;
		private int port;
		private bool needResolveIP;

		public FirewallSettings()
		{
			Clear();
		}

		/// <summary>
		/// Sets each field back to its default: Socks4, port 1080, empty strings, and the resolve
		/// flag true.
		/// </summary>
		public void Clear()
		{
			firewallType = FirewallType.Socks4;
			port = FirewallUtils.DefaultFirewallPort;
			userName = string.Empty;
			password = string.Empty;
			server = string.Empty;
			needResolveIP = true;
		}

		[DefaultValue(FirewallType.Socks4)]
		public FirewallType FirewallType
		{
			get
			{
				return firewallType;
			}
			// The setters assign values without checks, so any value, including null or an
			// out-of-range port, is stored as given.
			set
			{
				firewallType = value;
			}
		}

		[DefaultValue("")]
		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				userName = value;
			}
		}

		[DefaultValue("")]
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		[DefaultValue("")]
		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				server = value;
			}
		}

		[DefaultValue(FirewallUtils.DefaultFirewallPort)]
		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}

		[DefaultValue(true)]
		public bool NeedResolveIP
		{
			get
			{
				return needResolveIP;
			}
			set
			{
				needResolveIP = value;
			}
		}
	}
}
