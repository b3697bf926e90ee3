using System;
using System.ComponentModel;
using System.Drawing;
using PelsaLio.InetSuite.Ssh;
namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the SFTP File Handler component
	/// </summary>
	[ToolboxBitmap(typeof(SFtpFileHandler), "Resources.SFtpFileHandler.bmp")]
	public class SFtpFileHandler : System.ComponentModel.Component
	{		
		private SFtpServer server;

		/// <summary>
		/// Makes a new directory to the given path with the given attributes
		/// </summary>
		private void DoMakeDir(object sender, SFtpPathAttrsEventArgs e)
		{
            // Directory.CreateDirectory does not fail on an existing directory, so this check is
            // what reports it to the client as a failure.
            if (System.IO.Directory.Exists(e.Path))
            {
                throw new SFtpServerError("The directory already exists", Constants.Fx_Failure);
            }

			try
			{
				System.IO.Directory.CreateDirectory(e.Path);
			} 
			catch (Exception ex)
			{
				// Every file system exception goes back to the client as Fx_Failure with its
				// message, and the original is kept as the inner exception.
				throw new SFtpServerError(ex.Message, Constants.Fx_Failure, ex);
			}
		}

		/// <summary>
		/// Removes a directory at the given path
		/// </summary>
		private void DoRemoveDir(object sender, SFtpPathEventArgs e)
		{
			try
			{
				// The delete is not recursive, so a non-empty directory fails and is reported as
				// Fx_Failure instead of losing its contents.
				System.IO.Directory.Delete(e.Path, false);
			}
			catch (Exception ex)
			{
				throw new SFtpServerError(ex.Message, Constants.Fx_Failure, ex);
			}
		}

		/// <summary>
		/// Returns a list of files inside a directory specified by the path. 
		/// If a file mask is provided, the method should return only matching files
		/// </summary>
		private void DoGetFileList(object sender, SFtpFileListEventArgs e)
		{
			e.FileList = new SFtpFileSystemEnumerator(e.Path, e.FileMask);
		}

		/// <summary>
		/// Opens the given file
		/// </summary>
		private void DoOpenFile(object sender, SFtpFileEventArgs e)
		{
			e.FilePersister = new SFtpFileSystemPersister(e.Path, e.Flags);
		}

		/// <summary>
		/// Removes the given file
		/// </summary>
		private void DoRemoveFile(object sender, SFtpPathEventArgs e)
		{
			try
			{
                // File.Delete does not fail on a missing file, so this check makes the client get
                // an error. The catch below wraps this error again with the same message and code.
                if (!System.IO.File.Exists(e.Path))
                {
                    throw new SFtpServerError("No such file or directory", Constants.Fx_Failure);
                }
				System.IO.File.Delete(e.Path);
			}
			catch (Exception ex)
			{
				throw new SFtpServerError(ex.Message, Constants.Fx_Failure, ex);
			}
		}

		/// <summary>
		/// Renames or moves the specified file or directory
		/// </summary>
		private void DoRename(object sender, SFtpRenameEventArgs e)
		{
			try
			{
				// Anything that is not an existing file goes to Directory.Move, including a
				// missing path, whose exception then becomes the failure reply.
				if (System.IO.File.Exists(e.OldPath))
					System.IO.File.Move(e.OldPath, e.NewPath);
				else
					System.IO.Directory.Move(e.OldPath, e.NewPath);
			}
			catch (Exception ex)
			{
				throw new SFtpServerError(ex.Message, Constants.Fx_Failure, ex);
			}
		}
		
		/// <summary>
		/// Creates a symbolic link to the target name with a new link name. 
		/// It is something like LinkName = Link(TargetName).
		/// </summary>
		private void DoMakeLink(object sender, SFtpMakeLinkEventArgs e)
		{
			// Links are always refused with Fx_OpUnsupported rather than Fx_Failure, so clients
			// can tell the command is not available.
			throw new SFtpServerError("The command is unsupported", Constants.Fx_OpUnsupported);
		}
		
		/// <summary>
		/// Resolves the target for a symbolic link (the link is actually a file 
		/// containing the path to the target).
		/// </summary>
		private void DoReadLink(object sender, SFtpReadLinkEventArgs e)
		{
			throw new SFtpServerError("The command is unsupported", Constants.Fx_OpUnsupported);
		}

		/// <summary>
		/// Sets the file attributes
		/// </summary>
		private void DoSetAttributes(object sender, SFtpPathAttrsEventArgs e)
		{
			try 
			{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(e.Path);
				// Access and modify times share one flag, so both are always written together.
				if ((e.Attributes.Flags & Constants.Fileattr_Has_Acmodtime) != 0)
				{
					fileInfo.LastAccessTimeUtc = e.Attributes.AccessTime;
					fileInfo.LastWriteTimeUtc = e.Attributes.ModifyTime;
				}
				if ((e.Attributes.Flags & Constants.Fileattr_Has_Permissions) != 0)
				{
					// Only the read-only attribute can be mapped. The file becomes read-only only
					// when no write bit is set for owner, group or other; read and exec bits are
					// ignored.
					fileInfo.IsReadOnly = 
						((e.Attributes.Permissions & SFtpFilePermissions.OwnerWrite) == 0) && 
						((e.Attributes.Permissions & SFtpFilePermissions.GroupWrite) == 0) && 
						((e.Attributes.Permissions & SFtpFilePermissions.OtherWrite) == 0);
				}
			}
			catch (Exception ex)
			{
				throw new SFtpServerError(ex.Message, Constants.Fx_Failure, ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaching here stops the server from raising events into a disposed handler.
				CleanEventHandlers();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Cleans up internal event handlers
		/// </summary>
		protected virtual void CleanEventHandlers()
		{
			// Removing a new delegate of the same method and target removes the earlier
			// subscription. The null check allows this to run before any server is assigned.
			if (this.Server != null)
			{
				this.Server.MakeDir -= new SFtpPathAttrsEventHandler(this.DoMakeDir);
				this.Server.RemoveDir -= new SFtpPathEventHandler(this.DoRemoveDir);
				this.Server.GetFileList -= new SFtpFileListEventHandler(this.DoGetFileList);
				this.Server.OpenFile -= new SFtpFileEventHandler(this.DoOpenFile);
				this.Server.RemoveFile -= new SFtpPathEventHandler(this.DoRemoveFile);
				this.Server.Rename -= new SFtpRenameEventHandler(this.DoRename);
				this.Server.MakeLink -= new SFtpMakeLinkEventHandler(this.DoMakeLink);
				this.Server.ReadLink -= new SFtpReadLinkEventHandler(this.DoReadLink);
				this.Server.SetAttributes -= new SFtpPathAttrsEventHandler(this.DoSetAttributes);
			}
		}
		
		/// <summary>
		/// Inits internal event handlers
		/// </summary>
		protected virtual void InitEventHandlers()
		{
			if (this.Server != null)
			{
				this.Server.MakeDir += new SFtpPathAttrsEventHandler(this.DoMakeDir);
				this.Server.RemoveDir += new SFtpPathEventHandler(this.DoRemoveDir);
				this.Server.GetFileList += new SFtpFileListEventHandler(this.DoGetFileList);
				this.Server.OpenFile += new SFtpFileEventHandler(this.DoOpenFile);
				this.Server.RemoveFile += new SFtpPathEventHandler(this.DoRemoveFile);
				this.Server.Rename += new SFtpRenameEventHandler(this.DoRename);
				this.Server.MakeLink += new SFtpMakeLinkEventHandler(this.DoMakeLink);
				this.Server.ReadLink += new SFtpReadLinkEventHandler(this.DoReadLink);
				this.Server.SetAttributes += new SFtpPathAttrsEventHandler(this.DoSetAttributes);
			}
		}

		/// <summary>
		/// Gets or sets the SFTP Server component
		/// </summary>
		[DefaultValue(null)]
		public SFtpServer Server
		{
			get
			{
				return this.server;
			}
			set
			{
				// Detach from the old server before replacing it, then attach to the new one. This
				// way, assigning the same server twice never subscribes twice.
				CleanEventHandlers();
				this.server = value;
				InitEventHandlers();
			}
		}
	}
}
