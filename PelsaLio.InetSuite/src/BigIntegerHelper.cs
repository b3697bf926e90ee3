/*
 * Big-endian byte-array helpers that add, strip or pad leading zero bytes, moving values between
 * BouncyCastle's signed encoding and fixed-length unsigned arrays, plus modular exponentiation and
 * hex/decimal conversion.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Math;

namespace PelsaLio.InetSuite {
	public class BigIntegerHelper {
		public static byte[] AlignIntegerLength(byte[] data, int requiredLength) {
			if (data == null)
				return data;

			// Shorter input loses all leading zeros and is right-aligned in zeros, so 01 padded to
			// 3 gives 00 00 01. Longer input loses at most one leading zero.
			if (data.Length < requiredLength) {
				byte[] folded = UnfoldBytesWithZero(data);

				int appendingLength = requiredLength - folded.Length;
				byte[] result = Enumerable.Repeat((byte)0, requiredLength).ToArray();
				Array.Copy(folded, 0, result, appendingLength, folded.Length);

				return result;
			}

			if (data[0] == 0) {
				return data.Skip(1).Take(data.Length - 1).ToArray();
			}

			return data;
		}

		public static int GetAlignedIntegerLength(byte[] data) {
			if (data == null)
				return 0;

			var result = data.Length;
			if (data.Length > 0 && data[0] == 0) {
				result--;
			}

			return result;
		}

		public static byte[] FoldBytesWithZero(byte[] value) {
			if (value == null || value.Length < 1)
				return value;

			var result = new byte[value.Length + 1];
			result[0] = 0;
			Array.Copy(value, 0, result, 1, value.Length);
			return result;
		}

		public static byte[] UnfoldBytesWithZero(byte[] value) {
			if (value == null || value.Length < 1)
				return value;

			return value.SkipWhile(b => b == 0).ToArray();
		}

		public static byte[] PowMod(byte[] value, byte[] exponent, byte[] modulus) {
			// Each length plus one forces padding with a leading zero, so FF reads as 255, not -1.
			// The final call drops the sign byte, so a zero result comes back empty.
			var e = new BigInteger(
				AlignIntegerLength(exponent, exponent.Length + 1));

			var m = new BigInteger(
				AlignIntegerLength(modulus, modulus.Length + 1));

			var data = new BigInteger(
				AlignIntegerLength(value, value.Length + 1));

			var b = data.ModPow(e, m).ToByteArray();

			return AlignIntegerLength(b, b.Length);
		}

		public static string HexToIntStr(string value) {
			return new BigInteger(value, 16).ToString();
		}

		public static string IntStrToHex(string value) {
			string result = new BigInteger(value).ToString(16);
			if (result == null) {
				result = "";
			}

			result = StringUtils.LowerCase(result);
			// Pads hex to a multiple of four digits: 256 gives 100, which becomes 0100.
			if ((result.Length % 2) > 0) {
				result = "0" + result;
			}

			if ((result.Length % 4) > 0) {
				result = "00" + result;
			}

			return result;
		}
	}
}
