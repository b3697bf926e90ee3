namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Event data for the Pop3Listener.ApopAuth and Pop3ListenerClient.ApopAuth events.
	/// </summary>
	public class Pop3APopAuthEventArgs : Pop3ConnectionEventArgs
	{
		/// <summary>
		/// This field stays null when the user name matches no account. Handlers may replace it.
		/// </summary>
		private UserAccountItem account;
		private string userName;
		/// <summary>
		/// Holds the client's APOP digest as sent, not a password.
		/// </summary>
		private string digest;
		private bool isAuthorized;
		private bool handled;

		/// <param name="connection">The connection that had received the command.</param>
		/// <param name="account">The user account specified by the user name. If the user names isn't recognized, this property is null.</param>
		/// <param name="userName">The user name provided by client</param>
		/// <param name="digest">The digest provided by client</param>
		/// <param name="isAuthorized">Determines if user has provided the correct password.</param>
		public Pop3APopAuthEventArgs(Pop3CommandConnection connection, 
			UserAccountItem account, string userName, string digest, bool isAuthorized) : base(connection)
		{
			this.account = account;
			this.userName = userName;
			this.digest = digest;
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
		/// The digest provided by client
		/// </summary>
		public string Digest
		{
			get {return digest;}
		}
		/// <summary>
		/// Determines if user has provided the correct digest.
		/// </summary>
		public bool IsAuthorized
		{
			get {return isAuthorized;}
			// Settable so a handler can override the default digest check.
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
