using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// How far an address got through the validator chain; each step has its own value.
	/// </summary>
	public enum EmailValidationResult
	{
		Invalid,
		SyntaxOk,
		BlacklistOk,
		DomainOk,
		SmtpOk,
		MailboxOk
	}

	/// <summary>
	/// The last step of the validator chain that is to be run.
	/// </summary>
	public enum EmailValidationLevel
	{
		Syntax,
		Blacklist,
		Domain,
		Smtp,
		Mailbox
	}

	/// <summary>
	/// One error reported by a validator.
	/// </summary>
	public class ErrorItem
	{
		public ErrorItem(string message, int errorCode)
		{
			this.Message = message;
			this.ErrorCode = errorCode;
		}

		public string Message { get; }

		public int ErrorCode { get; }
	}

	/// <summary>
	/// The errors the validators report while an address is checked.
	/// </summary>
	public class ErrorList : List<ErrorItem>
	{
		public void AddError(string message, int errorCode)
		{
			Add(new ErrorItem(message, errorCode));
		}
	}
}
