using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The message a mail client works on. The MIME engine that would fill it is not part of
	/// this build (README).
	/// </summary>
	public class MailMessage : Component
	{
	}
}
