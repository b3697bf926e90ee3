/*
 * Converts mail header values to and from RFC 2047 encoded words of the form =?charset?Q?data?= or
 * =?charset?B?data?=. EncodeField encodes the whole value once to learn its encoded length and
 * method, then splits the plain text into pieces sized from that length and encodes each piece as
 * its own word, one per CRLF-separated line. DecodeField scans for encoded words and decodes each
 * into a shared byte stream, building the result string as it goes. EncodeEmail and DecodeEmail
 * apply this to the display name of an address only.
 */
using System;
using System.Text;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Performs encoding and decoding of header fields.
	/// </summary>
	public static class MailHeaderEncoder
	{
		/// <summary>
		/// Splits text into equal-length pieces, so that each piece's encoded form fits roughly
		/// within charsPerLine. For example, encodedLength 100 and charsPerLine 40 give 3 lines; a
		/// 31-char text then gives 10 chars per piece and pieces of 10, 10, 10 and 1.
		/// </summary>
		private static void GetStringsToEncode(string text, int encodedLength, int charsPerLine,
			StringCollectionEx strings)
		{
			strings.Clear();
			if (StringUtils.IsEmpty(text))
			{
				return;
			}
			
			int linesCount = encodedLength / charsPerLine;
			if (((encodedLength % charsPerLine) > 0))
				linesCount ++;

			int totalLing = text.Length;
			int charsPerString = totalLing / linesCount;
			if (charsPerString < 1)
				charsPerString = 1;

			int index = 0;
			while ((index <= totalLing) && (index < text.Length))
			{
				int countToGet = charsPerString;
				if ((text.Length - index) < countToGet)
				{
					countToGet = (text.Length - index);
				}
				
				strings.Add(text.Substring(index, countToGet));
				index += charsPerString;
			}
		}

		/// <summary>
		/// Encodes text in the given charset and returns the chosen method through encoding, so
		/// callers reuse it for later pieces. If the text yields no bytes, encodedWord keeps the
		/// value the caller set.
		/// </summary>
		private static void GetEncodedWord(string text, string charSet, ref string encodedWord, 
			ref EncodeMethod encoding)
		{
			string[] enc = new string[5];
			enc[0] = string.Empty;
			enc[1] = "Q";
			enc[2] = "B";
			enc[3] = string.Empty;
			enc[4] = string.Empty;

			int i = Translator.GetByteCount(text, charSet);
			if (i > 0)
			{
				using (Stream decodedStream = new MemoryStream(Translator.GetBytes(text, charSet)))
				{
					using (Encoder encoder = new Encoder())
					{
						encoder.SuppressCrlf = true;
						encoder.EncodeMethod = encoding;

						if (encoder.EncodeMethod == EncodeMethod.None)
						{
							decodedStream.Position = 0;
							// With no method requested, the encoder picks one from the bytes.
							encoder.EncodeMethod = encoder.GetPreferredEncoding(decodedStream);
						}

						encoding = encoder.EncodeMethod;

						decodedStream.Position = 0;
						encodedWord = encoder.Encode(decodedStream);

						if (encoder.EncodeMethod == EncodeMethod.QuotedPrintable)
						{
							// In an encoded word, Q encoding writes spaces as underscores, and
							// soft line breaks lose their trailing '='.
							encodedWord = encodedWord.Replace(' ', '_');
							encodedWord = encodedWord.Replace("=\r\n", "\r\n");
						}

						// Only methods with a letter in enc are wrapped as =?charset?X?data?=; any
						// other method leaves the encoder output as it is.
						if (enc[(int) encoder.EncodeMethod] != string.Empty)
						{				
							encodedWord = string.Format("={0}{1}{2}{3}{4}{5}?=", 
								"?", charSet, 
								"?", enc[(int) encoder.EncodeMethod], 
								"?", encodedWord);
						}
					}
				}
			}
		}

		private static string DecodeEncodedWord(string fieldPart, string charSet, 
			EncodeMethod encoding, Stream decodedStream)
		{
			using (Encoder encoder = new Encoder())
			{
				encoder.SuppressCrlf = false;
				encoder.EncodeMethod = encoding;
				// The start position is restored after decoding, so translation reads just the
				// bytes this word appended to the shared stream.
				long initPosition = decodedStream.Position;
				encoder.Decode(fieldPart, decodedStream);
				decodedStream.Position = initPosition;
				return TranslateDecodedWord(decodedStream, charSet, encoding);
			}
		}
	
		private static string TranslateDecodedWord(Stream decodedStream, string charSet, 
			EncodeMethod encoding)
		{
			// Reads from the current position to the end of the stream; an empty remainder gives
			// an empty string.
			long i = decodedStream.Length - decodedStream.Position;
			if (i == 0)
			{
				return string.Empty;
			}

			byte[] bytes = new byte[i];
			decodedStream.Read(bytes, 0, (int) i);
			if (encoding == EncodeMethod.QuotedPrintable)
			{
				for (int i2 = 0; i2 < bytes.Length; i2++)
				{
					// Q-encoded data uses '_' (95) for a space (32).
					if (bytes[i2] == 95)
					{
						bytes[i2] = 32;
					}
				}
				// The stream keeps the spaces too, for the later whole-field pass.
				decodedStream.Position -= bytes.Length;
				decodedStream.Write(bytes, 0, bytes.Length);
			}
			return Translator.GetString(bytes, charSet);
		}

		/// <summary>
		/// Always returns text unchanged for the result string; only the stream copy is skipped
		/// when it is whitespace after a decoded word.
		/// </summary>
		private static string AppendPlainText(string text, bool afterWord, Stream decodedStream)
		{
			// Whitespace between two encoded words is not part of the text.
			if (!(afterWord && text.Trim().Length == 0))
			{
				byte[] bytes = Translator.GetBytes(text, "utf-8");
				decodedStream.Write(bytes, 0, bytes.Length);
			}
			return text;
		}

		/// <summary>
		/// Accepts Q or B in either case; any other letter maps to None.
		/// </summary>
		private static EncodeMethod EncodingNameToType(char encodingName)
		{
			if ('Q' == encodingName || 'q' == encodingName)
			{
				return EncodeMethod.QuotedPrintable;
			}
			if ('B' == encodingName || 'b' == encodingName)
			{
				return EncodeMethod.Base64;
			}
			return EncodeMethod.None;
		}

		/// <summary>
		/// Encodes header field using specified encoding
		/// </summary>
		/// <param name="fieldValue">Field value to encode</param>
		/// <param name="charSet">Charset of the encoded string</param>
		/// <param name="defaultEncoding">Required encoding</param>
		/// <param name="charsPerLine">Maximum number of chars per line</param>
		/// <returns>Encoded header field</returns>
		public static string EncodeField(string fieldValue, string charSet, 
			EncodeMethod defaultEncoding, int charsPerLine)
		{
			// UUEncode is not used in headers, so the value is returned as given.
			if (StringUtils.IsEmpty(fieldValue) || defaultEncoding == EncodeMethod.UUEncode)
			{
				return fieldValue;
			}

			StringCollectionEx fieldParts = new StringCollectionEx();
			string encodedWord = string.Empty;
			EncodeMethod encoding = defaultEncoding;

			GetEncodedWord(fieldValue, charSet, ref encodedWord, ref encoding);
			GetStringsToEncode(fieldValue, encodedWord.Length, charsPerLine, fieldParts);
			
			// If the first pass chose no encoding but the value needs more than one line, it is
			// redone with quoted-printable, so every line becomes an encoded word.
			if (encoding == EncodeMethod.None && fieldParts.Count > 1)
			{
				encodedWord = string.Empty;
				encoding = EncodeMethod.QuotedPrintable;
				GetEncodedWord(fieldValue, charSet, ref encodedWord, ref encoding);
				GetStringsToEncode(fieldValue, encodedWord.Length, charsPerLine, fieldParts);
			}

			string encodedValue = string.Empty;
			for (int i = 0; i < fieldParts.Count; i++)
			{
				encodedWord = string.Empty;
				GetEncodedWord(fieldParts[i], charSet, ref encodedWord, ref encoding);
				encodedValue = encodedValue + encodedWord + "\r\n";
			}

			// Trim drops the CRLF after the last word.
			encodedValue = encodedValue.Trim();

			if (StringUtils.IsEmpty(encodedValue))
				return fieldValue;
			else
				return encodedValue;
		}

		/// <summary>
		/// Decodes header field
		/// </summary>
		/// <param name="fieldValue">Field value to decode</param>
		/// <param name="defaultCharSet">Charset of the decoded string</param>
		/// <returns>Decoded header value</returns>
		public static string DecodeField(string fieldValue, string defaultCharSet)
		{
			string decodedField = string.Empty;
			using (Stream decodedStream = new MemoryStream())
			{
				bool decoded = false;
				int curPartStart = 0;

				string tmpField = fieldValue;

				int encodedWordStart = tmpField.IndexOf("=?");

				bool allOnlyUtf8 = true;

				while (encodedWordStart >= 0)
				{
					// Text before the encoded word goes both to the result string and, as utf-8
					// bytes, to the stream.
					decodedField += AppendPlainText(tmpField.Substring(curPartStart, encodedWordStart - curPartStart), decoded, decodedStream);
					curPartStart = encodedWordStart;

					int charsetEnd = tmpField.IndexOf("?", encodedWordStart + "=?".Length);
					if (charsetEnd >= 0)
					{
						int encodingNameEnd = tmpField.IndexOf("?", charsetEnd + 1);
						// The encoding name must be one character. For "=?utf-8?Q?abc?=",
						// charsetEnd is 7 and encodingNameEnd is 9, so the check passes; the data
						// end is 13, giving charset "utf-8", name 'Q' and data "abc", and scanning
						// resumes at 15.
						if (encodingNameEnd - charsetEnd == "?".Length + 1)
						{
							int encodedDataEnd = tmpField.IndexOf("?=", encodingNameEnd + 1);
							if (encodedDataEnd >= 0)
							{
								try
								{
									string charSet = tmpField.Substring(encodedWordStart + "=?".Length, charsetEnd - "=?".Length - encodedWordStart);
									char encodingName = tmpField[charsetEnd + 1];
									
									// The final utf-8 re-translation is only valid if every
									// decoded word claimed utf-8, compared case-insensitively.
									allOnlyUtf8 = allOnlyUtf8 && 
										(String.Compare("utf-8", charSet, true,
											System.Globalization.CultureInfo.InvariantCulture) == 0);
									
									string encodedData = tmpField.Substring(encodingNameEnd + 1, encodedDataEnd - encodingNameEnd - 1);
									decodedField += DecodeEncodedWord(encodedData, charSet, EncodingNameToType(encodingName), decodedStream);
									curPartStart = encodedDataEnd + "?=".Length;
									decoded = true;
								}
									// malformed encoded word
									// skipping
								catch
								{
									// A word that fails to decode is kept as the literal "=?", and
									// scanning resumes just after it.
									curPartStart = encodedWordStart + "=?".Length;
									decodedField += AppendPlainText("=?", false, decodedStream);
								}

								// The rest of the field becomes the new scan text, so indices
								// start again at zero.
								tmpField = tmpField.Substring(curPartStart);
								encodedWordStart = tmpField.IndexOf("=?");
								curPartStart = 0;
								continue;
							}
						}
					}

					// Malformed word structure ends the scan, and the remainder is kept as plain
					// text.
					encodedWordStart = -1;
					decodedField += AppendPlainText(tmpField.Substring(curPartStart), false, decodedStream);
				}

				// The whole stream is re-translated as one utf-8 sequence, so characters split
				// across words join up. The stream also holds the plain text around the words.
				if (decoded && allOnlyUtf8 != false)
				{
					decodedStream.Position = 0;
					// Base64 is passed only so that no underscore substitution happens on the
					// already-decoded bytes.
					decodedField = TranslateDecodedWord(decodedStream, "utf-8", EncodeMethod.Base64);
				}
				else if (!decoded)
				{
					// With no encoded word found, the whole value is decoded as plain bytes in the
					// default charset.
					decodedField = DecodeEncodedWord(fieldValue, defaultCharSet, EncodeMethod.None, decodedStream);
				}
			}

			return decodedField;
		}

		/// <summary>
		/// Encodes E-mail address using specified encoding
		/// </summary>
		/// <param name="completeEmail">E-mail address to encode</param>
		/// <param name="charSet">Charset of the decoded string</param>
		/// <param name="defaultEncoding">Required encoding</param>
		/// <param name="charsPerLine">Maximum number of chars per line</param>
		/// <returns>Encoded E-mail address</returns>
		public static string EncodeEmail(string completeEmail, string charSet, 
			EncodeMethod defaultEncoding, int charsPerLine)
		{
			string emailName = string.Empty;
			string emailAddr = string.Empty;
			if (MailMessage.GetEmailAddressParts(completeEmail, ref emailName, ref emailAddr))
			{
				// Leaves room for the address and the " <>" around it. For example, 76 chars with
				// a 20-char address give 53; if the result is below 3, the address is ignored and
				// the limit is charsPerLine minus 3.
				int maxLength = charsPerLine - emailAddr.Length - (" <>".Length);
				if (maxLength < (" <>".Length))
				{
					maxLength = charsPerLine - (" <>".Length);
				}
				emailName = EncodeField(emailName, charSet, defaultEncoding, maxLength);
				
				return MailMessage.GetCompleteEmailAddress(emailName, emailAddr);
			}
			else
			{
				// An address that cannot be split into name and address parts is returned
				// unchanged.
				return completeEmail;
			}
		}
		
		/// <summary>
		/// Decodes E-mail address
		/// </summary>
		/// <param name="completeEmail">E-mail address to decode</param>
		/// <param name="defaultCharSet">Charset of the decoded string</param>
		/// <returns>Decoded E-mail address</returns>
		public static string DecodeEmail(string completeEmail, string defaultCharSet)
		{
			string emailName = string.Empty;
			string emailAddr = string.Empty;
			// Only the display name is decoded, and only when an address part was found.
			if (MailMessage.GetEmailAddressParts(completeEmail, ref emailName, ref emailAddr) && !StringUtils.IsEmpty(emailAddr))
			{
				emailName = DecodeField(emailName, defaultCharSet);
				return MailMessage.GetCompleteEmailAddress(emailName, emailAddr);
			}
			else
				return completeEmail;
		}
	}
}
