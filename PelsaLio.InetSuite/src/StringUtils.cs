using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// String helpers shared by the suite; null is treated as an empty string throughout.
	/// </summary>
	public sealed class StringUtils
	{
		private StringUtils()
		{
		}

		public static bool IsEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static string Trim(string value)
		{
			return (value == null) ? string.Empty : value.Trim();
		}

		public static string LowerCase(string value)
		{
			return (value == null) ? string.Empty : value.ToLower(CultureInfo.InvariantCulture);
		}

		public static string UpperCase(string value)
		{
			return (value == null) ? string.Empty : value.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts a decimal number; anything that is not one gives the default value.
		/// </summary>
		public static int StrToIntDef(string value, int defaultValue)
		{
			int result;
			if (int.TryParse(Trim(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// Splits the text at any of the delimiters; empty words are dropped.
		/// </summary>
		public static string[] ExtractWords(string source, char[] delimiters)
		{
			if (IsEmpty(source))
			{
				return new string[0];
			}
			return source.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Splits the text at white space, keeping a part in double quotes as one word without
		/// its quotes.
		/// </summary>
		public static string[] ExtractQuotedWords(string source)
		{
			StringCollectionEx words = new StringCollectionEx();
			StringBuilder word = new StringBuilder();
			bool inQuotes = false;
			bool hasWord = false;
			foreach (char ch in (source ?? string.Empty))
			{
				if (ch == '"')
				{
					inQuotes = !inQuotes;
					hasWord = true;
				}
				else if (!inQuotes && char.IsWhiteSpace(ch))
				{
					if (hasWord)
					{
						words.Add(word.ToString());
						word.Length = 0;
						hasWord = false;
					}
				}
				else
				{
					word.Append(ch);
					hasWord = true;
				}
			}
			if (hasWord)
			{
				words.Add(word.ToString());
			}
			return words.ToArray();
		}

		public static string ExtractQuotedString(string source, char quote)
		{
			return ExtractQuotedString(source, quote, quote);
		}

		/// <summary>
		/// Returns the text between the opening and the closing character when the text starts
		/// with the opening one; otherwise the text as it is.
		/// </summary>
		public static string ExtractQuotedString(string source, char openQuote, char closeQuote)
		{
			string value = Trim(source);
			if ((value.Length > 0) && (value[0] == openQuote))
			{
				int end = value.IndexOf(closeQuote, 1);
				return (end < 0) ? value.Substring(1) : value.Substring(1, end - 1);
			}
			return value;
		}

		public static string GetQuotedString(string value)
		{
			return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Joins the lines with CRLF between them; GetStringArray splits them again.
		/// </summary>
		public static string GetStringsAsString(IList lines)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < lines.Count; i++)
			{
				if (i > 0)
				{
					result.Append("\r\n");
				}
				result.Append((string)lines[i]);
			}
			return result.ToString();
		}

		public static string[] GetStringArray(string source)
		{
			if (IsEmpty(source))
			{
				return new string[0];
			}
			return source.Split(new string[] { "\r\n" }, StringSplitOptions.None);
		}
	}
}
