using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the SMTP user account that is used by SmtpListener.
	/// </summary>
	public class SmtpUserAccountItem : UserAccountItem
	{
		private string email;

		/// <summary>
		/// Creates a new instance of SmtpUserAccountItem that not initialized.
		/// </summary>
		public SmtpUserAccountItem() : base()
		{
			// Starts as an empty string, matching the DefaultValue attribute on Email.
			this.email = string.Empty;
		}

		/// <summary>
		/// Creates a new instance of SmtpUserAccountItem and initializes it with the given parameters.
		/// </summary>
		/// <param name="userName">Specifies a user name for the account.</param>
		/// <param name="password">Specifies a password for the account.</param>
		/// <param name="displayName">Specifies a display name for the account.</param>
		/// <param name="email">Specifies an email address for the account.</param>
		public SmtpUserAccountItem(string userName, string password, string displayName, 
			string email) : base(userName, password, displayName)
		{
			// Stored as given. A null email stays null.
			this.email = email;
		}

		/// <summary>
		/// Creates a new instance of SmtpUserAccountItem and initializes it with the given parameters.
		/// </summary>
		/// <param name="userName">Specifies a user name for the account.</param>
		/// <param name="password">Specifies a password for the account.</param>
		public SmtpUserAccountItem(string userName, string password) : base(userName, password)
		{
			// Same empty default as the parameterless constructor.
			this.email = string.Empty;
		}

		/// <summary>
		/// Gets or sets an email address for the account.
		/// </summary>
		[DefaultValue("")]
		public string Email
		{
			get
			{
				return this.email;
			}
			set
			{
				// No validation is done. Any string, including null, is accepted.
				this.email = value;
			}
		}
	}
}
