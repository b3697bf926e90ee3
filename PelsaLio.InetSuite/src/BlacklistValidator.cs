using System.Collections;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Performs black list validation.
	/// </summary>
	public class BlacklistValidator : ValidatorBase
	{
        private Hashtable blackList;

		/// <summary>
		/// Initializes a new instance of the <see cref="BlacklistValidator"/> class.
		/// </summary>
		/// <param name="next">The next validator.</param>
		/// <param name="blackList">The black list of emails.</param>
		public BlacklistValidator(ValidatorBase next, Hashtable blackList) : base (next)
		{
            this.blackList = blackList;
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
            // When there is no list, every address passes this step.
            if (blackList == null)
            {
                return EmailValidationResult.BlacklistOk;
            }

            // The lookup is an exact key match on the whole address as given. Keys that differ in
            // case or surrounding spaces do not block the address.
            if (!blackList.ContainsKey(emailToValidate))
            {
                return EmailValidationResult.BlacklistOk;
            }
            else
            {
                // No error is added to the list, so the caller gets Invalid with no reason
                // recorded.
                return EmailValidationResult.Invalid;
            }
        }
	}
}
