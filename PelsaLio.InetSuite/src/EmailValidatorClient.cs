using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A helper SMTP client to validate emails.
	/// </summary>
	[DesignTimeVisible(false)]
	[ToolboxItem(false)]
	public class EmailValidatorClient : CustomSmtp
	{
		/// <summary>
		/// Sends open session command.
		/// </summary>
		protected override void OpenSession()
		{
		}

		/// <summary>
		/// Sends termination session command.
		/// </summary>
		protected override void CloseSession()
		{
		}

		/// <summary>
		/// Validates the mailbox.
		/// </summary>
		/// <param name="emailFrom">The email address to be used as sender.</param>
		/// <param name="emailToValidate">The email to validate.</param>
		public void ValidateMailbox(string emailFrom, string emailToValidate)
		{
			// Resets the session state first, so an earlier command does not affect this check.
			SendReset();
            // When no sender is set, the address being checked is also used as the sender.
            string localEmail = StringUtils.IsEmpty(emailFrom) ? emailToValidate : emailFrom;
			if (StringUtils.IsEmpty(localEmail))
			{
                // Thrown only when the sender and the address being checked are both empty.
                throw new EmailValidatorError(EmailValidatorError.EmailInvalid);
			}

			SendMailFrom(localEmail);
			SendRecipients(new string[] {emailToValidate});
		}

		/// <summary>
		/// Sends HELLO command.
		/// </summary>
		public void Hello()
		{
			SendHelo();
		}

		/// <summary>
		/// Sends QUIT command.
		/// </summary>
		public void Quit()
		{
			SendQuit();
		}
	}
}
