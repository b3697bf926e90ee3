using System.IO;

namespace PelsaLio.InetSuite
{
	public sealed class StreamUtils
	{
		private StreamUtils()
		{
		}

		/// <summary>
		/// Copies size bytes from the source's position, or what is left when fewer remain. A size
		/// of 0 or less copies the whole source from its start.
		/// </summary>
		public static long Copy(Stream source, Stream destination, long size)
		{
			if (size <= 0)
			{
				source.Position = 0;
				size = source.Length;
			}
			byte[] buffer = new byte[8192];
			long copied = 0;
			while (copied < size)
			{
				int count = source.Read(buffer, 0, (int)System.Math.Min(buffer.Length, size - copied));
				if (count <= 0)
				{
					break;
				}
				destination.Write(buffer, 0, count);
				copied += count;
			}
			return copied;
		}
	}
}
