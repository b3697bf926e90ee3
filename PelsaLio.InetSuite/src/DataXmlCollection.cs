using System;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Implements a collection of strings that treats the first lines 
	/// as XML encoding definition.
	/// </summary>
	public class DataXmlCollection : DataStringCollection
	{
		/// <summary>
		/// Joins lines from the first "&lt;?xml" through the first "?&gt;" after it, then reads the
		/// encoding= value up to a space, '?' or '&gt;'. For example, encoding="utf-8"?&gt; gives
		/// "utf-8".
		/// </summary>
		private static void SetXmlEncoding(DataStringCollection xml)
		{
			int startIndex = -1;
			int endIndex = -1;
			int i;
			string line;
			for (i = 0; i < xml.Count; i++)
			{
				line = xml[i];
				if (startIndex < 0 && line.IndexOf("<?xml") > -1)
					startIndex = i;
				if (startIndex > -1 && endIndex < 0 && line.IndexOf("?>") > -1)
				{
					endIndex = i;
					break;
				}
			}

			string sXml = string.Empty;
			// With "<?xml" present but no "?>", endIndex stays -1, nothing is joined and CharSet
			// is left alone.
			if (startIndex > -1)
				for (i = startIndex; i <= endIndex; i++)
					sXml += xml[i] + " ";

			string charSet = string.Empty;
			if (!StringUtils.IsEmpty(sXml))
			{
				int charSetStart = sXml.IndexOf("encoding=");
				if (charSetStart > -1 && charSetStart < sXml.IndexOf("?>"))
				{
					int index = sXml.IndexOfAny(new char[] {' ', '?', '>'}, charSetStart);
					if (index > -1)
					{
						charSet = sXml.Substring(charSetStart + "encoding=".Length, 
							index - charSetStart - "encoding=".Length);
						charSet = StringUtils.ExtractQuotedString(charSet, '\"');
					}
				}
			}
			// CharSet keeps its previous value when no encoding is found.
			if (!StringUtils.IsEmpty(charSet))
				xml.CharSet = charSet;
		}

		/// <summary>
		/// Adds strings or string fragments to the collection
		/// </summary>
		/// <param name="stream">Stream contains strings to add to the collection</param>
		/// <param name="count">Number of bytes to read from the stream</param>
		/// <param name="addToLastString">Whether the first string from the stream is combined with the last stream 
		/// in the collection or added as a separate string</param>
		/// <returns>Number of bytes read</returns>
		public override int LoadFromStream(Stream stream, long count, bool addToLastString)
		{
			int result = base.LoadFromStream (stream, count, addToLastString);
			// This rescans after every load, so a declaration split across loads is picked up once
			// it is complete.
			SetXmlEncoding(this);
			return result;
		}
	}
}
