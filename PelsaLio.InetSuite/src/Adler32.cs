/*
 * Computes an Adler-32 checksum incrementally by packing two sums modulo 65521 into one value: the
 * byte sum in the low 16 bits and the sum of those sums in the high 16 bits, with Reset restoring
 * 1.
 */
using System;

namespace PelsaLio.InetSuite {

	public sealed class Adler32 : ICheckSum {

		private static readonly uint BASE = 65521;
		uint checksum;

		public long Value {
			get {
				return checksum;
			}			
		}

		public Adler32() {
			Reset();
		}

		public void Reset() {
			checksum = 1;
		}

		public void Update(int bval) {
			uint s1 = (checksum & 0xFFFF);
			uint s2 = (checksum >> 16);

			s1 = (uint)(s1 + (bval & 0xFF)) % BASE;
			s2 = (s1 + s2) % BASE;

			checksum = (s2 << 16) | s1;
		}

		public void Update(byte[] buffer) {
			Update(buffer, 0, buffer.Length);
		}

		public void Update(byte[] buf, int off, int len) {
			if (buf == null) {
				throw new ArgumentNullException("buf");
			}

			if (off < 0 || len < 0 || (off + len) > buf.Length) {
				throw new ArgumentOutOfRangeException();
			}

			uint s1 = checksum & 0xFFFF;
			uint s2 = checksum >> 16;

			// The modulo is deferred for blocks of up to 3800 bytes. Even from sums just under
			// 65521 with every byte 0xFF, s2 only reaches about 2.09 billion, which stays below
			// the uint limit.
			while (len > 0) {
				int n = 3800;
				if (n > len) {
					n = len;
				}
				len -= n;
				while (--n >= 0) {
					s1 = s1 + (uint)(buf[off++] & 0xFF);
					s2 = s2 + s1;
				}
				s1 %= BASE;
				s2 %= BASE;
			}

			checksum = (s2 << 16) | s1;
		}
	}
}
