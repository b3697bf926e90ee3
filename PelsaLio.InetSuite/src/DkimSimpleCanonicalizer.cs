/*
 * Implements simple DKIM canonicalization, which leaves body lines and header names unchanged.
 */
using System.Text;

namespace PelsaLio.InetSuite
{
	public class DkimSimpleCanonicalizer : DkimCanonicalizer
	{
		protected override string GetBodyLine(string line)
		{
			return line;
		}

		/// <summary>
		/// Returns the text after the name and colon, then each following line that starts with a
		/// tab or space, ending every line with CRLF. It stops at the first empty or unindented
		/// line.
		/// </summary>
		protected override string GetHeaderValue(HeaderFieldList fieldList, int index)
		{
			if ((index > -1) && (index < fieldList.FieldList.Count))
			{
				var fieldStart = fieldList.GetFieldStart(index);
				var builder = new StringBuilder();

				var line = (string)fieldList.Source[fieldStart];
				builder.Append(line.Substring(fieldList.FieldList[index].Name.Length + 1));

				builder.Append(CRLF);

				for (var i = fieldStart + 1; i < fieldList.Source.Count; i++)
				{
					line = (string)fieldList.Source[i];

					if (StringUtils.IsEmpty(line))
					{
						break;
					}

					if ((line[0] != '\x0009') && (line[0] != '\x0020'))
					{
						break;
					}

					builder.Append(line);
					builder.Append(CRLF);
				}

				return builder.ToString();
			}

			return string.Empty;
		}

		protected override string GetHeaderName(string name)
		{
			return name;
		}
	}
}
