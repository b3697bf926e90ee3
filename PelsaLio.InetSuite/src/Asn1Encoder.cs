/*
 * Converts .NET RSAParameters to and from DER through BouncyCastle in three layouts. The first is
 * the PKCS#1 RSAPrivateKey sequence of a version and eight integers. The second is the PKCS#1
 * RSAPublicKey sequence of modulus and exponent. The third is a SubjectPublicKeyInfo that wraps
 * the second in a bit string behind the rsaEncryption identifier. Encoders build a DerSequence and
 * serialize it into a memory buffer. Decoders cast each element to its expected type, so any other
 * structure throws InvalidCastException, and then use BigIntegerHelper to trim sign bytes and pad
 * arrays to lengths derived from the modulus.
 */
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;

namespace PelsaLio.InetSuite {

	public sealed class Asn1Encoder {

		public static byte[] EncodeRsaPrivateKey(RSAParameters rsaParams) {
			DerInteger versionNumber = new DerInteger(0);
			// Each value is taken as an unsigned magnitude; DER adds a zero sign byte only where
			// the high bit is set.
			DerInteger modulus = new DerInteger(new BigInteger(1, rsaParams.Modulus));
			DerInteger pubExp = new DerInteger(new BigInteger(1, rsaParams.Exponent));
			DerInteger privExp = new DerInteger(new BigInteger(1, rsaParams.D));
			DerInteger p1 = new DerInteger(new BigInteger(1, rsaParams.P));
			DerInteger p2 = new DerInteger(new BigInteger(1, rsaParams.Q));
			DerInteger e1 = new DerInteger(new BigInteger(1, rsaParams.DP));
			DerInteger e2 = new DerInteger(new BigInteger(1, rsaParams.DQ));
			DerInteger c = new DerInteger(new BigInteger(1, rsaParams.InverseQ));

			DerSequence asn = new DerSequence(
				versionNumber,
				modulus,
				pubExp,
				privExp,
				p1,
				p2,
				e1,
				e2,
				c);

			MemoryStream buffer = new MemoryStream();

			using (Asn1OutputStream derEncoded = new Asn1OutputStream(buffer)) {
				derEncoded.WriteObject(asn);
				// The buffer is copied out while the writer is still open, after WriteObject has
				// put the whole sequence into it.
				return buffer.ToArray();
			}
		}

		public static byte[] EncodeRsaPublicKey(RSAParameters rsaParams) {
			DerInteger modulus = new DerInteger(new BigInteger(1, rsaParams.Modulus));
			DerInteger pubExp = new DerInteger(new BigInteger(1, rsaParams.Exponent));

			DerSequence asn = new DerSequence(modulus, pubExp);

			MemoryStream buffer = new MemoryStream();

			using (Asn1OutputStream derEncoded = new Asn1OutputStream(buffer)) {
				derEncoded.WriteObject(asn);
				return buffer.ToArray();
			}
		}

		public static byte[] EncodePublicKeyInfo(RSAParameters rsaParams) {
			// This is the rsaEncryption object identifier, which together with the NULL parameters
			// forms the AlgorithmIdentifier sequence.
			string oid = "1.2.840.113549.1.1.1";
			DerObjectIdentifier oidObj
				= new DerObjectIdentifier(oid);

			Asn1Encodable[] rsaOID = { oidObj, DerNull.Instance };
			DerSequence oidSeq = new DerSequence(rsaOID);

			DerInteger modulus = new DerInteger(new BigInteger(1, rsaParams.Modulus));
			DerInteger pubExp = new DerInteger(new BigInteger(1, rsaParams.Exponent));
			DerSequence keySeq = new DerSequence(modulus, pubExp);

			// The DER encoding of the modulus-and-exponent sequence becomes the bit string's
			// content, which DecodePublicKeyInfo reads back with GetBytes and parses again.
			DerBitString keyBit = new DerBitString(keySeq);

			Asn1Encodable[] rsaSeq = { oidSeq, keyBit };
			DerSequence seq = new DerSequence(rsaSeq);

			MemoryStream buffer = new MemoryStream();

			using (Asn1OutputStream derEncoded = new Asn1OutputStream(buffer)) {
				derEncoded.WriteObject(seq);
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Expects the nine-element sequence that EncodeRsaPrivateKey writes; with fewer elements
		/// the indexing throws.
		/// </summary>
		public static RSAParameters DecodeRsaPrivateKey(byte[] derEncoded) {
			using (Asn1InputStream rsaAsn1 = new Asn1InputStream(derEncoded)) {
				DerSequence seq = (DerSequence)rsaAsn1.ReadObject();

				// Zero encodes as the single byte 0, so only version 0, the two-prime form, is
				// accepted; any other version throws CryptError with code -5.
				var versionNumber = ((DerInteger)seq[0]).Value.ToByteArray();
				if (versionNumber.Length != 1 || versionNumber[0] != 0) {
					throw new CryptError("Invalid data", -5);
				}

				// The modulus length without its sign byte sets the target sizes. Primes, CRT
				// exponents and the coefficient, read without a sign byte, get half that length rounded
				// up, for example 64 bytes for a 128-byte modulus and 63 for a 125-byte one, and d gets
				// the full length, also read without a sign byte.
				var alignedLength = BigIntegerHelper.GetAlignedIntegerLength(((DerInteger)seq[1]).Value.ToByteArray());
				// ToByteArray keeps the sign byte, which AlignIntegerLength drops when the array
				// is not shorter than the target, so a 129-byte array led by 0 becomes 128 bytes.
				byte[] modulus = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[1]).Value.ToByteArray(), alignedLength);
				// The exponent is left-padded to three bytes, so 3 becomes 00 00 03 while 65537
				// stays 01 00 01. A longer exponent keeps its length apart from a dropped sign
				// byte.
				byte[] pubExp = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[2]).Value.ToByteArray(), 3);
				byte[] privExp = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[3]).Value.ToByteArrayUnsigned(), alignedLength);
				byte[] p1 = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[4]).Value.ToByteArrayUnsigned(), (alignedLength + 1) / 2);
				byte[] p2 = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[5]).Value.ToByteArrayUnsigned(), (alignedLength + 1) / 2);
				byte[] e1 = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[6]).Value.ToByteArrayUnsigned(), (alignedLength + 1) / 2);
				byte[] e2 = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[7]).Value.ToByteArrayUnsigned(), (alignedLength + 1) / 2);
				byte[] coef = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[8]).Value.ToByteArrayUnsigned(), (alignedLength + 1) / 2);

				RSAParameters rsaParams = new RSAParameters() {
					Modulus = modulus, Exponent = pubExp, D = privExp,
					P = p1, Q = p2, DP = e1, DQ = e2, InverseQ = coef
				};

				return rsaParams;
			}
		}

		public static RSAParameters DecodeRsaPublicKey(byte[] derEncoded) {
			using (Asn1InputStream rsaAsn1 = new Asn1InputStream(derEncoded)) {
				DerSequence seq = (DerSequence)rsaAsn1.ReadObject();

				// The modulus and exponent are handled as in DecodeRsaPrivateKey, with the modulus
				// as the first element.
				var alignedLength = BigIntegerHelper.GetAlignedIntegerLength(((DerInteger)seq[0]).Value.ToByteArray());
				byte[] modulus = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[0]).Value.ToByteArray(), alignedLength);
				byte[] pubExp = BigIntegerHelper.AlignIntegerLength(((DerInteger)seq[1]).Value.ToByteArray(), 3);

				RSAParameters rsaParams = new RSAParameters() {
											Modulus = modulus, Exponent = pubExp
										};

				return rsaParams;
			}
		}

		public static RSAParameters DecodePublicKeyInfo(byte[] derEncoded) {
			using (Asn1InputStream rsaAsn1 = new Asn1InputStream(derEncoded)) {
				DerSequence seq = (DerSequence)rsaAsn1.ReadObject();

				// Only the algorithm identifier is checked; its parameters element is not read.
				if (((DerObjectIdentifier)((DerSequence)seq[0])[0]).Id != "1.2.840.113549.1.1.1") {
					throw new CryptError("Invalid data", -5);
				}

				// The bit string content is itself a DER RSAPublicKey sequence and is parsed by a
				// second stream.
				Asn1InputStream publicKeyAsn1 = new Asn1InputStream(((DerBitString)seq[1]).GetBytes());
				DerSequence publicKeySeq = (DerSequence)publicKeyAsn1.ReadObject();

				var alignedLength = BigIntegerHelper.GetAlignedIntegerLength(((DerInteger)publicKeySeq[0]).Value.ToByteArray());
				byte[] modulus = BigIntegerHelper.AlignIntegerLength(((DerInteger)publicKeySeq[0]).Value.ToByteArray(), alignedLength);
				byte[] pubExp = BigIntegerHelper.AlignIntegerLength(((DerInteger)publicKeySeq[1]).Value.ToByteArray(), 3);

				RSAParameters rsaParams = new RSAParameters() {
											Modulus = modulus, Exponent = pubExp
										};

				return rsaParams;
			}
		}

	}
}
