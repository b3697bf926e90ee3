using System;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Contains information required to create new email validator
    /// </summary>
    public class CreateValidatorEventArgs : EventArgs
    {
        private string emailToValidate;
        private EmailValidationLevel validationLevel;
        private ValidatorBase validator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateValidatorEventArgs"/> class.
        /// </summary>
        /// <param name="emailToValidate">the email address to be validated.</param>
        /// <param name="validationLevel">the validation level.</param>
        public CreateValidatorEventArgs(string emailToValidate, EmailValidationLevel validationLevel)
		{
            this.emailToValidate = emailToValidate;
            this.validationLevel = validationLevel;
		}

        /// <summary>
        /// Gets email to be validated.
        /// </summary>
        /// <value>The email to validate.</value>
        public string EmailToValidate
        {
            get { return emailToValidate; }
        }

        /// <summary>
        /// Gets the validation level.
        /// </summary>
        /// <value>The validation level.</value>
        public EmailValidationLevel ValidationLevel
        {
            get { return validationLevel; }
        }

		/// <summary>
		/// Gets or sets the new validator.
		/// </summary>
		/// <value>The new validator.</value>
		public ValidatorBase Validator
        {
            get { return validator; }
            // An event handler sets this property to supply its own validator. It stays null when
            // no handler sets it.
            set { validator = value; }
        }
    }
}
