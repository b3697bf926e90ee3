namespace PelsaLio.InetSuite
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Net;
	using System.Threading;

	/// <summary>
	/// Manages security issues caused by possible attack via connect and login attempts.
	/// Sever guard deals with connection limits, login delays, white and black lists and so on.
	/// </summary>
	[ToolboxBitmap(typeof(ServerGuard), "Resources.ServerGuard.bmp")]
	public class ServerGuard : Component
	{
		private GuardConnectionLimit connectionLimit;
		private GuardLoginDelay loginDelay;
		private bool allowWhiteListOnly;
		private bool enableConnectCheck;
		private bool enableLoginCheck;

		private GuardConnectionInfoList connections;
		private GuardUserInfoList users;

		private String[] whiteIPListStr;
		private String[] blackIPListStr;
		private String[] lockedUsersStr;

		private static readonly object connectionAllowed = new object();
		private static readonly object connectionBlocked = new object();
		private static readonly object connectionAdded = new object();
		private static readonly object connectionRemoved = new object();
		private static readonly object canConnect = new object();

		private static readonly object userLocked = new object();
		private static readonly object userAdded = new object();
		private static readonly object userRemoved = new object();

		private static readonly object getDelay = new object();

		private static readonly object canLogin = new object();

		private System.Collections.Hashtable whiteIPList;
		private System.Collections.Hashtable blackIPList;
		private System.Collections.Hashtable lockedUsers;

		/// <summary>
		/// Turns "a.b.c.d" into "a.b.c.*" so one list entry such as "10.0.0.*" covers a whole last
		/// octet. A string with no dot comes back unchanged, so it can only match an exact entry.
		/// </summary>
		private string GetWildcardIP(string ip)
		{
		    if (StringUtils.IsEmpty(ip))
		    {
		        return ip;
		    }
            var position = ip.LastIndexOf(".");
            if (position > -1)
            {
                return ip.Substring(0, position) + ".*";
            }
            return ip;
		}

		/// <summary>
		/// Allows calculating the specified delay for the user.
		/// </summary>
		/// <remarks>
		/// This method should return <b>0</b> for login delay feature to be disabled.
		/// </remarks>
		/// <param name="user">Specifies whose delay is requested.</param>
		/// <returns>Login delay time in milliseconds.</returns>
		protected virtual int GetLoginDelay(GuardUserInfo user)
		{
			// The lock is on the user record, not on the guard, so delay updates for one user and
			// address stay serialized even when reached by another path.
			lock (user)
			{
				var e = new GuardGetDelayEventArgs(user);
				OnGetDelay(e);

				// A handler that sets Handled chooses the delay itself. It is also stored in
				// user.Delay, so the next incremental step starts from it.
				if (e.Handled)
				{
					user.Delay = e.Delay;
					return e.Delay;
				}

				var delay = 0;

				// A random part is added only when Min is below Max. Random.Next excludes its
				// upper bound, so Min 100 and Max 500 gives 100..499.
				if (this.LoginDelay.IsRandom && (this.LoginDelay.Min < this.LoginDelay.Max))
				{
					// A new Random on each call is seeded from the clock, so calls made very close
					// together can produce the same value.
					var random = new Random();
					delay = random.Next(this.LoginDelay.Min, this.LoginDelay.Max);
				}

				if (this.LoginDelay.IsIncremental)
				{
					// The delay grows with each failed attempt. With Increment 1000 and no random
					// part, the delays run 1000, 2000, 3000 ms.
					delay += user.Delay + this.LoginDelay.Increment;
				}

				// With neither option set the delay is 0, and Login then does not sleep.
				user.Delay = delay;
				return delay;
			}
		}

		/// <summary>
		/// Raises the <b>ConnectionAllowed</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardConnectionEventArgs</b> that contains the event data.</param>
		protected virtual void OnConnectionAllowed(GuardConnectionEventArgs e)
		{
			var h = (GuardConnectionEventHandler)this.Events[connectionAllowed];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>ConnectionBlocked</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardConnectionEventArgs</b> that contains the event data.</param>
		protected virtual void OnConnectionBlocked(GuardConnectionEventArgs e)
		{
			var h = (GuardConnectionEventHandler)this.Events[connectionBlocked];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>ConnectionAdded</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardConnectionEventArgs</b> that contains the event data.</param>
		protected virtual void OnConnectionAdded(GuardConnectionEventArgs e)
		{
			var h = (GuardConnectionEventHandler)this.Events[connectionAdded];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>ConnectionRemoved</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardConnectionEventArgs</b> that contains the event data.</param>
		protected virtual void OnConnectionRemoved(GuardConnectionEventArgs e)
		{
			var h = (GuardConnectionEventHandler)this.Events[connectionRemoved];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>CanConnect</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardCanConnectEventArgs</b> that contains the event data.</param>
		protected virtual void OnCanConnect(GuardCanConnectEventArgs e)
		{
			var h = (GuardCanConnectEventHandler)Events[canConnect];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>UserLocked</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardUserEventArgs</b> that contains the event data.</param>
		protected virtual void OnUserLocked(GuardUserEventArgs e)
		{
			var h = (GuardUserEventHandler)this.Events[userLocked];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>UserAdded</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardUserEventArgs</b> that contains the event data.</param>
		protected virtual void OnUserAdded(GuardUserEventArgs e)
		{
			var h = (GuardUserEventHandler)this.Events[userAdded];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>UserRemoved</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardUserEventArgs</b> that contains the event data.</param>
		protected virtual void OnUserRemoved(GuardUserEventArgs e)
		{
			var h = (GuardUserEventHandler)this.Events[userRemoved];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>GetDelay</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardGetDelayEventArgs</b> that contains the event data.</param>
		protected virtual void OnGetDelay(GuardGetDelayEventArgs e)
		{
			var h = (GuardGetDelayEventHandler)this.Events[getDelay];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Raises the <b>CanLogin</b> event.
		/// </summary>
		/// <param name="e">An <b>GuardCanLoginEventArgs</b> that contains the event data.</param>
		protected virtual void OnCanLogin(GuardCanLoginEventArgs e)
		{
			var h = (GuardCanLoginEventHandler)Events[canLogin];

			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerGuard"/> class.
		/// </summary>
		public ServerGuard()
		{
			this.connectionLimit = new GuardConnectionLimit();
			this.loginDelay = new GuardLoginDelay();

			this.connections = new GuardConnectionInfoList();
			this.users = new GuardUserInfoList();

			this.whiteIPList = new System.Collections.Hashtable();
			this.blackIPList = new System.Collections.Hashtable();
			this.lockedUsers = new System.Collections.Hashtable();

			this.enableConnectCheck = true;
			this.enableLoginCheck = true;
		}

		/// <summary>
		/// Checks whether the connection from the specified IP and port should be allowed.
		/// </summary>
		/// <param name="IP">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public virtual bool Connect(String ip, int port)
		{
			if (!this.EnableConnectCheck)
			{
				return true;
			}

			// One lock covers the callback, the list checks and the counter update, so two calls
			// from the same address cannot both slip under the limit.
			lock (this)
			{
				var now = Environment.TickCount;
				var e = new GuardCanConnectEventArgs(ip, port, now);
				this.OnCanConnect(e);

				// A handled CanConnect bypasses every later check, the black list included.
				if (e.Handled)
				{
					return e.Allowed;
				}

				// An empty address is refused outright, since the list lookups and the wildcard
				// form cannot match it.
				if (StringUtils.IsEmpty(ip))
				{
					this.OnConnectionBlocked(new GuardConnectionEventArgs(ip, port, now));
					return false;
				}

				// The black list is checked before the white list, so an address on both lists is
				// refused.
				if (this.IsBlackListed(ip, port, now))
				{
					return false;
				}

				if (this.IsWhiteListed(ip, port, now))
				{
					return true;
				}

				// With AllowWhiteListOnly set, any address not on the white list is refused
				// without raising ConnectionBlocked.
				if (this.allowWhiteListOnly)
				{
					return false;
				}

				GuardConnectionInfo conn = null;

				// The loop walks backwards so that RemoveAt does not shift entries still to be
				// visited. Entries older than Period are pruned for every address, not only this
				// one.
				for (var i = this.connections.Count - 1; i > -1; i--)
				{
					var guid = this.connections[i];

					// TickCount wraps about every 24.9 days. Subtracting the two values keeps the
					// elapsed time correct across the wrap, as long as the gap stays under that
					// span.
					if ((now - guid.Time) < this.ConnectionLimit.Period)
					{
						if (guid.IP == ip)
						{
							conn = guid;
						}
					}
					else
					{
						this.connections.RemoveAt(i);
						// The event carries the current caller's address and port, not those of
						// the entry that was removed.
						this.OnConnectionRemoved(new GuardConnectionEventArgs(ip, port, now));
					}
				}

				if (conn == null)
				{
					conn = new GuardConnectionInfo(ip, port, now);
					this.connections.Add(conn);
					this.OnConnectionAdded(new GuardConnectionEventArgs(ip, port, now));
				}

				// NewAttempt counts this attempt too. With Max 3, the fourth connect within Period
				// is refused, until the entry ages out and the count starts again.
				var result = conn.NewAttempt() <= this.ConnectionLimit.Max;

				if (result)
				{
					this.OnConnectionAllowed(new GuardConnectionEventArgs(ip, port, now));
				}
				else
				{
					this.OnConnectionBlocked(new GuardConnectionEventArgs(ip, port, now));
				}

				return result;
			}
		}

		/// <summary>
		/// Checks whether the connection from the specified IP and port should be allowed.
		/// </summary>
		/// <param name="IP">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public bool Connect(IPAddress ip, int port)
		{
			return Connect(IpAddressUtils.GetIPAddressStr(ip), port);
		}

		/// <summary>
		/// Checks whether the client with the specified IP and port and userName
		/// should be allowed to login.
		/// </summary>
		/// <param name="userName">The name of the user wishes to log in.</param>
		/// <param name="isAuthorized">Indicates whether the user provided correct credentials.</param>
		/// <param name="IP">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public virtual bool Login(String userName, bool isAuthorized, String ip, int port)
		{
			// With the check off, the caller's own verdict passes straight through, with no delay
			// or tracking.
			if (!this.EnableLoginCheck)
			{
				return isAuthorized;
			}

			var now = Environment.TickCount;
			var delay = 0;

			lock (this)
			{
				var e = new GuardCanLoginEventArgs(userName, ip, port, now);
				this.OnCanLogin(e);

				if (e.Handled)
				{
					return e.Allowed;
				}

				if (this.IsBlackListed(ip, port, now))
				{
					return false;
				}

				// A locked user is refused even when the password was correct. The lookup is by
				// name only, so it applies from every address.
				if (this.IsLockedUser(userName, ip, port, now))
				{
					return false;
				}

				GuardUserInfo conn = null;

				// Matching is on both user name and address. A correct login clears the failure
				// record for that pair only.
				for (var i = this.users.Count - 1; i > -1; i--)
				{
					var guid = this.users[i];

					if ((guid.UserName == userName) && (guid.IP == ip))
					{
						if (isAuthorized)
						{
							this.users.RemoveAt(i);
							this.OnUserRemoved(new GuardUserEventArgs(userName, ip, port, now));
						}
						else
						{
							conn = guid;
						}
					}
				}

				// A correct login returns here, after its failure record has been cleared, and is
				// never delayed.
				if (isAuthorized)
				{
					return true;
				}

				if (conn == null)
				{
					conn = new GuardUserInfo(userName, ip, port, now);
					this.users.Add(conn);
					this.OnUserAdded(new GuardUserEventArgs(userName, ip, port, now));
				}

				// The delay is worked out inside the lock but slept outside it, so one delayed
				// client does not hold up every other connect or login.
				delay = this.GetLoginDelay(conn);
			}

			if (delay > 0)
			{
				Thread.Sleep(delay);
			}
			// A failed login is still returned as failed; the delay only slows down the next guess
			// from the same client.
			return isAuthorized;
		}

		/// <summary>
		/// Checks whether the client with the specified IP and port and userName
		/// should be allowed to login.
		/// </summary>
		/// <param name="userName">The name of the user wishes to log in.</param>
		/// <param name="isAuthorized">Indicates whether the user provided correct credentials.</param>
		/// <param name="IP">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public bool Login(string userName, bool isAuthorized, IPAddress ip, int port)
		{
			return Login(userName, isAuthorized, IpAddressUtils.GetIPAddressStr(ip), port);
		}


		/// <summary>
		/// Resets the component by removing all previous connection and user info.
		/// </summary>
		public virtual void Reset()
		{
			// Only the tracked connections and users are cleared. The white, black and locked
			// lists stay as they are.
			lock (this)
			{
				this.Connections.Clear();
				this.Users.Clear();
			}
		}

		/// <summary>
		/// Determines whether the specified client is black listed.
		/// </summary>
		/// <param name="ip">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <param name="time">Time in milliseconds (useful for events).</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public bool IsBlackListed(String ip, int port, int time)
		{
			// A Hashtable lookup throws on a null key, so a null address must not reach here. The
			// exact address is tried first, then the ".*" form of its last octet.
			if (this.blackIPList.ContainsKey(ip) || this.blackIPList.ContainsKey(this.GetWildcardIP(ip)))
			{
				this.OnConnectionBlocked(new GuardConnectionEventArgs(ip, port, time));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified client is white listed.
		/// </summary>
		/// <param name="ip">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <param name="time">Time in milliseconds (useful for events).</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public bool IsWhiteListed(String ip, int port, int time)
		{
			if (this.whiteIPList.ContainsKey(ip) || this.whiteIPList.ContainsKey(this.GetWildcardIP(ip)))
			{
				// Being white listed raises ConnectionAllowed, even though the per-address
				// counters are never touched.
				this.OnConnectionAllowed(new GuardConnectionEventArgs(ip, port, time));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified user is in the locked users list.
		/// </summary>
		/// <param name="userName">Login name of the user.</param>
		/// <param name="ip">IP address of the client.</param>
		/// <param name="port">Client port to connect to.</param>
		/// <param name="time">Time in milliseconds (useful for events).</param>
		/// <returns><b>True</b>, if the connection is allowed; otherwise <b>false</b>.</returns>
		public bool IsLockedUser(String userName, String ip, int port, int time)
		{
			// Matching is exact and case-sensitive on the user name. A null name would make the
			// lookup throw.
			if (this.lockedUsers.ContainsKey(userName))
			{
				this.OnUserLocked(new GuardUserEventArgs(userName, ip, port, time));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the connection limits.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GuardConnectionLimit ConnectionLimit
		{
			get { return this.connectionLimit; }
		}

		/// <summary>
		/// Gets the delay limits.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GuardLoginDelay LoginDelay
		{
			get { return this.loginDelay; }
		}

		/// <summary>
		/// Gets or sets white IP list
		/// </summary>
		/// <remarks>
		/// Each IP white listed has never limits and delays related to the connection or user.
		/// </remarks>
		[DefaultValue(null)]
		public String[] WhiteIPList
		{
			get
			{
				return this.whiteIPListStr;
			}
			set
			{
				// The array is stored before the lock is taken, but the lookup table is rebuilt
				// under the lock so that Connect never sees a half-filled table.
				this.whiteIPListStr = value;

				lock (this)
				{
					this.whiteIPList.Clear();

					if (this.whiteIPListStr != null)
					{
						foreach (var ip in this.whiteIPListStr)
						{
							// Hashtable.Add throws on a duplicate or null entry. When that
							// happens, the table keeps only the entries added before it.
							this.whiteIPList.Add(ip, ip);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets black IP list
		/// </summary>
		/// <remarks>
		/// Each IP black listed is always disabled to connect.
		/// </remarks>
		[DefaultValue(null)]
		public String[] BlackIPList
		{
			get
			{
				return this.blackIPListStr;
			}
			set
			{
				this.blackIPListStr = value;

				lock (this)
				{
					this.blackIPList.Clear();

					if (this.blackIPListStr != null)
					{
						foreach (var ip in this.blackIPListStr)
						{
							// Hashtable.Add throws on a duplicate or null entry. When that
							// happens, the table keeps only the entries added before it.
							this.blackIPList.Add(ip, ip);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets locked users list
		/// </summary>
		/// <remarks>
		/// Users in this list is always disabled to login.
		/// </remarks>
		[DefaultValue(null)]
		public String[] LockedUsers
		{
			get
			{
				return this.lockedUsersStr;
			}
			set
			{
				this.lockedUsersStr = value;

				lock (this)
				{
					this.lockedUsers.Clear();

					if (this.lockedUsersStr != null)
					{
						foreach (var uid in this.lockedUsersStr)
						{
							// Hashtable.Add throws on a duplicate or null entry. When that
							// happens, the table keeps only the entries added before it.
							this.lockedUsers.Add(uid, uid);
						}
					}
				}
			}
		}

		/// <summary>
		/// Indicates whether the connection from IP addresses not in the white list should be allowed.
		/// </summary>
		/// <remarks>
		/// If <b>true</b> then only IP addresses from the white list is allowed to connect.
		/// This feature allows implementing an absolutely secure server.
		/// The default value is <b>false</b>.
		/// </remarks>
		[DefaultValue(false)]
		public bool AllowWhiteListOnly
		{
			get { return this.allowWhiteListOnly; }
			set { this.allowWhiteListOnly = value; }
		}

		/// <summary>
		/// Indicates whether the component's connect feature is enabled.
		/// </summary>
		[DefaultValue(true)]
		public bool EnableConnectCheck
		{
			get { return this.enableConnectCheck; }
			set { this.enableConnectCheck = value; }
		}

		/// <summary>
		/// Indicates whether the component's login feature is enabled.
		/// </summary>
		[DefaultValue(true)]
		public bool EnableLoginCheck
		{
			get { return this.enableLoginCheck; }
			set { this.enableLoginCheck = value; }
		}

		/// <summary>
		/// Gets info about connections client performed.
		/// </summary>
		[Browsable(false)]
		public GuardConnectionInfoList Connections
		{
			get { return this.connections; }
		}

		/// <summary>
		/// Gets info about users attempting to login.
		/// </summary>
		[Browsable(false)]
		public GuardUserInfoList Users
		{
			get { return this.users; }
		}

		/// <summary>
		/// Represents the method that will handle the <b>ConnectionAllowed</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a connection is allowed.
		/// </remarks>
		public event GuardConnectionEventHandler ConnectionAllowed
		{
			add { this.Events.AddHandler(connectionAllowed, value); }
			remove { this.Events.RemoveHandler(connectionAllowed, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>ConnectionBlocked</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a connection is not allowed, for example, black listed.
		/// </remarks>
		public event GuardConnectionEventHandler ConnectionBlocked
		{
			add { this.Events.AddHandler(connectionBlocked, value); }
			remove { this.Events.RemoveHandler(connectionBlocked, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>ConnectionAdded</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a connection is added to the connection list.
		/// </remarks>
		public event GuardConnectionEventHandler ConnectionAdded
		{
			add { this.Events.AddHandler(connectionAdded, value); }
			remove { this.Events.RemoveHandler(connectionAdded, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>ConnectionRemoved</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a connection is removed from the connection list,
		/// for example, when the waiting period has passed.
		/// </remarks>
		public event GuardConnectionEventHandler ConnectionRemoved
		{
			add { this.Events.AddHandler(connectionRemoved, value); }
			remove { this.Events.RemoveHandler(connectionRemoved, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>CanConnect</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event allows overriding the connection enabled/disabled state
		/// single time.
		/// </remarks>
		public event GuardCanConnectEventHandler CanConnect
		{
			add { Events.AddHandler(canConnect, value); }
			remove { Events.RemoveHandler(canConnect, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>UserLocked</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a login is not allowed because the user is locked.
		/// </remarks>
		public event GuardUserEventHandler UserLocked
		{
			add { this.Events.AddHandler(userLocked, value); }
			remove { this.Events.RemoveHandler(userLocked, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>UserAdded</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a user is added to the user list.
		/// </remarks>
		public event GuardUserEventHandler UserAdded
		{
			add { this.Events.AddHandler(userAdded, value); }
			remove { this.Events.RemoveHandler(userAdded, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>UserRemoved</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event occurs when a user is removed from the user list,
		/// for example, when the waiting period has passed.
		/// </remarks>
		public event GuardUserEventHandler UserRemoved
		{
			add { this.Events.AddHandler(userRemoved, value); }
			remove { this.Events.RemoveHandler(userRemoved, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>GetDelay</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event allows overriding the delay calculation for the user.
		/// </remarks>
		public event GuardGetDelayEventHandler GetDelay
		{
			add { this.Events.AddHandler(getDelay, value); }
			remove { this.Events.RemoveHandler(getDelay, value); }
		}

		/// <summary>
		/// Represents the method that will handle the <b>CanLogin</b>
		/// event of a <b>ServerGuard</b>.
		/// </summary>
		/// <remarks>
		/// This event allows overriding the login enabled/disabled state
		/// single time.
		/// </remarks>
		public event GuardCanLoginEventHandler CanLogin
		{
			add { Events.AddHandler(canLogin, value); }
			remove { Events.RemoveHandler(canLogin, value); }
		}
	}
}
