using System.Text.RegularExpressions;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Performs syntax validation against a regular expression pattern.
    /// </summary>
    public class SyntaxValidator : ValidatorBase
    {
        private string pattern;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxValidator"/> class.
        /// </summary>
        /// <param name="next">The next validator.</param>
        /// <param name="pattern">The regular expression pattern.</param>
        public SyntaxValidator(ValidatorBase next, string pattern): base(next)
        {
            this.pattern = pattern;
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
            // The regex is built again on every call. Matching ignores case.
            Regex rx = new Regex(pattern, RegexOptions.IgnoreCase);
            Match ma = rx.Match(emailToValidate);
            // The match has to start at index 0 and cover the whole string. A pattern that only
            // matches inside the text, or only a prefix of it, does not count as valid.
            if (!ma.Success || ma.Index != 0 || (ma.Length != emailToValidate.Length))
            {
                return EmailValidationResult.Invalid;
            }

            return EmailValidationResult.SyntaxOk;
        }
    }
}
