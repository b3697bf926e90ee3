using System;
using System.Text;
using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>This class is intended for internal use only.</summary>
	public class MailUserAccountItem : UserAccountItem
	{
		private string email;

		/// <summary>Initializes a new instance of the MailUserAccountItem class.</summary>
		public MailUserAccountItem()
		{
			this.email = String.Empty;
		}

		/// <summary>Initializes a new instance of the MailUserAccountItem class with the specified user name, password and display name, Email address.</summary>
		/// <param name="userName">Logon user name.</param>
		/// <param name="password">Logon password.</param>
		/// <param name="displayName">User's display name.</param>
		/// <param name="email">User's Email address.</param>
		public MailUserAccountItem(string userName, string password, string displayName, string email) : base(userName, password, displayName)
		{
			this.email = email;
		}

		/// <summary>Initializes a new instance of the MailUserAccountItem class with the specified user name and password.</summary>
		/// <param name="userName">Logon user name.</param>
		/// <param name="password">Logon password.</param>
		public MailUserAccountItem(string userName, string password) : base(userName, password)
		{
			this.email = String.Empty;
		}

		/// <summary>Specifies the user's Email.</summary>
		[DefaultValue("")]
		public string Email
		{
			get
			{
				return email;
			}
			set
			{
				email = value;
			}
		}
	}

	/// <summary>This class is intended for internal use only.</summary>
	public class MailUserAccountList : UserAccountList
	{
		/// <summary>Returns the specified account.</summary>
		/// <param name="index">The zero-based index of the MailUserAccountItem to get.</param>
		public new MailUserAccountItem this[int index]
		{
			get
			{
				return (MailUserAccountItem)base[index];
			}
		}

		/// <summary>Gets an account from this collection by its Email.</summary>
		/// <param name="email">Email address.</param>
		public MailUserAccountItem AccountByEmail(string email)
		{
			foreach (MailUserAccountItem item in this.InnerList)
			{
				if (String.Compare(email, item.Email,this.CaseInsensitive, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>Gets an account from this collection by its logon name.</summary>
		/// <param name="userName">Account logon name.</param>
		public new MailUserAccountItem AccountByUserName(string userName)
		{
			return (MailUserAccountItem)base.AccountByUserName(userName);
		}
	}

	/// <summary>This class is intended for internal use only.</summary>
	public sealed class MailUtils
	{
		/// <summary>This value specifies the default POP3 port number.</summary>
		public const int DefaultPop3Port = 110;
		/// <summary>This value specifies the default SMTP port number.</summary>
		public const int DefaultSmtpPort = 25;
		/// <summary>This value specifies the default IMAP port number.</summary>
		public const int DefaultImapPort = 143;

		/// <summary>This value specifies the default mail agent name.</summary>
		public const string DefaultMailAgent = "Clever Internet Suite";

		private static int MessageCounter;

		private MailUtils()
		{
		}

		/// <summary>This method is used internally.</summary>
		/// This method generates the MessageID.
		/// <param name="hostName">Host name.</param>
		public static string GenerateMessageID(string hostName)
		{
			// The static counter makes IDs generated in the same millisecond differ within this
			// process.
			System.Threading.Interlocked.Increment(ref MessageCounter);
			DateTime now = DateTime.Now;
			int tickCount = Environment.TickCount;
			// Each value is padded to width 2 in lowercase hex and the spaces become '0' at the
			// end, so the six fields give exactly 12 characters; a millisecond above 255 (three
			// hex digits) makes the string longer, and Substring(0, 12) then cuts off its last
			// digit.
			string month = String.Format("{0,2:x}{1,2:x}{2,2:x}{3,2:x}{4,2:x}{5,2:x}", now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);

			// Tick count takes at least 8 hex digits and the counter at least 3, so the ID grows
			// once the counter passes 0xfff; the counter is read again here after Interlocked, so
			// two threads may both see the later value.
			string messageID = String.Format("<{0,8:x}{1}{2,3:x}{3,3:x}@{4}>", tickCount, month.Substring(0, 12), MessageCounter, MessageCounter * 2, hostName);
			// Width padding produces spaces, and a message ID must not contain any, so they are
			// turned into zeros.
			return messageID.Replace(' ', '0');
		}

		/// <summary>This method is used internally.</summary>
		/// This method generates the unique key.
		/// <param name="hostName">Host name.</param>
		public static string GenerateCramMD5Key(string hostName)
		{
			DateTime now = DateTime.Now;
			// Ticks is formatted with at least 3 hex digits but is never truncated, so this part
			// is usually much longer than the first three values.
			string millis = String.Format("{0,3:x}{1,3:x}{2,3:x}{3,3:x}", now.Minute, now.Second, now.Millisecond, now.Ticks);
			return String.Format("<INETSUITE-F{0}{1}{2}{3}{4}.{5}@{6}>", now.Year, now.Month, now.Day, now.Hour, now.Minute, millis, hostName);
		}

		/// <summary>This method is used internally.</summary>
		/// <param name="email">The Email address in non-ASCII format.</param>
		/// <returns>The Email address in ASCII format.</returns>
		public static string GetIdnEmail(string email)
		{
            // A null or an address with no '@' is passed back unchanged, not converted.
            int pos = (email == null) ? -1 : email.IndexOf('@');
            if (pos < 0)
            {
                return email;
            }
            // The local part and the domain are converted separately because the domain goes
            // through IDN ASCII encoding while the local part goes through text conversion.
            return IdnTranslator.GetAsciiText(email.Substring(0, pos)).ToString() + "@" + IdnTranslator.GetAscii(email.Substring(pos + 1));
        }
	}

	/// <summary>The exception that is thrown when the Clever Internet Suite component get any mail-related error.</summary>
	[Serializable]
	public class MailClientError : TcpClientError
	{
		/// <summary>Error message when secure password authentication method is not supported.</summary>
		public const string AuthMethodInvalid = "Unable to logon to the server using Secure Password Authentication";
		/// <summary>Error code when secure password authentication method is not supported.</summary>
		public const int AuthMethodInvalidCode = -400;

		/// <summary>Initializes a new instance of the class with a specified error message and error code.</summary>
		/// <param name="message">The message string.</param>
		/// <param name="errorCode">The error code.</param>
		protected MailClientError(string message, int errorCode) : base(message, errorCode)
		{
		}

		/// <summary>Initializes a new instance of the class with a specified error message, error code and a reference to the inner exception that is the cause of this exception.</summary>
		/// <param name="message">The message string.</param>
		/// <param name="errorCode">The error code.</param>
		/// <param name="exception">The inner exception reference.</param>
		protected MailClientError(string message, int errorCode, Exception exception) : base(message, errorCode, exception)
		{
		}
	} // MailClientError

	/// <summary>Contains implementation of functionality common for some clients.</summary>
	public abstract class CustomMail : TcpCommandClient, ISupportInitialize
	{
		private bool useSasl;
		private bool saslOnly;
		private MailMessage mailMessage;
		private int updateCount;

		/// <summary>Creates value to send in the response to the XOAUTH2 authorization challenge.</summary>
		/// <returns>The authorization token to send in response.</returns>
		protected string GetOAuthChallenge()
		{
			// XOAUTH2 payload: user and auth fields separated by the 0x01 control character and
			// ending with two of them, then Base64 encoded.
			return Encoder.EncodeToString("user=" + this.UserName 
				+ Convert.ToChar(1) + "auth=" + this.Authorization
				+ Convert.ToChar(1) + Convert.ToChar(1), EncodeMethod.Base64);
		}

		/// <summary>Assigns the new authorization access token to be used in XOAUTH2 authorization. Intended for internal use only.</summary>
		/// <param name="auth">The authorization access token.</param>
		protected override void SetAuthorization(string auth)
		{
			if (this.Authorization != auth)
			{
				// An access token switches on SASL automatically, except during BeginInit/EndInit,
				// where the loaded UseSasl value must be kept.
				if ((this.updateCount == 0) && !StringUtils.IsEmpty(auth))
				{
					this.UseSasl = true;
				}
				base.SetAuthorization(auth);
			}
		}

		/// <summary>Initializes a new instance of the CustomMail class.</summary>
		protected CustomMail() : base()
		{
			this.useSasl = false;
			this.saslOnly = false;
			this.mailMessage = null;
			this.updateCount = 0;
		}

		/// <summary>Specifies whether to use the SASL authorization mechanism instead of USER/PASS (LOGIN) if the server supports SASL.</summary>
		[DefaultValue(false)]
		public bool UseSasl
		{
			get { return this.useSasl; }
			set
			{
				if (this.useSasl != value)
				{
					this.useSasl = value;
					OnChanged(new PropertyChangedEventArgs("UseSasl"));
				}
			}
		}

		/// <summary>Specifies whether to use only the SASL authorization mechanism.</summary>
		[DefaultValue(false)]
		public bool SaslOnly
		{
			get { return this.saslOnly; }
			set
			{
				if (this.saslOnly != value)
				{
					this.saslOnly = value;
					OnChanged(new PropertyChangedEventArgs("SaslOnly"));
				}
			}
		}

		/// <summary>Provides access to the mail message being transferred to/from the Mail server.</summary>
		[DefaultValue((string)null)]
		public MailMessage MailMessage
		{
			get { return this.mailMessage; }
			set
			{
				if (!Object.ReferenceEquals(this.mailMessage, value))
				{
					this.mailMessage = value;
					OnChanged(new PropertyChangedEventArgs("MailMessage"));
				}
			}
		}

		/// <summary>This member implements <see>System.ComponentModel.ISupportInitialize.BeginInit</see>.</summary>
		public void BeginInit()
		{
			// Calls may nest; the counter keeps track of how deep they are.
			updateCount++;
		}
	
		/// <summary>This member implements <see>System.ComponentModel.ISupportInitialize.EndInit</see>.</summary>
		public void EndInit()
		{
			// The guard keeps an EndInit without a matching BeginInit from taking the counter
			// below zero.
			if (updateCount > 0)
			{
				updateCount--;
			}
			if (updateCount == 0)
			{
				// An empty property name tells listeners that any property may have changed after
				// the batch.
				OnChanged(new PropertyChangedEventArgs(String.Empty));
			}
		}
	} // CustomMail
} // Namespace
