using PelsaLio.InetSuite.Sspi;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Performs SMTP validation. Connects to the email MX server.
	/// </summary>
    public class SmtpValidator : DomainValidator
	{
        private EmailValidatorClient client;

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpValidator"/> class.
		/// </summary>
		/// <param name="next">The next validator.</param>
		/// <param name="dns">The DNS query object.</param>
		/// <param name="client">The SMTP client object.</param>
        public SmtpValidator(ValidatorBase next, DnsQuery dns, EmailValidatorClient client) : base(next, dns)
		{
            this.client = client;
        }

        /// <summary>
        /// Gets the SMTP client.
        /// </summary>
        /// <value>The client.</value>
        public EmailValidatorClient Client
        {
            get { return client; }
        }

        /// <summary>
		/// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>A value indicating validation result.</returns>
        protected virtual EmailValidationResult ValidateServer(
			string emailToValidate, string server, ErrorList errors)
        {
            try
            {
                Client.Server = server;
                // Being able to open a connection is enough for SmtpOk; no mailbox check happens
                // here.
                Client.Open();
                return EmailValidationResult.SmtpOk;
            }
            catch (SspiError e)
            {
                errors.AddError(e.Message, e.ErrorCode);
                return EmailValidationResult.Invalid;
            }
            catch (SocketError e)
            {
                errors.AddError(e.Message, e.ErrorCode);
                return EmailValidationResult.Invalid;
            }
            finally
            {
                // Always closes the connection, even when Open throws, so the shared client is
                // ready for the next server.
                Client.Close();
            }
        }

        /// <summary>
        /// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>A value indicating validation result.</returns>
        protected override EmailValidationResult ValidateEmail(string emailToValidate, ErrorList errors)
        {
			// Runs the DNS lookup first; the server loop below depends on the MailServers it fills
			// in.
			EmailValidationResult res = base.ValidateEmail(emailToValidate, errors);
			if (res == EmailValidationResult.Invalid)
			{
				return res;
			}

			// Tries the servers in the order the lookup returned them and stops at the first one
			// that does not return Invalid. If every server fails, the errors from each attempt
			// stay in the list.
			foreach (MailServerInfo server in Dns.MailServers)
			{
				res = ValidateServer(emailToValidate, server.Name, errors);
				if (res != EmailValidationResult.Invalid)
				{
					return res;
				}
			}

            // This is reached when every server failed, and also when the list is empty.
            return EmailValidationResult.Invalid;
        }
	}
}
