/*
 * Exception thrown by the email validator client; ValidateMailbox raises it with EmailInvalid when
 * no usable address remains.
 */
using System;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Fires when the EmailValidator fails
    /// </summary>
    [Serializable]
    public class EmailValidatorError: Exception
    {
        public EmailValidatorError(String message) : base(message)
        {
		}

		public EmailValidatorError(String message, Exception exception) 
			: base(message, exception)
		{
        }

        /// <summary>
        /// Message used when both the sender and the address to validate are empty.
        /// </summary>
        public const string EmailInvalid = "Email must not be empty";
    }
}
