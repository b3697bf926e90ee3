namespace PelsaLio.InetSuite
{
    /// <summary>
    /// The base object for all validator objects. Implements Chain of Responsibility (GoF) pattern.
    /// </summary>
    public abstract class ValidatorBase
    {
        /// <summary>
        /// Can be null; a null value marks the last validator in the chain.
        /// </summary>
        private ValidatorBase next;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidatorBase"/> class.
        /// </summary>
        /// <param name="next">The next validator to perform the validation.</param>
        protected ValidatorBase(ValidatorBase next)
        {
            this.next = next;
        }

        /// <summary>
        /// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>A value indicating the validation result.</returns>
        public EmailValidationResult Validate(string emailToValidate, ErrorList errors)
        {
            // Runs this step first; the next validator is reached only when this step did not
            // return Invalid, so an Invalid result stops the chain.
            EmailValidationResult res = ValidateEmail(emailToValidate, errors);

            // The next validator may be null; in that case the chain ends here and this step's
            // result is returned.
            if ((res != EmailValidationResult.Invalid) && (next != null))
            {
                EmailValidationResult nextRes = next.Validate(emailToValidate, errors);
                // A later step's result replaces this one only when it is not Invalid. If the next
                // step fails, the caller still gets this step's success value, for example
                // SyntaxOk rather than Invalid.
                if (nextRes != EmailValidationResult.Invalid)
                {
                    res = nextRes;
                }
            }

            return res;
        }

        /// <summary>
        /// Validates the specified email address.
        /// </summary>
        /// <param name="emailToValidate">The email address to validate.</param>
        /// <param name="errors">The object to report errors.</param>
        /// <returns>A value indicating the validation result.</returns>
        protected abstract EmailValidationResult ValidateEmail(string emailToValidate, ErrorList errors);
	}
}
