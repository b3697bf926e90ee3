/*
 * Computes MD5 and HMAC-MD5 digests of ASCII-encoded strings and returns them as lowercase hex.
 * Each public method encodes its input as ASCII, hashes it with MD5CryptoServiceProvider and
 * passes the digest bytes through ToHex.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// This class contains the different crypto helper functions used by the suite.
	/// </summary>
	public sealed class CryptUtils
	{
		/// <summary>
		/// The private constructor keeps the class from being created, so only its static members
		/// are used.
		/// </summary>
		private CryptUtils()
		{
		}

		private static string ToHex(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				sb.Append(string.Format("{0,2:x}", data[i]));
			}
			// The "{0,2:x}" format pads with a space, so byte 0x0a becomes " a"; this Replace
			// turns it into "0a".
			return sb.ToString().Replace(' ', '0');
		}

		private static byte[] MD5(byte[] value)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			return md5.ComputeHash(value);					
		}

		/// <summary>
		/// Returns hexadecimal-encoded MD5 digest for the given ASCII-encoded string.
		/// </summary>
		public static string MD5(string value)
		{
			return ToHex(MD5(Encoding.ASCII.GetBytes(value)));
		}

		/// <summary>
		/// Returns hexadecimal-encoded HMAC-MD5 digest for the given text and key.
		/// </summary>
		public static string HMAC_MD5(string text, string key)
		{
			const int length64 = 64;
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] keyBytes = Encoding.ASCII.GetBytes(key);
			byte[] buffer = Encoding.ASCII.GetBytes(text);

			byte[] key0 = new byte[length64];
			// A key longer than the 64-byte block is replaced by its 16-byte MD5 hash. A shorter
			// key is left zero-padded, because key0 starts as all zeros.
			if (keyBytes.Length > length64)
			{
				Array.Copy(md5.ComputeHash(keyBytes), 0, key0, 0, 16);
			}
			else
			{
				Array.Copy(keyBytes, 0, key0, 0, keyBytes.Length);
			}

			byte[] key1 = new byte[length64];
			for (int i = 0; i < key1.Length; i++)
			{
				// Inner pad: each key byte is XORed with 0x36. The outer pad below uses 0x5C.
				key1[i] = (byte) (key0[i] ^ 0x36);
			}

			byte[] key2 = new byte[length64];
			for (int i = 0; i < key2.Length; i++)
			{
				key2[i] = (byte) (key0[i] ^ 0x5C);
			}

			// Inner digest is MD5(key1 + text), and the result is MD5(key2 + inner digest), giving
			// 32 hex characters.
			byte[] encodedText = new byte[length64 + buffer.Length];
			Array.Copy(key1, 0, encodedText, 0, length64);
			Array.Copy(buffer, 0, encodedText, length64, (buffer.Length));

			byte[] hash = md5.ComputeHash(encodedText);

			byte[] encodedText2 = new byte[length64 + hash.Length];
			Array.Copy(key2, 0, encodedText2, 0, length64);
			Array.Copy(hash, 0, encodedText2, length64, (hash.Length));

			return ToHex(md5.ComputeHash(encodedText2));
		}
	}
}
