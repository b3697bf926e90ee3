namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Performs domain validation against the specified domain. Checks it via DNS service.
    /// </summary>
    public class DomainValidator : ValidatorBase
    {
        private DnsQuery dns;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainValidator"/> class.
        /// </summary>
        /// <param name="next">The next validator.</param>
        /// <param name="dns">The DNS query object.</param>
        public DomainValidator(ValidatorBase next, DnsQuery dns): base(next)
        {
            this.dns = dns;
        }

        /// <summary>
        /// Gets the DNS query.
        /// </summary>
        /// <value>The DNS.</value>
        public DnsQuery Dns
        {
            get { return dns; }
        }

        /// <summary>
        /// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>
        /// A value indicating validation result.
        /// </returns>
        protected override EmailValidationResult ValidateEmail(string emailToValidate, ErrorList errors)
        {
			try
			{
				// Looks up mail-exchange records for the address and fills dns.MailServers, which
				// later steps read.
				dns.ResolveMX(emailToValidate);
			}
			catch (SocketError e)
			{
                // Only SocketError is caught here and reported. Any other exception type passes up
                // to the caller.
                errors.AddError(e.Message, e.ErrorCode);
				return EmailValidationResult.Invalid;
			}

            // A lookup that succeeds but finds no mail servers is Invalid, and no error is
            // recorded.
            if (dns.MailServers.Count <= 0)
            {
                return EmailValidationResult.Invalid;
            }

            return EmailValidationResult.DomainOk;
        }
    }
}
