/*
 * Reads and writes 32-bit integers on a stream with the most significant byte first; the class has
 * only static members, and its private constructor stops instances.
 */
using System.IO;
using System.Net.Sockets;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides utility static methods and properties for working with EPP protocol.
	/// </summary>
	public sealed class EppUtils
	{
		public const int DefaultEppPort = 700;

		private EppUtils()
		{
		}

		public static int ReadInt32(Stream stream)
		{
			byte[] b = new byte[4];
			int offset = 0;
			while (offset < 4)
			{
				int read = stream.Read(b, offset, 4 - offset);
				// A zero or negative read ends the loop early, so a stream that closes before four
				// bytes leaves the rest of the buffer zero.
				if (read <= 0) break;
				offset += read;
			}

			// For example, bytes 00 00 01 02 give 258.
			return (b[3] & 0xFF) | (b[2] << 8) | (b[1] << 16) | (b[0] << 24);
		}

		public static void WriteInt32(Stream stream, int value)
		{
			byte[] b = new byte[4];
			b[3] = (byte) value;
			b[2] = (byte) (value >> 8);
			b[1] = (byte) (value >> 16);
			b[0] = (byte) (value >> 24);

			stream.Write(b, 0, 4);
		}

		public static void WriteInt32(Stream stream, long value)
		{
			// The cast keeps only the low 32 bits, so larger values are cut.
			WriteInt32(stream, (int) value);
		}
	}
}
