namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Event data for the SmtpListener.AuthAuth and SmtpListenerClient.AuthAuth events.
	/// </summary>
	public class SmtpAuthAuthEventArgs : SmtpConnectionEventArgs
	{
		/// <summary>
		/// This field stays null when the user name matches no account. Handlers may replace it.
		/// </summary>
		private SmtpUserAccountItem account;
		private string userName;
		/// <summary>
		/// This is the challenge the client's hash was computed from. It is needed to recompute the
		/// hash for the check.
		/// </summary>
		private string key;
		private string hash;
		private bool isAuthorized;
		private bool handled;

		/// <param name="connection">The connection that had received the command.</param>
		/// <param name="account">The SMTP user account specified by the user name. If the user names isn't recognized, this property is null.</param>
		/// <param name="userName">The user name provided by client</param>
		/// <param name="key">The key value this text is based on</param>
		/// <param name="hash">The hash provided by client</param>
		/// <param name="isAuthorized">Determines if user has provided the correct password.</param>
		public SmtpAuthAuthEventArgs(SmtpCommandConnection connection, 
			SmtpUserAccountItem account, string userName, string key, string hash, bool isAuthorized) : base(connection)
		{
			this.account = account;
			this.userName = userName;
			this.key = key;
			// Holds the client's response hash as sent.
			this.hash = hash;
			this.isAuthorized = isAuthorized;
			// Starts false. A handler sets it to mark that it processed the command.
			this.handled = false;
		}

		/// <summary>
		/// The SMTP user account specified by the user name. If the user names isn't recognized, this property is null.
		/// </summary>
		public SmtpUserAccountItem Account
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
		/// The key value this text is based on.
		/// </summary>
		public string Key
		{
			get {return key;}
		}
		/// <summary>
		/// The hash provided by client.
		/// </summary>
		public string Hash
		{
			get {return hash;}
		}
		/// <summary>
		/// Determines if user has provided the correct password.
		/// </summary>
		public bool IsAuthorized
		{
			get {return isAuthorized;}
			// Settable so a handler can override the default hash check.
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
