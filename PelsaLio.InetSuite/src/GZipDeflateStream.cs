using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Compress data stream and produces gzip data for further writing 
	/// to the destination stream.
	/// </summary>
	public class GZipDeflateStream : Stream 
	{
		private Deflater deflater;
		private Crc32 fileCrc;
		private long fileSize;
		private Stream destination;
		private long totalWritten;
		private bool trailerWritten;

		/// <summary>
		/// Writes the low 32 bits little-endian, as the gzip trailer needs; sizes above 4 GB wrap,
		/// e.g. 4294967297 is written as 1.
		/// </summary>
		private byte[] ByteArrayWriteLong(long data)
		{
			byte[] ret = new byte[4];

			ret[0] = (byte) (data & 0xff);
			ret[1] = (byte) ((data / 256) & 0xff);
			ret[2] = (byte) ((data / 65536) & 0xff);
			ret[3] = (byte) ((data / 16777216) & 0xff);

			return ret;
		}

		private void InitStream(Stream destination, CompressionLevel level, CompressionStrategy strategy, int flags)
		{
			this.fileCrc = new Crc32();
			this.fileCrc.Reset();
			this.fileSize = 0;
			this.totalWritten = 0;

			this.destination = destination;
			// The second argument asks for raw deflate output, since this class writes the gzip
			// header and trailer itself.
			this.deflater = new Deflater((int) level, true);
			this.deflater.SetStrategy((DeflateStrategy)strategy);
			this.WriteHeader(flags);
		}

		/// <summary>
		/// The time, extra-flag and OS bytes are left zero; flags is written as given, but no
		/// optional fields are written for it.
		/// </summary>
		private void WriteHeader(int flags)
		{
			byte[] buf = new byte[10];
			for (int i = 0; i < buf.Length; i++) {
				buf[i] = 0;
			}

			// 31 and 139 are the fixed gzip identification bytes.
			buf[0] = 31;
			buf[1] = 139;
			buf[2] = (byte) Deflater.DEFLATED;
			buf[3] = (byte) flags;

			this.destination.Write(buf, 0, buf.Length);
		}

		private void WriteTrailer()
		{
			// Finish must come before the loop so the deflater flushes all pending output and
			// reaches IsFinished.
			deflater.Finish();

			byte[] outBuf = new byte[16384];

			while(!deflater.IsFinished)
			{
				int written = deflater.Deflate(outBuf, 0, outBuf.Length);

				if (written <= 0)
				{
					break;
				}

				this.destination.Write(outBuf, 0, written);
			} 

			// The CRC and size are only written once all compressed data is out, as the trailer
			// must follow the deflate data.
			if (!this.deflater.IsFinished)
			{
				throw new ZLibError(ZLibError.ZLibDeflateInputError, ZLibError.ZLibDeflateInputErrorCode);
			}

			outBuf = ByteArrayWriteLong(fileCrc.Value);
			this.destination.Write(outBuf, 0, outBuf.Length);

			outBuf = ByteArrayWriteLong(fileSize);
			this.destination.Write(outBuf, 0, outBuf.Length);
		}

		/// <summary>
		/// Initializes a new instance of the GZipDeflateStream class with 
		/// the specified stream.
		/// </summary>
		/// <param name="destination">The stream to which the compressed data will be written to.</param>
		/// <param name="level">The compression level.</param>
		/// <param name="strategy">The compression strategy.</param>
		/// <param name="flags">The gzip flags.</param>
		public GZipDeflateStream(Stream destination, CompressionLevel level, CompressionStrategy strategy, int flags)
		{
			this.InitStream(destination, level, strategy, flags);
		}

		/// <summary>
		/// Initializes a new instance of the DeflateStream class with 
		/// the specified stream.
		/// </summary>
		/// <param name="destination">The stream to which the compressed data will be written to.</param>
		public GZipDeflateStream(Stream destination)
		{
			this.InitStream(destination, CompressionLevel.Default, CompressionStrategy.Default, 0);
		}

		/// <summary>
		/// Returns a value indicating whether the DeflateStream supports reading.  
		/// </summary>
		public override bool CanRead
		{
			get {return false;}
		}

		/// <summary>
		/// Returns a value indicating whether the current stream supports seeking.  
		/// </summary>
		public override bool CanSeek
		{
			get {return true;}
		}

		/// <summary>
		/// Returns a value indicating whether the current stream supports writing.  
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
		/// This method finishes writing compressed data to the underlying stream without closing it.
		/// </summary>
		public override void Close()
		{
			// The trailer is written on Close, so a stream that is never closed produces gzip data
			// without a trailer; the destination itself is not closed here.
			if (!this.trailerWritten)
			{
				this.trailerWritten = true;
				this.WriteTrailer();
			}
			base.Close();
		}

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">Byte offset relative to the origin (always 0).</param>
		/// <param name="origin">Indicates the reference point used to obtain the new position (always SeekOrigin.Current)</param>
		/// <returns>The new position within the current stream.</returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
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

			// Only a seek to the current position is accepted; any other target throws.
			if (val != this.totalWritten)
			{
				throw new ZLibError(ZLibError.ZLibInvalidStreamOperation, ZLibError.ZLibInvalidStreamOperationCode);
			}

			return val;
		}

		/// <summary>
		/// This method has no effect on DeflateStream.
		/// </summary>
		/// <param name="value">is ignored.</param>
		public override void SetLength(long value)
		{
		}

		/// <summary>
		/// This method always return zero on DeflateStream.
		/// </summary>
		/// <param name="buffer">is ignored.</param>
		/// <param name="offset">is ignored.</param>
		/// <param name="count">is ignored.</param>
		/// <returns>Always equals to 0.</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			return 0;
		}

		/// <summary>
		/// Compress data in the source buffer and writes the resulted data 
		/// to the specified stream.
		/// </summary>
		/// <param name="buffer">The source buffer.</param>
		/// <param name="offset">The index of the first byte from the source buffer to write to the specified stream.</param>
		/// <param name="count">The maximum number of bytes to write.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Empty writes are skipped so they do not change the length, CRC or size.
			if (count <= 0)
			{
				return;
			}

			this.totalWritten += count;

			this.deflater.SetInput(buffer, offset, count);

			byte[] outBuf = new byte[16384];

			// Output is drained in 16 KB chunks until the deflater asks for more input.
			while(!this.deflater.IsNeedingInput)
			{
				int written = this.deflater.Deflate(outBuf, 0, outBuf.Length);
				if (written <= 0)
				{
					break;
				}

				this.destination.Write(outBuf, 0, written);
			}
			
			if (!this.deflater.IsNeedingInput) 
			{
				throw new ZLibError(ZLibError.ZLibDeflateInputError, ZLibError.ZLibDeflateInputErrorCode);
			}

			// The CRC and size cover the uncompressed input, as the trailer requires.
			this.fileCrc.Update(new ArraySegment<byte>(buffer, offset, count));
			this.fileSize += count;
		}
	}
}
