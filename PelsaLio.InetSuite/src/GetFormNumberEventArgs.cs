using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// This class represents a GetFormNumberEventArgs entity that is
	/// passed to a <see cref="GetFormNumberEventHandler"/>.
	/// </summary>
	public class GetFormNumberEventArgs: EventArgs
	{
		private int formNumber;
		private HtmlParser parser;

		/// <summary>
		/// Creates a new instance of the GetFormNumberEventArgs class.
		/// </summary>
		public GetFormNumberEventArgs(HtmlParser parser)
		{
			this.parser = parser;
			// Zero is the default, which a handler may keep or replace.
			formNumber = 0;
		}

		/// <summary>
		/// Gets or sets the form number.
		/// </summary>
		public int FormNumber
		{
			// Handlers write here to pick a form from the parsed page; the raiser reads the value
			// after the event returns.
			set
			{
				formNumber = value;
			}
			get
			{
				return formNumber;
			}
		}

		/// <summary>
		/// Gets HtmlParser object.
		/// </summary>
		public HtmlParser Parser
		{
			get
			{
				return parser;
			}
		}
	}
}
