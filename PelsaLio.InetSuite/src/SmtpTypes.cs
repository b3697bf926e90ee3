/*
 * Types for the SMTP server side: session state bits, the answers a handler gives to MAIL FROM,
 * RCPT TO and message data, the SASL mechanisms offered with AUTH, and the event handler
 * signatures.
 */
using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The state of an SMTP session; each state is its own bit.
	/// </summary>
	[Flags]
	public enum SmtpConnectionState
	{
		/// <summary>
		/// The values are distinct bits, so states combine with |; for example, Connect | Helo is
		/// 0x03.
		/// </summary>
		Connect = 0x01,
		Helo = 0x02,
		Mail = 0x04,
		Rcpt = 0x08,
		Data = 0x10
	}

	public enum SmtpMailFromAction
	{
		Accept,
		Reject
	}

	public enum SmtpRcptToAction
	{
		AddressOk,
		Forward,
		NotForward,
		RelayDenied,
		TooManyAddresses,
		Disabled,
		BadAddress
	}

	public enum SmtpMailDataAction
	{
		Ok,
		MailBoxFull,
		SystemFull,
		ProcessingError,
		TransactionFailed
	}

	/// <summary>
	/// The SASL mechanisms a server offers with AUTH.
	/// </summary>
	[Flags]
	public enum ServerSaslFlags
	{
		/// <summary>
		/// None (0) offers no mechanism; combined values such as UseLogin | UseCramMD5 (0x03) offer
		/// several.
		/// </summary>
		None = 0x00,
		UseLogin = 0x01,
		UseCramMD5 = 0x02,
		UseNTLM = 0x04
	}

	/// <summary>
	/// Receives the connection, the command word and its parsed parameters.
	/// </summary>
	public delegate void SmtpCommandHandler(SmtpCommandConnection connection, string command, TcpCommandParams parameters);
	public delegate void SmtpConnectionEventHandler(object sender, SmtpConnectionEventArgs e);
	public delegate void SmtpAuthenticateEventHandler(object sender, SmtpAuthenticateEventArgs e);
	public delegate void SmtpMailFromEventHandler(object sender, SmtpMailFromEventArgs e);
	public delegate void SmtpRecipientToEventHandler(object sender, SmtpRecipientToEventArgs e);
	public delegate void SmtpMessageReceivedEventHandler(object sender, SmtpMessageReceivedEventArgs e);
	public delegate void SmtpMessageDeliveredEventHandler(object sender, SmtpMessageDeliveredEventArgs e);
	public delegate void SmtpCreateUserAccountEventHandler(object sender, SmtpCreateUserAccountEventArgs e);
}
