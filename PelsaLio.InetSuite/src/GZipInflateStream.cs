using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Decompress data stream containing gzip data.
	/// </summary>
	public class GZipInflateStream : Stream
	{
		private Inflater inflater;
		private Stream destination;
		private Crc32 fileCrc;
		private long fileSize;
		private Stream rawData;
		private bool isContent;
		private bool isTrailer;
		private long totalWritten;
		private byte[] rawBytes;
		private int rawBytesSize;

		private long ByteArrayReadLong(byte[] data)
		{
			// Reads four bytes as an unsigned little-endian value, as the gzip trailer stores CRC
			// and size; for example bytes 01 02 00 00 give 1 + 2 * 256 = 513.
			return data[0] + (data[1] * 256L) + (data[2] * 65536L) + (data[3] * 16777216L);
		}

		private void InitStream()
		{
			this.inflater.Reset();
			this.fileCrc.Reset();
			this.fileSize = 0;
			// Clearing the buffer and flags lets a following gzip member in the same input be
			// decoded from its header.
			this.rawData.SetLength(0);
			this.rawData.Position = 0;
			this.rawBytesSize = 0;
			this.isContent = false;
			this.isTrailer = false;
		}

		private bool WriteBuffer(byte[] buffer, int startFrom, int count, ref int offset)
		{
			if (offset >= count)
			{
				return false;
			}

			inflater.SetInput(buffer, startFrom + offset, count - offset);

			byte[] tmpBuf = new byte[16384];
			// Decompresses in 16 KB steps until the inflater has used up this input or reaches the
			// end of the deflate data.
			while (inflater.RemainingInput > 0 && !inflater.IsNeedingInput && !inflater.IsFinished)
			{
				int countWritten = inflater.Inflate(tmpBuf, 0, tmpBuf.Length);

				if (countWritten > 0)
				{
					this.destination.Write(tmpBuf, 0, countWritten);
					fileCrc.Update(new ArraySegment<byte>(tmpBuf, 0, countWritten));
					this.fileSize += countWritten;
				}

				if (inflater.IsNeedingDictionary)
				{
					throw new ZLibError(ZLibError.ZLibNeedDictionary, ZLibError.ZLibNeedDictionaryCode);
				}
			}

			// After the deflate data ends, any unused input is the trailer, so offset is moved to
			// the first unread byte for the trailer step.
			offset = count - inflater.RemainingInput;
			return inflater.IsFinished;
		}

		private bool WriteHeader(byte[] buffer, int startFrom, int count, ref int offset)
		{
            // skip a header here if necessary
			offset = 0;

			// The header may arrive split over several writes, so bytes are collected until the
			// whole header can be parsed.
			this.rawData.Seek(0, SeekOrigin.End);
			this.rawData.Write(buffer, startFrom, count);

			this.rawData.Position = 0;
			// The fixed gzip header is 10 bytes; with fewer, wait for more input.
			if (this.rawData.Length < 10)
			{
				return false;
			}

			// Skips the magic and method bytes to read the flag byte, then the 6 bytes of time,
			// extra flags and OS.
			this.rawData.Seek(3, SeekOrigin.Current);
			byte b = (byte) this.rawData.ReadByte();
			this.rawData.Seek(6, SeekOrigin.Current);

			// Flag bit 4 marks an extra field of little-endian length; for example length bytes 05
			// 01 mean 5 + 256 = 261 bytes to skip.
			if ((b & 4) == 4)
			{
				if ((this.rawData.Length - this.rawData.Position) < 2)
				{
					return false;
				}

				byte[] len = new byte[2];
				this.rawData.Read(len, 0, 2);
				if ((this.rawData.Length - this.rawData.Position) < (len[0] + (len[1] * 256u)))
				{
					return false;
				}

				this.rawData.Seek((len[0] + (len[1] * 256)), SeekOrigin.Current);
			}

			// Bits 8 and 16 mark a zero-terminated name and comment; running out of bytes before
			// the zero means waiting for more input.
			if ((b & 8) == 8) 
			{
				int c = 0;
				do
				{
					c = this.rawData.ReadByte();
					if (c == -1)
					{
						return false;
					}
				}
				while (c != 0);
			}

			if ((b & 16) == 16) 
			{
				int c = 0;
				do
				{
					c = this.rawData.ReadByte();
					if (c == -1)
					{
						return false;
					}
				}
				while (c != 0);
			}

			// Bit 2 marks a 2-byte header CRC, which is skipped, not checked.
			if ((b & 2) == 2) 
			{
				if ((this.rawData.Length - this.rawData.Position) < 2)
				{
					return false;
				}
				this.rawData.Seek(2, SeekOrigin.Current);
			}

			// Converts the end of the header in the buffered bytes to an offset in the current
			// write buffer; for example 30 buffered bytes, a 12-byte header and a 20-byte write
			// give 12 - 30 + 20 = 2.
			offset = (int) (this.rawData.Position - this.rawData.Length + count);
			this.rawData.SetLength(0);
			this.rawData.Position = 0;
			this.rawBytesSize = 0;

			return true;
		}

		private bool WriteData(byte[] buffer, int startFrom, int count, ref int offset)
		{
			if (offset >= count)
			{
				return false;
			}

			bool result = false;
			int num = count - offset;

			// One or two leftover bytes are held in rawBytes and fed together with the next write
			// instead of alone.
			if (num == 1)
			{
				if (rawBytesSize == 0)
				{
					rawBytes[0] = buffer[startFrom + offset];
					rawBytesSize++;
					offset++;
				}
				else
				{
					rawBytes[rawBytesSize] = buffer[startFrom + offset];
					rawBytesSize++;
					offset = 0;
					result = WriteBuffer(rawBytes, 0, rawBytesSize, ref offset);
					rawBytesSize = 0;
				}
			}
			else if (num == 2)
			{
				if (rawBytesSize == 0)
				{
					result = WriteBuffer(buffer, startFrom, count, ref offset);
				}
				else
				{
					rawBytes[rawBytesSize] = buffer[startFrom + offset];
					rawBytesSize++;
					rawBytes[rawBytesSize] = buffer[startFrom + offset + 1];
					rawBytesSize++;
					offset = 0;
					result = WriteBuffer(rawBytes, 0, rawBytesSize, ref offset);
					rawBytesSize = 0;
				}
			}
			else
			{
				if (rawBytesSize == 0)
				{
					result = WriteBuffer(buffer, startFrom, count, ref offset);
				}
				else
				{
					rawBytes[rawBytesSize] = buffer[startFrom + offset];
					rawBytesSize++;
					int saveOffset = offset;
					offset = 0;
					WriteBuffer(rawBytes, 0, rawBytesSize, ref offset);
					rawBytesSize = 0;
                    offset = saveOffset;
					offset++;
					result = WriteBuffer(buffer, startFrom, count, ref offset);
				}
			}

			return result;
		}

		/// <summary>
		/// The 8-byte trailer may also be split across writes, so its bytes are gathered in rawData
		/// until all 8 are present.
		/// </summary>
		private bool WriteTrailer(byte[] buffer, int startFrom, int count, int offset)
		{
			if (offset >= count)
			{
				return false;
			}

			this.rawData.Seek(0, SeekOrigin.End);
			this.rawData.Write(buffer, startFrom + offset, count - offset);

			this.rawData.Position = 0;
			if (this.rawData.Length >= 8) 
			{
				byte[] crcArray = new byte[4];
				this.rawData.Read(crcArray, 0, crcArray.Length);
				long encCrc32 = this.ByteArrayReadLong(crcArray);

				this.rawData.Read(crcArray, 0, crcArray.Length);
				long totalSize = this.ByteArrayReadLong(crcArray);

				// A CRC or size that does not match the decompressed output throws instead of
				// completing silently.
				if (encCrc32 != this.fileCrc.Value) 
				{
					throw new ZLibError(ZLibError.ZLibInvalidCrc, ZLibError.ZLibInvalidCrcCode);
				}

				if (totalSize != this.fileSize) 
				{
					throw new ZLibError(ZLibError.ZLibInvalidDataSize, ZLibError.ZLibInvalidDataSizeCode);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Initializes a new instance of the InflateStream class with 
		/// the specified stream.
		/// </summary>
		/// <param name="destination">The stream, which will be used to write decompressed data.</param>
		public GZipInflateStream(Stream destination)
		{
			this.destination = destination;
			this.rawData = new MemoryStream();
			this.inflater = new Inflater(true);
			this.fileCrc = new Crc32();
			this.InitStream();
			this.totalWritten = 0;
			// Only a few leftover bytes are ever held here, well within 10.
			this.rawBytes = new byte[10];
			this.rawBytesSize = 0;
		}

		/// <summary>
		/// Closes the current GZipInflateStream object and the source 
		/// stream, and releases any resources, such as sockets and file 
		/// handles, associated with the current stream.
		/// </summary>
		public override void Close()
		{
			base.Close();
			this.rawData.Close();
		}

		/// <summary>
		/// Returns a value indicating whether the current stream 
		/// supports reading.
		/// </summary>
		public override bool CanRead
		{
			get {return false;}
		}

		/// <summary>
		/// Returns a value indicating whether the current stream 
		/// supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get {return true;}
		}

		/// <summary>
		/// Returns a value indicating whether the current stream 
		/// supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get {return true;}
		}

		/// <summary>
		/// Gets the length of the stream in bytes.
		/// </summary>
		public override long Length
		{
            get {return this.totalWritten;} 
		}

		/// <summary>
		/// Gets or sets the current position in the stream.
		/// </summary>
		public override long Position
		{
			get 
			{
				return Seek(0, SeekOrigin.Current);
			}
			set 
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// This method causes any buffered data to be written to the destination stream.
		/// </summary>
		public override void Flush()
		{
			this.destination.Flush();
		}

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">Byte offset relative to the origin (always equals to 0).</param>
		/// <param name="origin">Indicates the reference point used to obtain the new position (always SeekOrigin.Current)</param>
		/// <returns>The new position within the current stream.</returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			// Only a seek to the current position is allowed; any other target throws, since the
			// stream is write-only and forward-only.
			long val = 0;
			switch (origin)
			{
				case SeekOrigin.Begin:
					val = offset;
					break;

				case SeekOrigin.Current:
					val = this.totalWritten + offset;
					break;

				case SeekOrigin.End:
					val = this.totalWritten + offset;
					break;

				default:
					break;
			}

			if (val != this.totalWritten)
			{
				throw new ZLibError(ZLibError.ZLibInvalidStreamOperation, ZLibError.ZLibInvalidStreamOperationCode);
			}

			return val;
		}

		/// <summary>
		/// This method has no effect on GZipInflateStream.
		/// </summary>
		/// <param name="value">is ignored.</param>
		public override void SetLength(long value)
		{
		}

		/// <summary>
		/// This method always return zero on GZipInflateStream.
		/// </summary>
		/// <param name="buffer">is ignored.</param>
		/// <param name="offset">is ignored.</param>
		/// <param name="count">is ignored.</param>
		/// <returns>Always equals to 0.</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// Reading is not supported; CanRead is false and this always returns 0.
			return 0;
		}

		/// <summary>
		/// Decompress data in the source buffer and writes the resulted data 
		/// to the specified stream.
		/// </summary>
		/// <param name="buffer">The source buffer.</param>
		/// <param name="offset">The index of the first byte from the source buffer to write to the specified stream.</param>
		/// <param name="count">The maximum number of bytes to write.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Length counts compressed input bytes written, including header and trailer bytes.
			this.totalWritten += count;
			
			int startFrom = offset;
			offset = 0;

           // The header must be parsed before any data is inflated; until it is complete the write
           // returns after buffering.
           if (!this.isContent)
           {
				if (!WriteHeader(buffer, startFrom, count, ref offset))
				{
					return;
				}

				this.isContent = true;
			}

			if (!this.isTrailer)
			{
				this.isTrailer = WriteData(buffer, startFrom, count, ref offset);
			}

			// A completed trailer resets state so a concatenated gzip member can follow; the bytes
			// after the trailer are the start of that member.
			if (this.isTrailer && WriteTrailer(buffer, startFrom, count, offset))
			{
				int rest = (int) (this.rawData.Length - 8);
				InitStream();
				if (rest > 0)
				{
					this.totalWritten -= rest;
					Write(buffer, startFrom + count - rest, rest);
				}
			}
		}
	}
}
