using System.ComponentModel;
using System.Drawing;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// An SMTP client: Open connects, greets the server and logs in; Close says QUIT.
	/// </summary>
	[ToolboxBitmap(typeof(Smtp), "Resources.Smtp.bmp")]
	public class Smtp : CustomSmtp
	{
	}
}
