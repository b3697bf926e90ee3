using System;
using System.IO;

namespace PelsaLio.InetSuite
{
	public enum EncodeMethod
	{
		None,
		QuotedPrintable,
		Base64,
		UUEncode
	}

	/// <summary>
	/// Encodes and decodes the transfer encodings of mail and of the SASL exchanges. Text is
	/// taken as bytes of the default character set.
	/// </summary>
	public static class Encoder
	{
		public static string EncodeToString(string source, EncodeMethod method)
		{
			using (MemoryStream stream = new MemoryStream(Translator.GetBytes(source)))
			{
				return EncodeToString(stream, method);
			}
		}

		/// <summary>
		/// Encodes the stream from its position to its end.
		/// </summary>
		public static string EncodeToString(Stream source, EncodeMethod method)
		{
			byte[] bytes = new byte[source.Length - source.Position];
			source.Read(bytes, 0, bytes.Length);
			switch (method)
			{
				case EncodeMethod.None:
					return Translator.GetString(bytes);
				case EncodeMethod.Base64:
					return Convert.ToBase64String(bytes);
			}
			throw new EncoderError(EncoderError.ErrorUnsupported, EncoderError.ErrorUnsupportedCode);
		}

		public static string Encode(byte[] source, EncodeMethod method)
		{
			using (MemoryStream stream = new MemoryStream(source))
			{
				return EncodeToString(stream, method);
			}
		}

		public static string Decode(string source, EncodeMethod method)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Decode(source, stream, method);
				return Translator.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// Writes the decoded bytes to destination; text that is not of the method's alphabet
		/// raises EncoderError.
		/// </summary>
		public static void Decode(string source, Stream destination, EncodeMethod method)
		{
			byte[] bytes;
			switch (method)
			{
				case EncodeMethod.None:
					bytes = Translator.GetBytes(source);
					break;
				case EncodeMethod.Base64:
					try
					{
						bytes = Convert.FromBase64String(StringUtils.Trim(source));
					}
					catch (FormatException ex)
					{
						throw new EncoderError(EncoderError.ErrorWrongSymbols, EncoderError.ErrorWrongSymbolsCode, ex);
					}
					break;
				default:
					throw new EncoderError(EncoderError.ErrorUnsupported, EncoderError.ErrorUnsupportedCode);
			}
			destination.Write(bytes, 0, bytes.Length);
		}
	}
}
