using System;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides utilities for mail and file transfer components.
	/// </summary>
	public class MCUtils
	{
		/// <summary>
		/// Specifies the default port number for the POP3 server.
		/// </summary>
		public const int DefaultPop3Port = 110;
		/// <summary>
		/// Specifies the default port number for the SMTP server.
		/// </summary>
		public const int DefaultSmtpPort = 25;
		/// <summary>
		/// Specifies the default string for the mail agent field.
		/// </summary>
		public const string DefaultMailAgent = "Contoso Internet Suite v 6.1";

        /// <summary>
        /// Shared by all threads. It is only incremented through Interlocked.
        /// </summary>
        private static int MessageCounter;        

		/// <summary>
		/// Generates new unique message ID.
		/// </summary>
		public static string GenerateMessageID()
		{
			// The increment is atomic, but the later reads of MessageCounter are not. A concurrent
			// call may bump it again before those reads, so two IDs can end up with the same
			// counter part.
			Interlocked.Increment(ref MessageCounter);
			DateTime date = DateTime.Now;
			// Each field is padded to at least two hex digits. For example, month 3 and day 14
			// give "030e" after the spaces are replaced.
			string ticks = string.Format("{0,2:x}{1,2:x}{2,2:x}{3,2:x}{4,2:x}{5,2:x}", 
				date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
			// Substring(0, 12) keeps the month through second fields. Milliseconds need three
			// digits, so "{5,2:x}" always spills past the cut and is dropped. Padding spaces
			// inside the ID are turned into zeros.
			return string.Format("<{0,8:x}{1}{2,3:x}{3,3:x}@{4}>", 
				Environment.TickCount, ticks.Substring(0, 12), MessageCounter, MessageCounter*2, Dns.GetHostName()).Replace(' ', '0');
		}

		/// <summary>
		/// Generates a new key for CRAM-MD5 authentication.
		/// </summary>
		public static string GenerateCramMD5Key()
		{
			DateTime dt = DateTime.Now;
			// Ticks formatted as hex are much longer than 3 digits. The width only pads small
			// values and never truncates them.
			string ticks = string.Format("{0,3:x}{1,3:x}{2,3:x}{3,3:x}",
				dt.Minute, dt.Second, dt.Millisecond, dt.Ticks);
			// The date parts are decimal with no padding, so different dates can produce the same
			// digit run. For example, month 1 day 12 and month 11 day 2 both read "112".
			return string.Format("<INETSUITE-F{0}{1}{2}{3}{4}.{5}@{6}>",
				dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, ticks, Dns.GetHostName());
		}

	}
}
