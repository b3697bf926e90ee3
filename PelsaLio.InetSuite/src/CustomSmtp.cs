using System;
using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The SMTP commands of a client session. OpenSession says EHLO (HELO when EHLO is
	/// refused), starts TLS as UseTls asks, and logs in when a user name or access token is set.
	/// </summary>
	public abstract class CustomSmtp : CustomMail
	{
		private StringCollectionEx extensions = new StringCollectionEx();

		protected CustomSmtp()
		{
			this.Port = MailUtils.DefaultSmtpPort;
			this.HeloName = string.Empty;
			this.FailedRecipients = new FailedRecipientList();
		}

		protected override void ReadGreeting()
		{
			this.WaitResponse(string.Empty, 220);
		}

		protected override void OpenSession()
		{
			this.SendHello();
			if ((this.UseTls == ClientTlsMode.Explicit || this.UseTls == ClientTlsMode.Automatic) && !this.IsTls)
			{
				if (this.HasExtension("STARTTLS"))
				{
					this.SendCommand("STARTTLS", 220);
					this.StartTls();
					this.SendHello();
				}
				else if (this.UseTls == ClientTlsMode.Explicit)
				{
					throw new TcpCommandError("STARTTLS", "The server does not offer STARTTLS", -1);
				}
			}
			this.Authenticate();
		}

		protected override void CloseSession()
		{
			this.SendQuit();
		}

		private string GetHeloName()
		{
			return StringUtils.IsEmpty(this.HeloName) ? HostResolver.GetLocalHost() : this.HeloName;
		}

		private bool HasExtension(string name)
		{
			foreach (string line in this.extensions)
			{
				if ((line.Length > 4) && line.Substring(4).Trim().StartsWith(name, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The mechanisms the server lists on its AUTH line.
		/// </summary>
		private string GetAuthMechanisms()
		{
			foreach (string line in this.extensions)
			{
				string ext = (line.Length > 4) ? StringUtils.UpperCase(line.Substring(4).Trim()) : string.Empty;
				if (ext.StartsWith("AUTH ") || ext.StartsWith("AUTH="))
				{
					return " " + ext.Substring(5) + " ";
				}
			}
			return string.Empty;
		}

		private void SendHello()
		{
			try
			{
				this.SendCommand("EHLO " + this.GetHeloName(), 250);
				this.extensions = new StringCollectionEx();
				foreach (string line in this.Response)
				{
					this.extensions.Add(line);
				}
			}
			catch (TcpCommandError)
			{
				this.extensions = new StringCollectionEx();
				this.SendHelo();
			}
		}

		/// <summary>
		/// Logs in with the access token (XOAUTH2), or with the user name and password by
		/// CRAM-MD5 when the server offers it, else by LOGIN.
		/// </summary>
		private void Authenticate()
		{
			if (!StringUtils.IsEmpty(this.Authorization))
			{
				this.SendCommand("AUTH XOAUTH2 " + this.GetOAuthChallenge(), 235);
				return;
			}
			if (StringUtils.IsEmpty(this.UserName))
			{
				return;
			}
			if (this.GetAuthMechanisms().IndexOf(" CRAM-MD5 ", StringComparison.Ordinal) > -1)
			{
				this.SendCommand("AUTH CRAM-MD5", 334);
				string key = Encoder.Decode(this.Response[0].Substring(4), EncodeMethod.Base64);
				string hash = CryptUtils.HMAC_MD5(key, this.Password);
				this.SendCommand(Encoder.EncodeToString(this.UserName + " " + hash, EncodeMethod.Base64), 235);
				return;
			}
			this.SendCommand("AUTH LOGIN", 334);
			this.SendCommand(Encoder.EncodeToString(this.UserName, EncodeMethod.Base64), 334);
			this.SendCommand(Encoder.EncodeToString(this.Password, EncodeMethod.Base64), 235);
		}

		public void SendHelo()
		{
			this.SendCommand("HELO " + this.GetHeloName(), 250);
		}

		public void SendReset()
		{
			this.SendCommand("RSET", 250);
		}

		public void SendMailFrom(string email)
		{
			this.SendCommand("MAIL FROM:<" + MailUtils.GetIdnEmail(email) + ">", 250);
		}

		/// <summary>
		/// Sends every recipient; the refused ones go to FailedRecipients, and when none is
		/// accepted SmtpError lists them.
		/// </summary>
		public void SendRecipients(string[] recipients)
		{
			this.FailedRecipients.Clear();
			if ((recipients == null) || (recipients.Length == 0))
			{
				throw new SmtpError(SmtpError.RcptListInvalid, SmtpError.RcptListInvalidCode);
			}
			foreach (string recipient in recipients)
			{
				try
				{
					this.SendCommand("RCPT TO:<" + MailUtils.GetIdnEmail(recipient) + ">", 250, 251);
				}
				catch (TcpCommandError ex)
				{
					this.FailedRecipients.Add(new FailedRecipient(recipient, ex.Message, ex.ErrorCode));
				}
			}
			if (this.FailedRecipients.Count == recipients.Length)
			{
				throw new SmtpError(SmtpError.RecipientsFailed + ": " + this.FailedRecipients.ToString().Trim(),
					SmtpError.RecipientsFailedCode);
			}
		}

		public void SendQuit()
		{
			this.SendCommand("QUIT", 221);
		}

		[DefaultValue("")]
		public string HeloName { get; set; }

		[Browsable(false)]
		public FailedRecipientList FailedRecipients { get; }
	}
}
