/*
 * Implements relaxed DKIM canonicalization. Header names are trimmed and lowercased, and folded
 * header lines are joined. Header values and body lines have each whitespace run collapsed to one
 * space, with trailing whitespace dropped.
 */
using System.Text;

namespace PelsaLio.InetSuite
{
	public class DkimRelaxedCanonicalizer : DkimCanonicalizer
	{
		/// <summary>
		/// Moves next past spaces, tabs, CR and LF, stopping at the first other character or at the
		/// end. Returns whether it skipped anything.
		/// </summary>
		private bool SkipWhiteSpace(string source, ref int next)
		{
			var result = false;
			while (next < source.Length)
			{
				if ("\x0020\x0009\x000d\x000a".IndexOf(source[next]) <= -1)
				{
					break;
				}

				result = true;
				next++;
			}

			return result;
		}

		private string ReduceWhiteSpace(string text)
		{
			if (StringUtils.IsEmpty(text))
			{
				return string.Empty;
			}

			var result = new StringBuilder();
			
			for (var i = 0; i < text.Length; i++)
			{
				// SkipWhiteSpace advances i itself. A run becomes one space only when text follows
				// it, so "a \t b  " yields "a b".
				var escaped = SkipWhiteSpace(text, ref i);
				if (escaped && i < text.Length)
				{
					result.Append(' ');
				}
				if (i >= text.Length)
				{
					break;
				}
				result.Append(text[i]);
			}

			return result.ToString();
		}

		protected override string GetBodyLine(string line)
		{
			return ReduceWhiteSpace(line);
		}

		protected override string GetHeaderValue(HeaderFieldList fieldList, int index)
		{
			if ((index > -1) && (index < fieldList.FieldList.Count))
			{
				var foldingDetected = false;

				var fieldStart = fieldList.GetFieldStart(index);
				var builder = new StringBuilder();

				var line = (string)fieldList.Source[fieldStart];
				// Name.Length + 1 skips the field name and its colon.
				builder.Append(line.Substring(fieldList.FieldList[index].Name.Length + 1));

				for (var i = fieldStart + 1; i < fieldList.Source.Count; i++)
				{
					line = (string)fieldList.Source[i];

					if (StringUtils.IsEmpty(line))
					{
						break;
					}

					// Only lines starting with a tab or space continue the field. They are
					// appended with no separator, so their own leading whitespace keeps words
					// apart.
					if ((line[0] != '\x0009') && (line[0] != '\x0020'))
					{
						break;
					}

					builder.Append(line);
					foldingDetected = true;
				}

				if (foldingDetected)
				{
					return ReduceWhiteSpace(StringUtils.Trim(builder.ToString()).Replace(CRLF, string.Empty)) + CRLF;
				}

				return ReduceWhiteSpace(StringUtils.Trim(builder.ToString())) + CRLF;
			}

			return string.Empty;
		}

		protected override string GetHeaderName(string name)
		{
			return StringUtils.LowerCase(StringUtils.Trim(name));
		}
	}
}
