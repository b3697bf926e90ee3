using System.Collections.Specialized;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A list of strings that can also take its lines from a stream of raw bytes.
	/// </summary>
	public class StringCollectionEx : StringCollection
	{
		public string[] ToArray()
		{
			string[] result = new string[Count];
			CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Adds the lines from the stream's position to its end; see the other overload.
		/// </summary>
		public long AddTextStream(Stream stream, string charSet)
		{
			return AddTextStream(stream, true, -1, charSet);
		}

		/// <summary>
		/// Adds the lines of up to size bytes (all that is left when size is negative), each
		/// without its CRLF or LF. A last line with no line break is added too; when
		/// lastLineNeedsBreak is set, its byte count is returned so that the caller can keep it
		/// for the next read, otherwise 0.
		/// </summary>
		public long AddTextStream(Stream stream, bool lastLineNeedsBreak, long size, string charSet)
		{
			long left = stream.Length - stream.Position;
			if ((size < 0) || (size > left))
			{
				size = left;
			}
			byte[] buffer = new byte[size];
			int read = 0;
			while (read < size)
			{
				int count = stream.Read(buffer, read, (int)size - read);
				if (count <= 0)
				{
					break;
				}
				read += count;
			}

			int start = 0;
			for (int i = 0; i < read; i++)
			{
				if (buffer[i] == 10)
				{
					int end = ((i > start) && (buffer[i - 1] == 13)) ? i - 1 : i;
					Add(Translator.GetString(buffer, start, end - start, charSet));
					start = i + 1;
				}
			}
			if (start < read)
			{
				Add(Translator.GetString(buffer, start, read - start, charSet));
				return lastLineNeedsBreak ? read - start : 0;
			}
			return 0;
		}
	}
}
