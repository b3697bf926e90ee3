namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Event data for the Pop3Listener.LoginAuth and Pop3ListenerClient.LoginAuth events.
	/// </summary>
	public class Pop3LoginAuthEventArgs : Pop3ConnectionEventArgs
	{
		/// <summary>
		/// This field stays null when the user name matches no account. Handlers may replace it.
		/// </summary>
		private UserAccountItem account;
		private string userName;
		/// <summary>
		/// Holds the password exactly as the client sent it.
		/// </summary>
		private string password;
		private bool isAuthorized;
		private bool handled;

		/// <param name="connection">The connection that had received the command.</param>
		/// <param name="account">The user account specified by the user name. If the user names isn't recognized, this property is null.</param>
		/// <param name="userName">The user name provided by client</param>
		/// <param name="password">The password provided by client</param>
		/// <param name="isAuthorized">Determines if user has provided the correct password.</param>
		public Pop3LoginAuthEventArgs(Pop3CommandConnection connection, 
			UserAccountItem account, string userName, string password, bool isAuthorized) : base(connection)
		{
			this.account = account;
			this.userName = userName;
			this.password = password;
			this.isAuthorized = isAuthorized;
			// Starts false. A handler sets it to mark that it processed the command.
			this.handled = false;
		}

		/// <summary>
		/// The user account specified by the user name. If the user names isn't recognized, this property is null.
		/// </summary>
		public UserAccountItem Account
		{
			get {return account;}
			// Settable so a handler can supply an account the default lookup did not find.
			set {account = value;}
		}
		/// <summary>
		/// The user name provided by client.
		/// </summary>
		public string UserName
		{
			get {return userName;}
		}
		/// <summary>
		/// The password provided by client
		/// </summary>
		public string Password
		{
			get {return password;}
		}
		/// <summary>
		/// Determines if user has provided the correct password.
		/// </summary>
		public bool IsAuthorized
		{
			get {return isAuthorized;}
			// Settable so a handler can override the default password check.
			set {isAuthorized = value;}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the server server has processed the command.
		/// </summary>
		public bool Handled
		{
			get {return handled;}
			set {handled = value;}
		}
	}
}
