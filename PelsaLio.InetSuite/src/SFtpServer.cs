using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;

using PelsaLio.InetSuite.Ssh;

namespace PelsaLio.InetSuite {
	/// <summary>Represents an SFTP server.</summary>
	[ToolboxBitmap(typeof(SFtpServer), "Resources.SFtpServer.bmp")]
	public class SFtpServer : TcpServerSsh {

		internal static bool IsDemo = false;

		/// <summary>Returns the current server version.</summary>
		public const int SFtpServerVersion = 3;

		private static readonly object requestReceived = new object();
		private static readonly object responseSent = new object();
		private static readonly object makeDir = new object();
		private static readonly object removeDir = new object();
		private static readonly object getFileList = new object();
		private static readonly object openFile = new object();
		private static readonly object removeFile = new object();
		private static readonly object rename = new object();
		private static readonly object makeLink = new object();
		private static readonly object readLink = new object();
		private static readonly object setAttributes = new object();

		private string rootDir;
		private SFtpHandleList handles;
		private Timer timer;
		private bool isTimerExpired;
		private bool isUnderUI;

		/// <summary>The INIT command handler.</summary>
		private void HandleINIT(SFtpUserConnection connection, Packet packet) {
			if (connection.ProtocolVersion >= 0) {
				throw new SFtpServerError(
					"The protocol is already initialized", SFtpStatusCode.BadMessage);
			}
			int clientVersion = packet.GetInt();
			InitProtocol(connection, clientVersion);
			packet.Init(); //reuses the packet
			packet.PutInt(5);
			packet.PutByte(SFtpCommand.Version);
			packet.PutInt(connection.ProtocolVersion);
		}

		/// <summary>The REALPATH command handler.</summary>
		private void HandleREALPATH(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');

			PutNameResponse(connection, requestId, relativePath, packet);
		}

		/// <summary>The MKDIR command handler.</summary>
		private void HandleMKDIR(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.MakeDir);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			OnMakeDir(new SFtpPathAttrsEventArgs(connection,
				GetFullPath(connection, relativePath), new SFtpFileAttrs(packet)
			));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The RMDIR command handler.</summary>
		private void HandleRMDIR(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.RemoveDir);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			OnRemoveDir(new SFtpPathEventArgs(connection, GetFullPath(connection, relativePath)));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The OPENDIR command handler.</summary>
		private void HandleOPENDIR(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.List);

			//reuses the packet
			long id = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			SFtpFileListEventArgs e = new SFtpFileListEventArgs(connection,
				GetFullPath(connection, relativePath), "*"
			);
			OnGetFileList(e);
			if (e.FileList == null) {
				throw new SFtpServerError(
					"Cannot get directory", SFtpStatusCode.Failure);
			}
			SFtpDirectoryHandle enumerator = new SFtpDirectoryHandle(e.FileList);
			handles.Add(enumerator);
			try {
				PutResponseHeader(SFtpCommand.Handle, id, 4 + enumerator.Handle.Length, packet);
				packet.PutString(enumerator.Handle);
			} catch {
				handles.Remove(enumerator);
				throw;
			}
		}

		/// <summary>The READDIR command handler.</summary>
		private void HandleREADDIR(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);

			//reuses the packet
			long id = packet.GetUInt();
			byte[] handle = packet.GetString();
			SFtpDirectoryHandle enumerator = handles.GetDirectory(handle);

			packet.ExtendBufferSize(BatchSize);
			int length = PutResponseHeader(SFtpCommand.Name, id, 0, packet);
			int fileCountPosition = packet.GetIndex();
			packet.PutInt(0); //reserve space for file count
			length += 4;

			bool isRootPath = string.Compare(enumerator.Enumerator.Path, connection.RootDir,
				true, System.Globalization.CultureInfo.InvariantCulture) == 0;

			int fileCount = 0;
			while ((fileCount < MaxReturnFiles) && (enumerator.Enumerator.MoveNext())) {
				SFtpFileInfo info = enumerator.Enumerator.Current;

				//do not list the parent directory for the root
				if ((info.FileName == "..") && (isRootPath)) {
					continue;
				}

				handle = Translator.GetBytes(info.FileName, CharSet);
				if (handle == null) {
					handle = new byte[0];
				}
				byte[] longNameBinary = Translator.GetBytes(info.LongName, CharSet);
				if (longNameBinary == null) {
					longNameBinary = new byte[0];
				}
				int itemLength = 4 + handle.Length + 4 + longNameBinary.Length + info.Attributes.SavedLength();

				if (length + itemLength > BatchSize) {
					//this item will overfill the buffer, send it in the next packet
					break;
				}
				packet.PutString(handle);
				packet.PutString(longNameBinary);
				info.Attributes.Save(packet);
				length += itemLength;
				fileCount ++;
			}

			if (fileCount > 0) {
				int oldPos = packet.GetIndex();
				packet.SetIndex(0);
				packet.PutInt(length); //update the packet length
				packet.SetIndex(fileCountPosition);
				packet.PutInt(fileCount);
				packet.SetIndex(oldPos);
			} else {
				PutStatusResponse(connection, id, SFtpStatusCode.EndOfFile,
					"End of file reached", packet);
			}
		}

		/// <summary>The CLOSE command handler.</summary>
		private void HandleCLOSE(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);

			//reuses the packet
			long id = packet.GetUInt();
			byte[] handle = packet.GetString();
			handles.Delete(handle);
			PutStatusResponse(connection, id, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The OPEN command handler.</summary>
		private void HandleOPEN(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			int flags = (int)packet.GetUInt();
			//clean unsupported flags
			flags &= SFtpFileOpenFlags.Read | SFtpFileOpenFlags.Write | SFtpFileOpenFlags.Create |
				SFtpFileOpenFlags.Truncate | SFtpFileOpenFlags.Append | SFtpFileOpenFlags.Exclusive;

			if ((flags & SFtpFileOpenFlags.Read) != 0) {
				CheckAccessRights(connection, SFtpServerPermissions.Read);
			}

			if ((flags & (SFtpFileOpenFlags.Write | SFtpFileOpenFlags.Create |
				SFtpFileOpenFlags.Truncate | SFtpFileOpenFlags.Append | SFtpFileOpenFlags.Exclusive)) != 0) {
				CheckAccessRights(connection, SFtpServerPermissions.Write);
			}

			SFtpFileAttrs attrs = new SFtpFileAttrs(packet);
			SFtpFileEventArgs e = new SFtpFileEventArgs(connection, GetFullPath(connection, relativePath), flags);
			OnOpenFile(e);
			if (e.FilePersister == null) {
				throw new SFtpServerError(
					"Cannot get file", SFtpStatusCode.Failure);
			}
			SFtpFileHandle file = new SFtpFileHandle(e.FilePersister);
			handles.Add(file);
			try {
				file.Persister.SetAttributes(attrs);
				PutResponseHeader(SFtpCommand.Handle, requestId, 4 + file.Handle.Length, packet);
				packet.PutString(file.Handle);
			} catch {
				handles.Remove(file);
				throw;
			}
		}

		/// <summary>The READ command handler.</summary>
		private void HandleREAD(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Read);

			//reuses the packet
			long requestId = packet.GetUInt();
			byte[] handle = packet.GetString();
			SFtpFileHandle file = handles.GetFile(handle);
			long offset = packet.GetLong();
			int maxLength = packet.GetInt();
			packet.ExtendBufferSize(BatchSize);
			if (maxLength > BatchSize - GetPacketHeaderSize()) {
				maxLength = BatchSize - GetPacketHeaderSize();
			}
			int length = PutResponseHeader(SFtpCommand.Data, requestId, 0, packet);
			maxLength = file.Persister.Read(packet.Buffer, packet.GetIndex() + 4, offset, maxLength);
			if (maxLength > 0) {
				packet.PutInt(maxLength);
				packet.SetIndex(0);
				packet.PutInt(length + 4 + maxLength);
				packet.SetIndex(4 + length + 4 + maxLength);
			} else {
				PutStatusResponse(connection, requestId, SFtpStatusCode.EndOfFile,
					"End of file reached", packet);
			}
		}

		/// <summary>The WRITE command handler.</summary>
		private void HandleWRITE(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Write);

			//reuses the packet
			long requestId = packet.GetUInt();
			byte[] handle = packet.GetString();
			SFtpFileHandle file = handles.GetFile(handle);
			long offset = packet.GetLong();
			int offsetW, lengthW;
			handle = packet.GetString(out offsetW, out lengthW);
			file.Persister.Write(handle, offsetW, offset, lengthW);
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The REMOVE command handler.</summary>
		private void HandleREMOVE(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Remove);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			OnRemoveFile(new SFtpPathEventArgs(connection, GetFullPath(connection, relativePath)));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The RENAME command handler.</summary>
		private void HandleRENAME(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			if (connection.ProtocolVersion < 2) {
				throw new SFtpServerError(
					"The command is unsupported", SFtpStatusCode.OpUnsupported);
			}
			CheckAccessRights(connection, SFtpServerPermissions.Rename);

			//reuses the packet
			long requestId = packet.GetUInt();
			string oldRelativePath = Translator.GetString(packet.GetString(), CharSet);
			oldRelativePath = FileUtils.CanonicalizePath(oldRelativePath, '/');
			CheckPathSpecified(oldRelativePath);
			string newRelativePath = Translator.GetString(packet.GetString(), CharSet);
			newRelativePath = FileUtils.CanonicalizePath(newRelativePath, '/');
			CheckPathSpecified(newRelativePath);
			OnRename(new SFtpRenameEventArgs(connection,
				GetFullPath(connection, oldRelativePath), GetFullPath(connection, newRelativePath)
			));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The SYMLINK command handler.</summary>
		private void HandleSYMLINK(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			if (connection.ProtocolVersion < 3) {
				throw new SFtpServerError(
					"The command is unsupported", SFtpStatusCode.OpUnsupported);
			}
			CheckAccessRights(connection, SFtpServerPermissions.MakeLink);

			//reuses the packet
			long requestId = packet.GetUInt();
			string oldRelativePath = Translator.GetString(packet.GetString(), CharSet);
			oldRelativePath = FileUtils.CanonicalizePath(oldRelativePath, '/');
			CheckPathSpecified(oldRelativePath);
			string newRelativePath = Translator.GetString(packet.GetString(), CharSet);
			newRelativePath = FileUtils.CanonicalizePath(newRelativePath, '/');
			CheckPathSpecified(newRelativePath);
			OnMakeLink(new SFtpMakeLinkEventArgs(connection,
				GetFullPath(connection, oldRelativePath), GetFullPath(connection, newRelativePath)
			));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The READLINK command handler.</summary>
		private void HandleREADLINK(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			if (connection.ProtocolVersion < 3) {
				throw new SFtpServerError(
					"The command is unsupported", SFtpStatusCode.OpUnsupported);
			}
			CheckAccessRights(connection, SFtpServerPermissions.ReadLink);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			SFtpReadLinkEventArgs e = new SFtpReadLinkEventArgs(connection, GetFullPath(connection, relativePath));
			OnReadLink(e);
			e.TargetPath = GetRelativePath(connection, e.TargetPath);
			e.TargetPath = DenormalizePath(e.TargetPath);
			PutNameResponse(connection, requestId, e.TargetPath, packet);
		}

		/// <summary>The FSTAT command handler.</summary>
		private void HandleFSTAT(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Read);

			//reuses the packet
			long id = packet.GetUInt();
			byte[] handle = packet.GetString();
			SFtpFileHandle file = handles.GetFile(handle);
			SFtpFileAttrs attrs = new SFtpFileAttrs();
			file.Persister.GetAttributes(attrs);
			PutResponseHeader(SFtpCommand.Attrs, id, attrs.SavedLength(), packet);
			attrs.Save(packet);
		}

		/// <summary>The FSETSTAT command handler.</summary>
		private void HandleFSETSTAT(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Write);

			//reuses the packet
			long requestId = packet.GetUInt();
			byte[] handle = packet.GetString();
			SFtpFileHandle file = handles.GetFile(handle);
			file.Persister.SetAttributes(new SFtpFileAttrs(packet));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		/// <summary>The LSTAT command handler.</summary>
		private void HandleLSTAT(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Read);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			SFtpFileInfo info = CollectFileInfo(connection, GetFullPath(connection, relativePath));
			PutResponseHeader(SFtpCommand.Attrs, requestId, info.Attributes.SavedLength(), packet);
			info.Attributes.Save(packet);
		}

		/// <summary>The STAT command handler.</summary>
		private void HandleSTAT(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Read);

			//reuses the packet
			long id = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			SFtpFileInfo info = CollectFileInfo(connection, GetFullPath(connection, relativePath));
			if (info.Attributes.IsLink) {
				SFtpReadLinkEventArgs e = new SFtpReadLinkEventArgs(connection, GetFullPath(connection, relativePath));
				OnReadLink(e);
				info = CollectFileInfo(connection, e.TargetPath);
			}
			PutResponseHeader(SFtpCommand.Attrs, id, info.Attributes.SavedLength(), packet);
			info.Attributes.Save(packet);
		}

		/// <summary>The SETSTAT command handler.</summary>
		private void HandleSETSTAT(SFtpUserConnection connection, Packet packet) {
			CheckInitialized(connection);
			CheckAccessRights(connection, SFtpServerPermissions.Write);

			//reuses the packet
			long requestId = packet.GetUInt();
			string relativePath = Translator.GetString(packet.GetString(), CharSet);
			relativePath = FileUtils.CanonicalizePath(relativePath, '/');
			CheckPathSpecified(relativePath);
			OnSetAttributes(new SFtpPathAttrsEventArgs(connection, GetFullPath(connection, relativePath), new SFtpFileAttrs(packet)));
			PutStatusResponse(connection, requestId, SFtpStatusCode.Ok, "", packet);
		}

		private int GetPacketHeaderSize() {
			return 128;
		}

		private void CheckInitialized(SFtpUserConnection connection) {
			if (connection.ProtocolVersion < 0) {
				throw new SFtpServerError(
					"The Protocol is not initialized", 
					SFtpStatusCode.BadMessage
				);
			}
		}

		private void CheckAccessRights(SFtpUserConnection connection, SFtpServerPermissions required) {
			if (connection.Permissions == SFtpServerPermissions.All) {
				return;
			}
			if ((connection.Permissions & required) == 0) {
				throw new SFtpServerError(
					"Permission denied", SFtpStatusCode.PermissionDenied);
			}
		}

		private void CheckPathSpecified(string path) {
			if (StringUtils.IsEmpty(path) || path == "/") {
				throw new SFtpServerError(
					"The path is required", SFtpStatusCode.Failure);
			}
		}

		private SFtpFileInfo CollectFileInfo(SFtpUserConnection connection, string path) {
			SFtpFileListEventArgs e = new SFtpFileListEventArgs(connection, path, "");
			OnGetFileList(e);
			if (e.FileList == null) {
				throw new SFtpServerError(
					"Cannot get directory", SFtpStatusCode.Failure);
			}
			try {
				if (!e.FileList.MoveNext()) {
					throw new SFtpServerError(
						"No such file or directory",
						SFtpStatusCode.NoSuchFile
					);
				}
				SFtpFileInfo info = e.FileList.Current;
				if (e.FileList.MoveNext()) {
					throw new SFtpServerError(
						"Cannot get directory",
						SFtpStatusCode.Failure
					);
				}
				return info;
			} finally {
				e.FileList.Dispose();
			}
		}

		private string NormalizePath(string path) {
			path = (path == null ? "" : path).Replace('/', '\\');
			return path.TrimEnd('\\');
		}

		private string DenormalizePath(string path) {
			return (path == null ? "" : path).Replace('\\', '/');
		}

		private int GetProtocolVersion(int clientVersion) {
			int ver = SFtpServerVersion;
			if (ver > clientVersion) {
				ver = clientVersion;
			}

			if (ver < 0) {
				throw new SFtpServerError(
					"The protocol version is unsupported",
					SFtpStatusCode.OpUnsupported
				);
			}
			return ver;
		}

		private void SendResponse(SFtpUserConnection connection, byte command, long requestId, Packet packet) {
			using (Stream data = new MemoryStream()) {
				data.Write(packet.Buffer, 0, packet.GetIndex());
				data.Seek(0, SeekOrigin.Begin);
				connection.WriteData(data);
				OnResponseSent(new SFtpServerEventArgs(connection, command, requestId, packet));
			}
		}

		private void PutNameResponse(SFtpUserConnection connection, long requestId, string path, Packet packet) {
			byte[] handle;

			handle = Translator.GetBytes(path, CharSet);
			if (handle == null) {
				handle = new byte[0];
			}

			CollectFileInfo(connection, GetFullPath(connection, path));

			SFtpFileAttrs attrs = new SFtpFileAttrs();
			attrs.SetDate(DateTime.Now, DateTime.MinValue);
			attrs.SetPermissions(SFtpFilePermissions.OwnerRead | SFtpFilePermissions.OwnerWrite |
				SFtpFilePermissions.GroupRead | SFtpFilePermissions.GroupWrite);

			//reuses the packet
			PutResponseHeader(SFtpCommand.Name, requestId,
				4 + 4 + handle.Length + //1 file name 
				4 + handle.Length + //long name is the same
				attrs.SavedLength(), packet);
			packet.PutInt(1); //the file number in the response
			packet.PutString(handle); //path name
			packet.PutString(handle); //long name
			attrs.Save(packet);
		}

		/// <summary>Raises the <see cref="RequestReceived"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnRequestReceived(SFtpServerEventArgs e) {
			SFtpServerEventHandler handler = (SFtpServerEventHandler) Events[requestReceived];
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>Raises the <see cref="ResponseSent"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnResponseSent(SFtpServerEventArgs e) {
			SFtpServerEventHandler handler = (SFtpServerEventHandler) Events[responseSent];
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>Raises the <see cref="MakeDir"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnMakeDir(SFtpPathAttrsEventArgs e) {
			SFtpPathAttrsEventHandler handler = (SFtpPathAttrsEventHandler) Events[makeDir];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="RemoveDir"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnRemoveDir(SFtpPathEventArgs e) {
			SFtpPathEventHandler handler = (SFtpPathEventHandler) Events[removeDir];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="GetFileList"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnGetFileList(SFtpFileListEventArgs e) {
			SFtpFileListEventHandler handler = (SFtpFileListEventHandler) Events[getFileList];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="OpenFile"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnOpenFile(SFtpFileEventArgs e) {
			SFtpFileEventHandler handler = (SFtpFileEventHandler) Events[openFile];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="RemoveFile"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnRemoveFile(SFtpPathEventArgs e) {
			SFtpPathEventHandler handler = (SFtpPathEventHandler) Events[removeFile];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="Rename"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnRename(SFtpRenameEventArgs e) {
			SFtpRenameEventHandler handler = (SFtpRenameEventHandler) Events[rename];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Raises the <see cref="MakeLink"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnMakeLink(SFtpMakeLinkEventArgs e) {
			SFtpMakeLinkEventHandler handler = (SFtpMakeLinkEventHandler) Events[makeLink];
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>Raises the <see cref="ReadLink"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnReadLink(SFtpReadLinkEventArgs e) {
			SFtpReadLinkEventHandler handler = (SFtpReadLinkEventHandler) Events[readLink];
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>Raises the <see cref="SetAttributes"/> event.</summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnSetAttributes(SFtpPathAttrsEventArgs e) {
			SFtpPathAttrsEventHandler handler = (SFtpPathAttrsEventHandler) Events[setAttributes];
			if (handler != null) {
				handler(this, e);
			}
		}
		
		/// <summary>Called when the client has requested to initialize the protocol.</summary>
		protected virtual void InitProtocol(SFtpUserConnection connection, int clientVersion) {
			connection.ProtocolVersion = GetProtocolVersion(clientVersion);
			SFtpUserAccountItem account = UserAccounts.AccountByUserName(connection.UserName);
			if (account != null) {
				connection.RootDir = account.RootDir;
				connection.Permissions = account.Permissions;
			}
			if (StringUtils.IsEmpty(connection.RootDir)) {
				connection.RootDir = RootDir;
			}
		}

		/// <summary>Called to return the absolute file system path for the specified path.</summary>
		protected virtual string GetFullPath(SFtpUserConnection connection, string path) {
			return connection.RootDir + NormalizePath(path);
		}

		/// <summary>Called to return the relative path for the specified path.</summary>
		protected virtual string GetRelativePath(SFtpUserConnection connection, string path) {
			string safePath = path == null ? "" : path;
			string safeRootDir = connection.RootDir == null ? "" : connection.RootDir;
			if (StringUtils.UpperCase(safePath).IndexOf(StringUtils.UpperCase(safeRootDir)) == 0) {
				return safePath.Substring(safeRootDir.Length);
			}
			return safePath;
		}

		/// <summary>Called to return the command list supported by the SFTP server.</summary>
		protected virtual void GetCommands() {
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Init,		new SFtpCommandHandler(HandleINIT)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.RealPath,	new SFtpCommandHandler(HandleREALPATH)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Mkdir,		new SFtpCommandHandler(HandleMKDIR)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Rmdir,		new SFtpCommandHandler(HandleRMDIR)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.OpenDir,	new SFtpCommandHandler(HandleOPENDIR)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.ReadDir,	new SFtpCommandHandler(HandleREADDIR)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Close,		new SFtpCommandHandler(HandleCLOSE)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Open,		new SFtpCommandHandler(HandleOPEN)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Read,		new SFtpCommandHandler(HandleREAD)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Write,		new SFtpCommandHandler(HandleWRITE)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Remove,	new SFtpCommandHandler(HandleREMOVE)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Rename,	new SFtpCommandHandler(HandleRENAME)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Symlink,	new SFtpCommandHandler(HandleSYMLINK)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.ReadLink,	new SFtpCommandHandler(HandleREADLINK)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.FStat,		new SFtpCommandHandler(HandleFSTAT)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.FSetStat,	new SFtpCommandHandler(HandleFSETSTAT)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.LStat,		new SFtpCommandHandler(HandleLSTAT)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.Stat,		new SFtpCommandHandler(HandleSTAT)));
			Commands.Add(new SFtpCommandInfo(SFtpCommand.SetStat,	new SFtpCommandHandler(HandleSETSTAT)));
		}

		/// <summary>Called to process request.</summary>
		protected virtual bool ProcessRequest(SFtpUserConnection connection) {
			byte command = 0;
			long requestId = 0;

			long position = connection.RawData.Position;
			long endPosition = connection.RawData.Length;
			if (endPosition - position < 9) {
				return false;
			}

			try {
				connection.Packet.Init();
				connection.RawData.Read(connection.Packet.Buffer, 0, 9);
				int packetLength = connection.Packet.GetInt();
				if (packetLength < 5) {
					throw new SFtpServerError(
						"Invalid SFTP data", SFtpStatusCode.BadMessage);
				}

				command = (byte) connection.Packet.GetByte();
				if (command != SFtpCommand.Init) {
					requestId = connection.Packet.GetUInt();
					if (packetLength > MaxSFtpPacketSize) {
						throw new SFtpServerError(
							"Invalid SFTP data", SFtpStatusCode.BadMessage);
					}
					if (endPosition - position - 4 < packetLength) {
						return false;
					}
					connection.Packet.ExtendBufferSize(packetLength + 4);
					connection.RawData.Read(connection.Packet.Buffer, 9,
						packetLength - 1 - 4);
				}

				SFtpCommandInfo commandInfo = Commands[command];
				if (commandInfo == null) {
					throw new SFtpServerError(
						"The command is unsupported", SFtpStatusCode.OpUnsupported);
				}

				connection.Packet.SetOffSet(5);
				connection.Packet.SetIndex(packetLength + 4);
		
				OnRequestReceived(new SFtpServerEventArgs(connection, command, requestId, connection.Packet));
				commandInfo.Execute(connection, connection.Packet);
				SendResponse(connection, command, requestId, connection.Packet);
			} catch (SFtpServerError err) {
				PutStatusResponse(connection, requestId, err.ErrorCode, err.Message, connection.Packet);
				SendResponse(connection, command, requestId, connection.Packet);
			} catch (Exception err) {
				OnServerError(new ServerErrorEventArgs(connection, err));
				PutStatusResponse(connection, requestId, SFtpStatusCode.Failure, err.Message, connection.Packet);
				SendResponse(connection, command, requestId, connection.Packet);
			}

			return true;
		}

		/// <summary>Raises the <see cref="Starting"/> event.</summary>
		/// <remarks>Notes to inheritors: When overriding 
		/// <see cref="PelsaLio.InetSuite.SFtpServer.OnStarting"/> in a derived class, be sure to call the 
		/// base class's OnStarting method so that registed delegates receive the event.</remarks>
		/// <param name="e">An <see cref="EventArgs"/> object that contains the event arguments.</param>
		protected override void OnStarting(EventArgs e) {
			UserAccounts.Refresh();
			base.OnStarting(e);
		}

		/// <summary>Called to create a new default connection.</summary>
		protected override UserConnection CreateDefaultConnection() {
			return new SFtpUserConnection();
		}

		/// <summary>Called to get the specified user account item.</summary>
		protected override SshUserAccountItem DoGetUserAccount(string userName) {
			return UserAccounts.AccountByUserName(userName);
		}

		/// <summary>Returns the name of the SSH subsystem served by the server.</summary>
		protected override string GetSubSystem() {
			return "sftp";
		}

		/// <summary>Initializes new instance of the object.</summary>
		public SFtpServer() : base() {
			string assemblyVersion = System.Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			Assembly winFormsAssembly = Assembly.Load(
				"System.Windows.Forms, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			Type sysInfo = winFormsAssembly.GetType("System.Windows.Forms.SystemInformation");
			isUnderUI = (bool) sysInfo.InvokeMember("UserInteractive",
				BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty,
				null, null, null);
			if (!isUnderUI) {
				timer = new Timer(new TimerCallback(TimerCallback), null, 1000 * 60 * 30, 1000 * 60 * 30);
			}
			isTimerExpired = false;
			Commands = new SFtpCommandList();
			GetCommands();
			UserAccounts = new SFtpUserAccountList(this.Config);
			handles = new SFtpHandleList();
			MaxSFtpPacketSize = 262144;
			MaxReturnFiles = 50;
			rootDir = "";
		}

		/// <summary>Disposes the object and frees any allocated resources.</summary>
		/// <param name="disposing">If true the method has been called directly or indirectly 
		/// by a user's code.</param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (handles != null) {
					handles.Dispose();
				}
			}
			handles = null;

			base.Dispose(disposing);
		}

		/// <summary>Reads the received data from the connection and processes complete requests.</summary>
		protected internal override void ReadConnection(UserConnection connection) {
			SFtpUserConnection sftpConnection = (SFtpUserConnection) connection;
			try {
				lock (sftpConnection) {
					sftpConnection.RawData.Seek(0, SeekOrigin.End);
					if (!ReadData(sftpConnection, sftpConnection.RawData)) {
						return;
					}
					OnConnectionRead(new ConnectionDataEventArgs(connection, sftpConnection.RawData));

					sftpConnection.RawData.Position = 0;
					long processedPosition = 0;
					while (processedPosition < sftpConnection.RawData.Length) {
						if (!ProcessRequest(sftpConnection)) {
							sftpConnection.RawData.Position = processedPosition;
							break;
						}
						processedPosition = sftpConnection.RawData.Position;
					}

					if (processedPosition < sftpConnection.RawData.Length) {
						if (processedPosition > 0) {
							//keeps the incomplete request for the next read
							int restLength = (int)(sftpConnection.RawData.Length - processedPosition);
							byte[] rest = new byte[restLength];
							sftpConnection.RawData.Read(rest, 0, restLength);
							sftpConnection.RawData.SetLength(0);
							sftpConnection.RawData.Write(rest, 0, restLength);
						}
					} else {
						sftpConnection.RawData.SetLength(0);
					}
				}
			} finally {
				BeginRead(connection);
			}
		}

		/// <summary>Raises the <see cref="Started"/> event.</summary>
		/// <param name="e">An <see cref="EventArgs"/> object that contains the event arguments.</param>
		protected override void OnStarted(EventArgs e) {
			CheckDemo();
			base.OnStarted(e);
		}

		private void CheckDemo() {
		}

		private void TimerCallback(object state) {
			isTimerExpired = true;
			if (timer != null) {
				timer.Dispose();
			}
		}

		/// <summary>Puts response header into the packet.</summary>
		public int PutResponseHeader(byte command, long requestId, int length, Packet packet) {
			int packetLength = 5 + length; //no packet length here 
			packet.Init();
			packet.ExtendBufferSize(packetLength + 4);
			packet.PutInt(packetLength);
			packet.PutByte(command);
			packet.PutUInt(requestId);
			return packetLength;
		}

		/// <summary>Returns an SFTP status response.</summary>
		public void PutStatusResponse(SFtpUserConnection connection, long requestId, int statusCode, 
			string statusMessage, Packet packet) {

			byte[] mes, lang;

			mes = Translator.GetBytes(statusMessage, CharSet);
			lang = Translator.GetBytes("en", CharSet);
			if (mes == null) {
				mes = new byte[0];
			}
			if (lang == null) {
				lang = new byte[0];
			}

			PutResponseHeader(SFtpCommand.Status, requestId,
				connection.ProtocolVersion >= 3 ? 4 + 4 + mes.Length + 
				4 + lang.Length : 4, packet);

			packet.PutInt(statusCode);

			if (connection.ProtocolVersion >= 3) {
				packet.PutString(mes);
				packet.PutString(lang);
			}
		}

		/// <summary>Returns the list of supported commands.</summary>
		[Browsable(false)]
		public SFtpCommandList Commands { get; }

		/// <summary>Contains the root directory for user connections.</summary>
		/// <remarks>Every client has own root directory. If a user account has not been created, 
		/// the root directory of the server is used as the root directory for the user. A file path 
		/// cannot lead out the root directory.</remarks>
		[DefaultValue("")]
		public string RootDir {
			get { return rootDir; }
			set {
				if (rootDir != value) {
					rootDir = value == null ? null : value.TrimEnd('\\');
				}
			}
		}

		/// <summary>Contains user account information.</summary>
		/// <remarks>A user account consists of a user name, password and permission defining the scope of 
		/// operations the user can perform on the server.</remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public SFtpUserAccountList UserAccounts { get; private set; }

		/// <summary>The maximum size of an SFTP packet.</summary>
		[DefaultValue(262144)]
		public int MaxSFtpPacketSize { get; set; }

		/// <summary>Contains maximum number of files 
		/// returned by the READDIR command.</summary>
		/// <remarks>First READDIR returns less files than set by the MaxReturnFiles property if single files 
		/// are too large.</remarks>
		[DefaultValue(50)]
		public int MaxReturnFiles { get; set; }

		/// <summary>Occurs when a request has been received from a client.</summary>
		/// <remarks>Use this event to provide a reaction on any request received from a client.</remarks>
		public event SFtpServerEventHandler RequestReceived {
			add {
				Events.AddHandler(requestReceived, value);
			}
			remove {
				Events.RemoveHandler(requestReceived, value);
			}
		}

		/// <summary>Occurs when the response has been sent to a client.</summary>
		/// <remarks>Use this event to provide a reaction on any response sent to a client.</remarks>
		public event SFtpServerEventHandler ResponseSent {
			add {
				Events.AddHandler(responseSent, value);
			}
			remove {
				Events.RemoveHandler(responseSent, value);
			}
		}

		/// <summary>Occurs when a client creates new directory.</summary>
		/// <remarks>This event notifies the server application that the client has requested to create new 
		/// directory at the specifield location in file system.</remarks>
		public event SFtpPathAttrsEventHandler MakeDir {
			add {
				Events.AddHandler(makeDir, value);
			}
			remove {
				Events.RemoveHandler(makeDir, value);
			}
		}

		/// <summary>Occurs when a client removes the specified directory.</summary>
		/// <remarks>This event notifies the server application that the client has requested to remove 
		/// the specifield directory from file system.</remarks>
		public event SFtpPathEventHandler RemoveDir {
			add {
				Events.AddHandler(removeDir, value);
			}
			remove {
				Events.RemoveHandler(removeDir, value);
			}
		}

		/// <summary>Occurs when a client reads files from the specified directory.</summary>
		public event SFtpFileListEventHandler GetFileList {
			add {
				Events.AddHandler(getFileList, value);
			}
			remove {
				Events.RemoveHandler(getFileList, value);
			}
		}

		/// <summary>Occurs when a client opens the specified file.</summary>
		/// <remarks>This event notifies the server application that the client has requested to open 
		/// the specifield file from file system.</remarks>
		public event SFtpFileEventHandler OpenFile {
			add {
				Events.AddHandler(openFile, value);
			}
			remove {
				Events.RemoveHandler(openFile, value);
			}
		}

		/// <summary>Occurs when a client removes the specified file.</summary>
		/// <remarks>This event notifies the server application that the client has requested to remove 
		/// the specifield file from file system.</remarks>
		public event SFtpPathEventHandler RemoveFile {
			add {
				Events.AddHandler(removeFile, value);
			}
			remove {
				Events.RemoveHandler(removeFile, value);
			}
		}

		/// <summary>Occurs when a client has requested to rename the specified object.</summary>
		/// <remarks>This event notifies the server application that the client has requested to rename 
		/// the specifield object in file system.</remarks>
		public event SFtpRenameEventHandler Rename {
			add {
				Events.AddHandler(rename, value);
			}
			remove {
				Events.RemoveHandler(rename, value);
			}
		}

		/// <summary>Occurs when a client has requested to create a nwe symbolic link.</summary>
		/// <remarks>This event notifies the server application that the client has requested to create 
		/// a symbolic link for the the specifield object in file system.</remarks>
		public event SFtpMakeLinkEventHandler MakeLink {
			add {
				Events.AddHandler(makeLink, value);
			}
			remove {
				Events.RemoveHandler(makeLink, value);
			}
		}

		/// <summary>Occurs when a client has requested to read a symbolic link for the specified object.</summary>
		/// <remarks>This event notifies the server application that the client has requested to read 
		/// a symbolic link for the the specifield object in file system.</remarks>
		public event SFtpReadLinkEventHandler ReadLink {
			add {
				Events.AddHandler(readLink, value);
			}
			remove {
				Events.RemoveHandler(readLink, value);
			}
		}
		
		/// <summary>Occurs when a client has requested to set file or directory attributes for the specified object.</summary>
		/// <remarks>This event notifies the server application that the client has requested to set attributes 
		/// for the specified object in file system.</remarks>
		public event SFtpPathAttrsEventHandler SetAttributes {
			add {
				Events.AddHandler(setAttributes, value);
			}
			remove {
				Events.RemoveHandler(setAttributes, value);
			}
		}
	}
}
