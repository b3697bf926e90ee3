using System.Text;
using System.Collections;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A base class for DKIM message canonicalizers. See <see cref="DkimSimpleCanonicalizer"/>
	/// and <see cref="DkimRelaxedCanonicalizer"/> classes.
	/// </summary>
	public abstract class DkimCanonicalizer
	{
		/// <summary>
		/// A Carriage Return Line Feed (CRLF) character sequence.
		/// </summary>
		public const string CRLF = "\r\n";

		/// <summary>
		/// When overridden in a derived class, performs a canonicalization on a body line.
		/// </summary>
		/// <param name="line">The line to canonicalize.</param>
		/// <returns>The canonicalized line.</returns>
		protected abstract string GetBodyLine(string line);

		/// <summary>
		/// When overridden in a derived class, performs a canonicalization on a message header.
		/// </summary>
		/// <param name="fieldList">The header field list.</param>
		/// <param name="index">The item index within field list.</param>
		/// <returns>The canonicalized value of the requested field.</returns>
		protected abstract string GetHeaderValue(HeaderFieldList fieldList, int index);

		/// <summary>
		/// When overridden in a derived class, performs a canonicalization on a header name.
		/// </summary>
		/// <param name="name">The field name to canonicalize.</param>
		/// <returns>The canonicalized name.</returns>
		protected abstract string GetHeaderName(string name);

		/// <summary>
		/// Normalizes a message body before hashing.
		/// </summary>
		/// <param name="body">The body to normalize.</param>
		/// <returns>The normalized message body.</returns>
		protected string TrimTrailingLineBreaks(string body)
		{
			// Walks back from the end matching the body against CRLF in reverse, "\n" then "\r",
			// wrapping pos so any run of whole CRLF pairs is consumed.
			int pos = CRLF.Length;
			int count = (body == null) ? 0 : body.Length;
			
			int start = count;
			while (count > 0)
			{
				int compPos = pos - 1;
				if (CRLF[compPos] != body[count - 1])
				{
					break;
				}

				pos--;
				if (pos == 0)
				{
					pos = CRLF.Length;
				}

				count--;
			}

			// Restores one CRLF if at least one was stripped, so "a\r\n\r\n\r\n" (8 chars) becomes
			// "a\r\n" (3 chars); a body with no trailing CRLF stays as it is.
			if (start >= count + CRLF.Length)
			{
				count += CRLF.Length;
			}

			// A null body yields an empty string rather than failing in Substring.
			return (body == null) ? string.Empty : body.Substring(0, count);
		}

		/// <summary>
		/// Performs a canonicalization on a message body using a configured <see cref="CanonicalizationType" />.
		/// </summary>
		/// <param name="message">The message to canonicalize.</param>
		/// <returns>The canonicalized message.</returns>
		public virtual string CanonicalizeBody(IList message)
		{
			var list = new DkimHeaderFieldList();
			list.Parse(0, message);

			// HeaderEnd is taken as the index of the last header line; skipping one more line
			// drops the blank separator so the body starts after it.
			var headerEnd = list.HeaderEnd;
			if (headerEnd > 0)
			{
				headerEnd++;
			}

			var builder = new StringBuilder();
			var length = message.Count - headerEnd;

			for (var i = 0; i < length; i++)
			{
				var line = GetBodyLine((string)message[i + headerEnd]);
				// Every body line gets a CRLF even when canonicalization leaves it empty, so blank
				// lines inside the body are kept.
				if (line.Length != 0)
				{
					builder.Append(line);
				}

				builder.Append(CRLF);
			}
			
			var result = TrimTrailingLineBreaks(builder.ToString());

			// An empty or all-blank body canonicalizes to a single CRLF.
			if (StringUtils.IsEmpty(result))
			{
				result = CRLF;
			}

			return result;
		}

		/// <summary>
		/// Performs a canonicalization on a message using a configured <see cref="CanonicalizationType"/>.
		/// </summary>
		/// <param name="message">The message to canonicalize.</param>
		/// <param name="headerField">The message header.</param>
		/// <returns>The canonicalized message.</returns>
		public string CanonicalizeHeader(IList message, string headerField)
		{
			return CanonicalizeHeader(message, new string[] { headerField });
		}

		/// <summary>
		/// Performs a canonicalization on a message using a configured <see cref="CanonicalizationType"/>.
		/// </summary>
		/// <param name="message">The message to canonicalize.</param>
		/// <param name="headerFields">The message headers.</param>
		/// <returns>The canonicalized message.</returns>
		public virtual string CanonicalizeHeader(IList message, string[] headerFields)
		{
			var list = new DkimHeaderFieldList();
			list.Parse(0, message);

			var builder = new StringBuilder();

			// Resetting the field cursor means a name listed twice picks the next occurrence of
			// that field each time, not the same one again.
			list.ResetFieldIndex();

			// iterate through the whole list of required canonicalization-fields
			foreach (string field in headerFields)
			{
				var fieldIndex = list.NextFieldIndex(field);
				// Requested fields absent from the message contribute nothing to the output.
				if (fieldIndex > -1)
				{
					builder.Append(GetHeaderName(list.GetFieldName(fieldIndex)));
					builder.Append(':');
					builder.Append(GetHeaderValue(list, fieldIndex));
				}
			}

			return builder.ToString();
		}
	}
}
