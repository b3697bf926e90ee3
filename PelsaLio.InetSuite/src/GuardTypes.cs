/*
 * Holds the settings, records and event arguments for limiting connections and logins by peer
 * address and user. GuardConnectionLimit and GuardLoginDelay hold the limits. GuardConnectionInfo
 * counts the attempts of one address, and GuardUserInfo keeps the delay of one user and address.
 * The Can* event arguments start with Allowed true and Handled false, so a handler that changes
 * nothing leaves the request allowed. GuardGetDelayEventArgs lets a handler replace the delay.
 */
namespace PelsaLio.InetSuite
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// How many connections one address may open within Period milliseconds.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GuardConnectionLimit
	{
		public GuardConnectionLimit()
		{
			// The defaults allow 100 connections in 60000 ms, that is 100 a minute.
			this.Max = 100;
			this.Period = 60000;
		}

		[DefaultValue(100)]
		public int Max { get; set; }

		[DefaultValue(60000)]
		public int Period { get; set; }
	}

	/// <summary>
	/// The delay, in milliseconds, before a failed login is answered.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GuardLoginDelay
	{
		public GuardLoginDelay()
		{
			// The defaults grow the delay by 1000 ms steps and leave the random range at zero.
			this.IsIncremental = true;
			this.Increment = 1000;
			this.IsRandom = false;
			this.Min = 0;
			this.Max = 0;
		}

		[DefaultValue(true)]
		public bool IsIncremental { get; set; }

		[DefaultValue(1000)]
		public int Increment { get; set; }

		[DefaultValue(false)]
		public bool IsRandom { get; set; }

		[DefaultValue(0)]
		public int Min { get; set; }

		[DefaultValue(0)]
		public int Max { get; set; }
	}

	/// <summary>
	/// The connections one address opened since Time.
	/// </summary>
	public class GuardConnectionInfo
	{
		/// <summary>
		/// Starts at zero, so the first NewAttempt returns 1.
		/// </summary>
		private int attempts;

		public GuardConnectionInfo(string ip, int port, int time)
		{
			this.IP = ip;
			this.Port = port;
			this.Time = time;
			this.attempts = 0;
		}

		/// <summary>
		/// Counts one more attempt and returns the count.
		/// </summary>
		public int NewAttempt()
		{
			return ++this.attempts;
		}

		public string IP { get; }

		public int Port { get; }

		public int Time { get; }
	}

	/// <summary>
	/// A plain list in insertion order with no lookup by address.
	/// </summary>
	public class GuardConnectionInfoList : List<GuardConnectionInfo>
	{
	}

	/// <summary>
	/// The failed logins of one user from one address.
	/// </summary>
	public class GuardUserInfo
	{
		public GuardUserInfo(string userName, string ip, int port, int time)
		{
			this.UserName = userName;
			this.IP = ip;
			this.Port = port;
			this.Time = time;
			// Starts at no delay; the value is changed through the setter.
			this.Delay = 0;
		}

		public string UserName { get; }

		public string IP { get; }

		public int Port { get; }

		public int Time { get; }

		public int Delay { get; set; }
	}

	public class GuardUserInfoList : List<GuardUserInfo>
	{
	}

	public class GuardConnectionEventArgs : EventArgs
	{
		public GuardConnectionEventArgs(string ip, int port, int time)
		{
			this.IP = ip;
			this.Port = port;
			this.Time = time;
		}

		public string IP { get; }

		public int Port { get; }

		public int Time { get; }
	}

	public class GuardCanConnectEventArgs : GuardConnectionEventArgs
	{
		public GuardCanConnectEventArgs(string ip, int port, int time) : base(ip, port, time)
		{
			// Allowed by default; a handler sets Allowed and Handled to override that.
			this.Allowed = true;
			this.Handled = false;
		}

		public bool Allowed { get; set; }

		public bool Handled { get; set; }
	}

	public class GuardUserEventArgs : GuardConnectionEventArgs
	{
		public GuardUserEventArgs(string userName, string ip, int port, int time) : base(ip, port, time)
		{
			this.UserName = userName;
		}

		public string UserName { get; }
	}

	public class GuardCanLoginEventArgs : GuardUserEventArgs
	{
		public GuardCanLoginEventArgs(string userName, string ip, int port, int time) : base(userName, ip, port, time)
		{
			this.Allowed = true;
			this.Handled = false;
		}

		public bool Allowed { get; set; }

		public bool Handled { get; set; }
	}

	public class GuardGetDelayEventArgs : EventArgs
	{
		public GuardGetDelayEventArgs(GuardUserInfo user)
		{
			this.User = user;
			// The user's Delay is copied here once, so a handler that sets Delay changes only
			// these arguments and not the GuardUserInfo.
			this.Delay = user.Delay;
			this.Handled = false;
		}

		public GuardUserInfo User { get; }

		public int Delay { get; set; }

		public bool Handled { get; set; }
	}

	public delegate void GuardConnectionEventHandler(object sender, GuardConnectionEventArgs e);
	public delegate void GuardCanConnectEventHandler(object sender, GuardCanConnectEventArgs e);
	public delegate void GuardUserEventHandler(object sender, GuardUserEventArgs e);
	public delegate void GuardCanLoginEventHandler(object sender, GuardCanLoginEventArgs e);
	public delegate void GuardGetDelayEventHandler(object sender, GuardGetDelayEventArgs e);
}
