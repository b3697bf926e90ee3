using System;
using System.IO;
using System.Text;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// It provides the most functionality for converting different data types
	/// </summary>
	public sealed class Translator
	{

		#region CONSTRUCTORS

		/// <summary>
		/// Nullifies the constructor
		/// </summary>
		private Translator()
			: base()
		{
		}

		#endregion

		#region METHODS

		#region GetBytes

		/// <summary>
		/// Converts a string to a byte array using the specified character set
		/// </summary>
		/// <param name="text">A string to convert</param>
		/// <param name="charSet">The specified character set</param>
		/// <returns>A byte array</returns>
		public static byte[] GetBytes(string text, string charSet)
		{
			if (!StringUtils.IsEmpty(charSet))
			{
				try
				{
					return Encoding.GetEncoding(charSet).GetBytes(text);
				}
				catch (NotSupportedException)
				{
					// nothing to do. Convert using the current
				}
				catch (ArgumentException)
				{
					// nothing to do. Convert using the current
				}
			}
			// An unknown or unsupported charset name falls back to the system default code page
			// without any error.
			return Encoding.Default.GetBytes(text);
		}

		/// <summary>
		/// Converts a string to a byte array using the current character set
		/// </summary>
		/// <param name="text">A string to convert</param>
		/// <returns>A byte array</returns>
		public static byte[] GetBytes(string text)
		{
			return Encoding.Default.GetBytes(text);
		}

		#endregion

		#region GetByteCount

		/// <summary>
		/// Calculates the number of bytes produced by encoding the characters in the specified string
		/// using the specified character set
		/// </summary>
		/// <param name="text">Contains the characters to encode</param>
		/// <param name="charSet">The specified character set</param>
		/// <returns> The number of bytes produced by encoding the specified characters.</returns>
		public static int GetByteCount(string text, string charSet)
		{
			if (!StringUtils.IsEmpty(charSet))
			{
				try
				{
					return Encoding.GetEncoding(charSet).GetByteCount(text);
				}
				catch (NotSupportedException)
				{
					// nothing to do. Convert using the current
				}
				catch (ArgumentException)
				{
					// nothing to do. Convert using the current
				}
			}
			return Encoding.Default.GetByteCount(text);
		}

		/// <summary>
		/// Calculates the number of bytes produced by encoding the characters in the specified string
		/// using the current character set
		/// </summary>
		/// <param name="text">Contains the characters to encode</param>
		/// <returns> The number of bytes produced by encoding the specified characters.</returns>
		public static int GetByteCount(string text)
		{
			return Encoding.Default.GetByteCount(text);
		}
		#endregion

		#region GetString

		/// <summary>
		/// Converts an array of bytes to a string using the specified character set
		/// </summary>
		/// <param name="bytes">To convert to a string</param>
		/// <param name="charSet">The specified character set</param>
		/// <returns>A string</returns>
		public static string GetString(byte[] bytes, string charSet)
		{
			// A null array counts as zero bytes, but GetString still receives the null and passes
			// it on to Encoding.GetString.
			int bytesCount = (bytes == null) ? 0 : bytes.Length;
			return GetString(bytes, 0, bytesCount, charSet);
		}
		
		/// <summary>
		/// Converts an array of bytes to a string using the current character set
		/// </summary>
		/// <param name="bytes">To convert to a string</param>
		/// <returns>A string</returns>
		public static string GetString(byte[] bytes)
		{
			int bytesCount = (bytes == null) ? 0 : bytes.Length;
			return GetString(bytes, 0, bytesCount);
		}

		/// <summary>
		/// Converts an array of bytes to a string using the specified character set 
		/// and starting position within the array of bytes
		/// </summary>
		/// <param name="bytes">To convert to a string</param>
		/// <param name="index">A start position</param>
		/// <param name="count">The number of bytes to convert</param>
		/// <param name="charSet">The specified character set</param>
		/// <returns>A string</returns>
		public static string GetString(byte[] bytes, int index, int count, string charSet)
		{
			return GetEncoding(charSet).GetString(bytes, index, count);
		}
		
		/// <summary>
		/// Converts an array of bytes to a string using the current character set 
		/// and starting position within the array of bytes
		/// </summary>
		/// <param name="bytes">To convert to a string</param>
		/// <param name="index">A start position</param>
		/// <param name="count">The number of bytes to convert</param>
		/// <returns>A string</returns>
		public static string GetString(byte[] bytes, int index, int count)
		{
			return Encoding.Default.GetString(bytes, index, count);
		}

		#endregion

		#region GetEncoding

		/// <summary>
		/// Returns instance of a correct Encoding for a specified string
		/// </summary>
		/// <param name="charSet">Char set for encoding</param>
		/// <returns>Requested encoding (in case of error the current)</returns>
		public static Encoding GetEncoding(string charSet)
		{
			// The bare catch turns any failure, not only an unknown name, into the default
			// encoding, so callers cannot tell that the fallback happened.
			if (!StringUtils.IsEmpty(charSet))
			{
				try
				{
					return Encoding.GetEncoding(charSet);
				}
				catch
				{
					// nothing to do. Convert using the current
				}
			}
			return Encoding.Default;
		}
		
		/// <summary>
		/// Returns instance of a correct Encoding for a specified code page
		/// </summary>
		/// <param name="codePage">Code page for encoding</param>
		/// <returns>Requested encoding (in case of error the current)</returns>
		public static Encoding GetEncoding(int codePage)
		{
			try
			{
				return Encoding.GetEncoding(codePage);
			}
			catch
			{
				// nothing to do. Convert using the current
			}
			return Encoding.Default;
		}

		#endregion

		#region IsUtf8

		/// <summary>
		/// Determines whether the contents of a specified stream are encoded with the 
		/// UTF-8 encoding
		/// </summary>
		/// <param name="stream">A stream to determine</param>
		/// <returns>
		/// Returns true if the stream contains non-ASCII bytes and is correctly encoded 
		/// with the UTF-8 encoding; otherwise false
		/// </returns>
		public static bool IsUtf8(Stream stream)
		{
			// The stream position is restored in all cases, so the check does not consume input.
			// The remaining length is cast to int, so streams larger than 2 GB cannot be handled
			// here.
			long position = stream.Position;
			try
			{
				int count = (int)(stream.Length - stream.Position);
				byte[] bytes = new byte[count];
				if (count > 0)
				{
					stream.Read(bytes, 0, count);
					return IsUtf8(bytes);
				}
				// An empty remainder counts as not UTF-8.
				return false;
			}
			finally
			{
				stream.Position = position;
			}
		}
		
		/// <summary>
		/// Determines whether the all bytes in a specified byte array are encoded with the 
		/// UTF-8 encoding
		/// </summary>
		/// <param name="bytes">A byte array to determine</param>
		/// <returns>
		/// Returns true if the array contains non-ASCII bytes and is correctly encoded 
		/// with the UTF-8 encoding; otherwise false
		/// </returns>
		public static bool IsUtf8(byte[] bytes)
		{
			// A null array throws here, because Length is read before anything else.
			return IsUtf8(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Determines whether count bytes starting from the specified position in a 
		/// specified byte array are encoded with the UTF-8 encoding
		/// </summary>
		/// <param name="bytes">A byte array to determine</param>
		/// <param name="index">A start position</param>
		/// <param name="count">A number of bytes to determine</param>
		/// <returns>
		/// Returns true if count bytes starting from the specified position in the array 
		/// contain non-ASCII bytes and are correctly encoded with the UTF-8 encoding; 
		/// otherwise false
		/// </returns>
		public static bool IsUtf8(byte[] bytes, int index, int count)
		{
			// A count that runs past the end of the array is clipped. For example, if Length is
			// 10, index is 6 and count is 8, then max becomes 4.
			int max = count;
			if (max + index > bytes.Length)
			{
				max = bytes.Length - index;
			}
			
			int i = 0;
			for (; i < max; i++)
			{
				// Pure ASCII returns false even though it is valid UTF-8, because only text with
				// non-ASCII bytes is reported as UTF-8.
				if (bytes[index + i] >= 0x80)
				{
					break;
				}
			}
			if (i != max)
			{
				while (i < max)
				{
					byte octet = bytes[index + i];
					if (octet >= 0 && octet <= 0x7f)
					{
						i++;
					}
					else if (octet >= 0xc2 && octet <= 0xdf)
					{
						if (i + 1 >= max || bytes[index + i + 1] < 0x80 || bytes[index + i + 1] > 0xbf)
						{
							break;
						}
						i += 2;
					}
					else if (octet == 0xe0)
					{
						// After 0xE0 the second byte must be 0xA0 or higher, which rejects
						// overlong three-byte forms. Surrogates from 0xED are still accepted by
						// the next branch.
						if (i + 2 >= max || bytes[index + i + 1] < 0xa0 || bytes[index + i + 1] > 0xbf ||
							bytes[index + i + 2] < 0x80 || bytes[index + i + 2] > 0xbf)
						{
							break;
						}
						i += 3;
					}
					else if (octet >= 0xe1 && octet <= 0xef)
					{
						if (i + 2 >= max || bytes[index + i + 1] < 0x80 || bytes[index + i + 1] > 0xbf ||
							bytes[index + i + 2] < 0x80 || bytes[index + i + 2] > 0xbf)
						{
							break;
						}
						i += 3;
					}
					else if (octet == 0xf0)
					{
						// After 0xF0 the second byte must be 0x90 or higher to reject overlong
						// forms. After 0xF4 it must be 0x8F or lower, which keeps code points at
						// or below U+10FFFF.
						if (i + 3 >= max || bytes[index + i + 1] < 0x90 || bytes[index + i + 1] > 0xbf ||
							bytes[index + i + 2] < 0x80 || bytes[index + i + 2] > 0xbf ||
							bytes[index + i + 3] < 0x80 || bytes[index + i + 3] > 0xbf)
						{
							break;
						}
						i += 4;
					}
					else if (octet >= 0xf1 && octet <= 0xf3)
					{
						if (i + 3 >= max || bytes[index + i + 1] < 0x80 || bytes[index + i + 1] > 0xbf ||
							bytes[index + i + 2] < 0x80 || bytes[index + i + 2] > 0xbf ||
							bytes[index + i + 3] < 0x80 || bytes[index + i + 3] > 0xbf)
						{
							break;
						}
						i += 4;
					}
					else if (octet == 0xf4)
					{
						if (i + 3 >= max || bytes[index + i + 1] < 0x80 || bytes[index + i + 1] > 0x8f ||
							bytes[index + i + 2] < 0x80 || bytes[index + i + 2] > 0xbf ||
							bytes[index + i + 3] < 0x80 || bytes[index + i + 3] > 0xbf)
						{
							break;
						}
						i += 4;
					}
					else
					{
						break;
					}
				}
			}
			else
			{
				return false;
			}
			// A sequence cut off at the end of the range stops the loop early, so i falls short of
			// max and the result is false.
			return (i == max);
		}

		#endregion

		#region GetCodePage

		/// <summary>
		/// Returns a code page for a specified char set name
		/// </summary>
		/// <param name="charSet">A char set name. If the name is invalid, the current code page is returned</param>
		/// <returns>The code page for a specified char set name</returns>
		public static int GetCodePage(string charSet)
		{
			// An unknown name gives the default code page, not an error value.
			return GetEncoding(charSet).CodePage;
		}

		/// <summary>
		/// Returns the encoding name for a specified code page
		/// </summary>
		/// <param name="codePage">A code page. If the code page is invalid, the current encoding name is returned</param>
		/// <returns>The encoding name for a specified code page</returns>
		public static string GetCharSet(int codePage)
		{
			// This returns the WebName, so the result can be used as input to GetCodePage.
			return GetEncoding(codePage).WebName;
		}

		#endregion

		#endregion

	}
}
