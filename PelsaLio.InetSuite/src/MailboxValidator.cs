using PelsaLio.InetSuite.Sspi;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Performs mailbox validation. Connects to the email MX server and checks the mailbox.
    /// </summary>
    public class MailboxValidator : SmtpValidator
    {
        private string emailFrom;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailboxValidator"/> class.
        /// </summary>
        /// <param name="next">The next validator.</param>
        /// <param name="dns">The DNS query object.</param>
        /// <param name="client">The SMTP client object.</param>
        /// <param name="emailFrom">The sender email address.</param>
        public MailboxValidator(ValidatorBase next, DnsQuery dns, EmailValidatorClient client, string emailFrom):
            base(next, dns, client)
        {
            this.emailFrom = emailFrom;
        }

        /// <summary>
        /// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>
        /// A value indicating validation result.
        /// </returns>
        protected override EmailValidationResult ValidateServer(
			string emailToValidate, string server, ErrorList errors)
        {
            // Starts as Invalid and only rises as steps succeed. A connection followed by a failed
            // mailbox check still returns SmtpOk.
            EmailValidationResult resServer = EmailValidationResult.Invalid;
            try
            {
                Client.Server = server;
                Client.Open();
                resServer = EmailValidationResult.SmtpOk;

                Client.Hello();

                try
                {
                    // An EmailValidatorError from this call is not caught here. It escapes after
                    // Quit and Close have run.
                    Client.ValidateMailbox(emailFrom, emailToValidate);
                    resServer = EmailValidationResult.MailboxOk;
                }
                finally
                {
                    // QUIT is sent even when the mailbox check throws, and before the outer Close
                    // runs.
                    Client.Quit();
                }
            }
            catch (SspiError e)
            {
                errors.AddError(e.Message, e.ErrorCode);
            }
            catch (SocketError e)
            {
                errors.AddError(e.Message, e.ErrorCode);
            }
            finally
            {
                // Always closes the connection, so the client can be reused for the next server.
                Client.Close();
            }

            return resServer;
        }
    }
}
