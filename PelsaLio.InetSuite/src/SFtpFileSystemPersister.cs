using System;
using System.IO;

using PelsaLio.InetSuite;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents a class used for opening, reading and writing files using file I/O
	/// This class is used by the <see cref="SFtpServer"/> component.
	/// Products build on the framework of the InetSuite product can use this class as a base class to
	/// make a more complex event handler for the <see cref="SFtpServer"/> component.
	/// </summary>
	public class SFtpFileSystemPersister : SFtpFilePersister
	{
		private FileStream stream;
		private bool appendMode;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (stream != null)
                {
				    stream.Dispose();
                }
			}
			// The reference is dropped on both the dispose and finalizer paths.
			stream = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes a new instance of the SFtpFileSystemPersister class                
		/// </summary>
		public SFtpFileSystemPersister(string path, int flags)
			: base(path, flags)
		{
			FileMode mode;
			FileAccess access;
			if ((flags & Constants.Fxf_Write) != 0)
			{
				// Creat with Excl fails on an existing file before any stream is opened. Excl
				// without Creat has no effect.
				if (((flags & (Constants.Fxf_Creat | Constants.Fxf_Excl))
					== (Constants.Fxf_Creat | Constants.Fxf_Excl)) && File.Exists(path))
				{
                    throw new SFtpServerError(
                        "The file already exists", Constants.Fx_Failure);
				}
				// Creat with Trunc uses FileMode.Create, which empties an existing file.
				if ((flags & (Constants.Fxf_Creat | Constants.Fxf_Trunc))
					== (Constants.Fxf_Creat | Constants.Fxf_Trunc))
				{
					mode = FileMode.Create;
					access = FileAccess.Write;
				} 
				else if (((flags & Constants.Fxf_Creat) != 0) && !File.Exists(path))
				{
					// Creat without Trunc creates only a missing file. An existing file falls
					// through to Open and keeps its content. Both create branches are write-only
					// even if Read is also set.
					mode = FileMode.Create;
					access = FileAccess.Write;
				} 
				else 
				{
					if ((flags & Constants.Fxf_Read) != 0) 
					{
						mode = FileMode.Open;
						access = FileAccess.ReadWrite;
					} 
					else
					{
						mode = FileMode.Open;
						access = FileAccess.Write;
					}
				}

				// Missing parent directories are created for every write open, so the FileStream
				// does not fail on them.
				Directory.CreateDirectory(FileUtils.ExtractFilePath(path));
			} 
			else if ((flags & Constants.Fxf_Read) != 0)
			{
				mode = FileMode.Open;
				access = FileAccess.Read;
			} 
			else
			{
                // A request with neither Read nor Write is rejected.
                throw new SFtpServerError(
                    "Invalid parameters", Constants.Fx_Failure);
			}

			this.appendMode = (flags & Constants.Fxf_Append) != 0;
			this.stream = new FileStream(path, mode, access);
		}

		/// <summary>
		/// Reads the specified number of bytes from the handle file at the specified offset into the buffer at the specified position. 
		/// For example, if "offset" is 7 and "count" is 10, when reading, your read method should return bytes 7 to 16 of the file.
		/// </summary>
		/// <param name="buffer">Buffer in which bytes read should be written</param>
		/// <param name="bufOffset">Offset in the buffer at which position bytes should be written</param>
		/// <param name="offset">Offset in the file from where bytes should be read</param>
		/// <param name="count">Number of bytes to read</param>
		/// <returns>The actual number of bytes read</returns>
		public override int Read(byte[] buffer, int bufOffset, long offset, int count)
		{
			// Each request carries its own offset, so the position is set on every call. The
			// result can be less than count, and is 0 at end of file.
			stream.Position = offset;
			return stream.Read(buffer, bufOffset, count);
		}

		/// <summary>
		/// Writes the specified number of bytes from the buffer at the specified position to the file handle at the specified offset. 
		/// For example, if "offset" is 7 and "count" is 10, when writing, your write method should write the bytes from the buffer to bytes 7 to 16 of the file.
		/// </summary>
		/// <param name="buffer">Buffer from which bytes should be written</param>
		/// <param name="bufOffset">Offset in the buffer from which position bytes should be read</param>
		/// <param name="offset">Offset in the file at which bytes should be written</param>
		/// <param name="count">Number of bytes to write</param>
		/// <returns>The actual number of bytes written</returns>
		public override int Write(byte[] buffer, int bufOffset, long offset, int count)
		{
			if (this.appendMode)
			{
				// In append mode the requested offset is ignored and every write lands at the
				// current end of the file.
				this.stream.Seek(0, SeekOrigin.End);
			}
			else
			{
				stream.Position = offset;
			}
			stream.Write(buffer, bufOffset, count);
			// FileStream.Write writes everything or throws, so count is returned as the written
			// length.
			return count;
		}

		/// <summary>
		/// Returns the attributes for the specified handle. The attributes should be filled into the ret parameter.
		/// </summary>
		/// <param name="fileAttrs">Filled with attributes for the specified hadle</param>
		public override void GetAttributes(SFtpFileAttrs fileAttrs)
		{
			// Size comes from the open stream; times and the read-only flag come from the path.
			fileAttrs.SetSize(stream.Length);
			FileInfo info = new FileInfo(this.Path);
			fileAttrs.SetDate(info.LastAccessTimeUtc, info.LastWriteTimeUtc);
			// Read-only maps to read for all; otherwise read, write and exec for all.
			if (info.IsReadOnly)
			{
				fileAttrs.SetPermissions(SFtpFilePermissions.OwnerRead
					| SFtpFilePermissions.GroupRead | SFtpFilePermissions.OtherRead);
			} 
			else 
			{
				fileAttrs.SetPermissions(SFtpFilePermissions.OwnerRead
					| SFtpFilePermissions.OwnerWrite | SFtpFilePermissions.OwnerExec
					| SFtpFilePermissions.GroupRead | SFtpFilePermissions.GroupWrite
					| SFtpFilePermissions.GroupExec | SFtpFilePermissions.OtherRead
					| SFtpFilePermissions.OtherWrite | SFtpFilePermissions.OtherExec);
			}
		}
        
		/// <summary>
		/// Set the attributes for the specified file name.
		/// </summary>
		/// <param name="fileAttrs">Attributes for the file</param>
		public override void SetAttributes(SFtpFileAttrs fileAttrs)
		{
		}
		
	}
}
