using System;
using System.Globalization;
using System.Net;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The header fields of a mail message, with the character set, header encoding and line
	/// length that new fields are written with.
	/// </summary>
	public class MailHeaderFieldList : HeaderFieldList
	{
		public MailHeaderFieldList(string charSet, EncodeMethod encoding, int charsPerLine)
		{
			this.CharSet = charSet;
			this.Encoding = encoding;
			this.CharsPerLine = charsPerLine;
		}

		public string CharSet { get; }

		public EncodeMethod Encoding { get; }

		public int CharsPerLine { get; }
	}

	public class EmailAddressList
	{
		/// <summary>
		/// Splits "Name &lt;box@host&gt;" into its parts; text without angle brackets is taken
		/// as the address up to the first blank.
		/// </summary>
		public static void GetEmailAddressParts(string fullAddress, ref string displayName, ref string email)
		{
			string source = StringUtils.Trim(fullAddress);
			int open = source.IndexOf('<');
			int close = (open < 0) ? -1 : source.IndexOf('>', open + 1);
			if (close > open)
			{
				email = source.Substring(open + 1, close - open - 1).Trim();
				displayName = StringUtils.ExtractQuotedString(source.Substring(0, open), '"');
				return;
			}
			string[] words = StringUtils.ExtractWords(source, new char[] { ' ', '\t' });
			email = (words.Length > 0) ? words[0] : string.Empty;
			displayName = string.Empty;
		}
	}

	public sealed class DateUtils
	{
		private DateUtils()
		{
		}

		/// <summary>
		/// The RFC 5322 form, as "Mon, 14 Dec 2026 10:00:00 +0100".
		/// </summary>
		public static string DateTimeToMimeTime(DateTime date)
		{
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(date);
			string zone = string.Format(CultureInfo.InvariantCulture, "{0}{1:00}{2:00}",
				(offset < TimeSpan.Zero) ? "-" : "+", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
			return date.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + zone;
		}
	}

	public sealed class HostResolver
	{
		private HostResolver()
		{
		}

		public static string GetLocalHost()
		{
			return Dns.GetHostName();
		}
	}

	/// <summary>
	/// Turns internationalized names into their ASCII form.
	/// </summary>
	public sealed class IdnTranslator
	{
		private IdnTranslator()
		{
		}

		/// <summary>
		/// A domain name in its ASCII (Punycode) form.
		/// </summary>
		public static string GetAscii(string domain)
		{
			return new IdnMapping().GetAscii(domain);
		}

		/// <summary>
		/// Text of ASCII characters as it is; other text in the ASCII form of each of its
		/// dot-separated parts.
		/// </summary>
		public static string GetAsciiText(string text)
		{
			foreach (char ch in text)
			{
				if (ch > 0x7f)
				{
					return GetAscii(text);
				}
			}
			return text;
		}
	}
}
