using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;

using PelsaLio.InetSuite.Ssh;

namespace PelsaLio.InetSuite
{
	[ToolboxBitmap(typeof(SFtp), "Resources.SFtp.bmp")]
	public class SFtp : TcpClientSsh
	{
		// client version
		public const int ClientVersion = 3;

		private const string subSystemName = "sftp";

		private static readonly object responseReceived = new object();
		private static readonly object commandSent = new object();
		private static readonly object progress = new object();
		private static readonly object directoryListing = new object();

		internal static bool IsDemo = false;

		//The packet cycle number
		private int requestId;
		private SFtpFileAttrs fileAttributes;

		private Timer timer;
		private bool isTimerExpired;
		private bool isUnderUI;

		//*********Path commands*************
		// Common method of sending path commands to the server
		private void SendPathCommand(byte fxp, byte[] path, bool silent)
		{
			CheckConnected();
			PutHEAD(fxp, 4 + path.Length);
			Packet.PutString(path);
			WritePacket(fxp, silent);
		}

		private void SendPathCommand(byte fxp, byte[] path1, byte[] path2)
		{
			CheckConnected();
			PutHEAD(fxp, 4 + path1.Length + 4 + path2.Length);
			Packet.PutString(path1);
			Packet.PutString(path2);
			WritePacket(fxp, false);
		}

		private int GetPacketHeaderSize()
		{
			return 128; // only to be sure
		}

		// Common method of receiving server responses
		// returns the number of data bytes received
		// If the response contains an error code it will be in ResponseType and StatusCode
		private int GetResponse(Stream source)
		{
			long remain = source.Length;
			if (remain < 4)
			{
				return 0;
			}

			Packet.Init();
			source.Read(Packet.Buffer, 0, 4);
			int i = Packet.GetInt();
			if (remain < i + 4)
			{
				return i;
			}

			Packet.ExtendBufferSize(i + 4);
			source.Read(Packet.Buffer, 4, i);
			ResponseType = Packet.GetByte();
			if (ResponseType == Constants.Fxp_Status) 
			{
				Packet.GetInt();
				StatusCode = Packet.GetInt();
			}
			return i;
		}

		// Throws a SFtpClientError exception if last response has an error code.
		private void CheckError()
		{
			if ((ResponseType == Constants.Fxp_Status) &&
				(StatusCode != Constants.Fx_Ok) && (StatusCode != Constants.Fx_Eof))
			{
				if (ServerVersion >= Constants.FxV_3 && StatusCode < 32)
				{
					throw new SFtpClientError(Translator.GetString(
						Packet.GetString(), CharSet), StatusCode);
				}
				throw new SFtpClientError("The operation failure", StatusCode);
			}
		}

		private long GetFileSizeIfNeed(string fileName)
		{
			if (this.HasProgressEventHandlers())
			{
				return GetFileSizeSilent(fileName);
			}
			return -1;
		}

		private long GetFileSizeSilent(string fileName) 
		{
			string fullName = GetFullPath(fileName);
			SendSTAT(Translator.GetBytes(fullName, CharSet), true);
			if (ResponseType == Constants.Fxp_Attrs) 	// if file exists
			{
				Packet.GetInt();						// skip
				FileAttributes.Load(Packet);
				return FileAttributes.Size;
			}
			return -1;
		}

		private void InternalPutData(Stream source, string destinationFile,
			long offset, long size, int mode)
		{
			destinationFile = GetFullPath(destinationFile);
            SendOPEN(Translator.GetBytes(destinationFile, CharSet), mode);

			if (ResponseType != Constants.Fxp_Status && ResponseType != Constants.Fxp_Handle)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}

			Packet.GetInt();
			byte[] handle = Packet.GetString();
			int len = BatchSize - GetPacketHeaderSize();
			byte[] buf = new byte[len];
			long bytesWritten = 0;
            long remainedData = source.Length;

			Connection.InitProgress(0, 0);
            OnProgress(new ProgressEventArgs(offset, remainedData));

			while (true)
			{
				long tmplen = len;
				if ((size > 0) && (size - bytesWritten < tmplen)) 
				{
					tmplen = size - bytesWritten;
				}
				if (tmplen <= 0)
				{
					break;
				}
				int ret = source.Read(buf, 0, (int)tmplen);
				if ((ret <= 0) || ((size > 0) && (bytesWritten >= size)))
				{
					break;
				}

				SendWRITE(handle, offset, buf, 0, ret);
				if (ResponseType != Constants.Fxp_Status || (ResponseType == Constants.Fxp_Status && StatusCode != Constants.Fx_Ok))
				{
					break;
				}
				offset += ret;
				bytesWritten += ret;

                OnProgress(new ProgressEventArgs(offset, remainedData));
			}
			SendCLOSE(handle);

			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// ******SFTP protocol implementation ******
		// The protocol is in the Internet draft, this may be found at
		// www.openssh.com/txt/draft-ietf-secsh-filexfer-02.txt

		// SSH_FXP_INIT
		// 1: byte SSH_FXP_INIT(1)
		// 2: uint32 version (protocol version)
		protected void SendINIT()
		{
			CheckConnected();
			Packet.Init();
			Packet.SetBufferSize(BatchSize);
			Packet.PutInt(5);	// length
			Packet.PutByte(Constants.Fxp_Init);
			Packet.PutInt(ClientVersion);
			WritePacket(Constants.Fxp_Init, true);
		}

		// SSH_FXP_REALPATH
		// 1: byte SSH_FXP_REALPATH (16)
		// 2: uint32 id
		// 3: string path
		protected void SendREALPATH(byte[] path)
		{
			SendPathCommand(Constants.Fxp_Realpath, path, false);
		}

		// SSH_FXP_OPEN
		// 1: byte SSH_FXP_OPEN(3)
		// 2: uint32 id
		// 3: string filename
		// 4: uint32 flags
		// 5: ATTRS attributes
		protected void SendOPEN(byte[] path, int mode)
		{
			CheckConnected();
			PutHEAD(Constants.Fxp_Open, 4 + path.Length + 4 + 4); // 4:attach length
			Packet.PutString(path);
			Packet.PutInt(mode);
			Packet.PutInt(0);		// attachments
			WritePacket(Constants.Fxp_Open, false);
		}

		// SSH_FXP_READ
		// 1: byte  SSH_FXP_READ (5)
		// 2: uint32     id
		// 3: string     handle
		// 4: uint64     offset
		// 5: uint32     length
		protected void SendREAD(byte[] handle, long offset, int length)
		{
			PutHEAD(Constants.Fxp_Read, 4 + handle.Length + 8 + 4);
			Packet.PutString(handle);
			Packet.PutLong(offset);
			Packet.PutInt(length);
			WritePacket(Constants.Fxp_Read, false);
		}

		// SSH_FXP_WRITE
		// 1: byte  SSH_FXP_WRITE (6)
		// 2: uint32     id
		// 3: string     handle
		// 4: uint64     offset
		// 5: string     data
		protected void SendWRITE(byte[] handle, long offset, byte[] data, int start, int length)
		{
			PutHEAD(Constants.Fxp_Write, 4 + handle.Length + 8 + 4 + length);
			Packet.PutString(handle);
			Packet.PutLong(offset);
			Packet.PutString(data, start, length);
			WritePacket(Constants.Fxp_Write, false);
		}

		// SSH_FXP_CLOSE
		// 1: byte SSH_FXP_CLOSE(4)
		// 2: uint32 id

		// 3: string handle

		protected void SendCLOSE(byte[] handle)
		{
			SendPathCommand(Constants.Fxp_Close, handle, false);
		}

		// SSH_FXP_MKDIR
		// 1: byte SSH_FXP_MKDIR (14)
		// 2: uint32 id
		// 3: string path
		// 4: ATTRS attributes
		protected void SendMKDIR(byte[] path, SFtpFileAttrs attributes)
		{
            CheckConnected();
			PutHEAD(Constants.Fxp_Mkdir, 4 + path.Length + attributes.SavedLength());
			Packet.PutString(path);
			attributes.Save(Packet);
			WritePacket(Constants.Fxp_Mkdir, false);
		}

		// SSH_FXP_RMDIR
		// 1: byte SSH_FXP_RMDIR (15)
		// 2: uint32 id
		// 3: string path
		protected void SendRMDIR(byte[] path)
		{
			SendPathCommand(Constants.Fxp_Rmdir, path, false);
		}

		// SSH_FXP_REMOVE
		// 1: byte SSH_FXP_REMOVE (13)
		// 2: uint32 id
		// 3: string filename
		protected void SendREMOVE(byte[] path)
		{
			SendPathCommand(Constants.Fxp_Remove, path, false);
		}

		// SSH_FXP_STAT
		// 1: byte SSH_FXP_STAT (17)
		// 2: uint32 id
		// 3: string path
		protected void SendSTAT(byte[] path, bool silent)
		{
			SendPathCommand(Constants.Fxp_Stat, path, silent);
		}

		// SSH_FXP_SETSTAT
		// 1: byte SSH_FXP_SETSTAT (9)
		// 2: uint32 id
		// 3: string path
		// 4: ATTRS attributes

		protected void SendSETSTAT(byte[] path, SFtpFileAttrs attributes)
		{
			CheckConnected();
			PutHEAD(Constants.Fxp_Setstat, 4 + path.Length + attributes.SavedLength());
			Packet.PutString(path);
			attributes.Save(Packet);
			WritePacket(Constants.Fxp_Setstat, false);
		}

		// SSH_FXP_READLINK
		// 1: byte SSH_FXP_READLINK (19)
		// 2: uint32 id
		// 3: string path
		protected void SendREADLINK(byte[] linkPath)
		{
			SendPathCommand(Constants.Fxp_Readlink, linkPath, false);
		}

		// SSH_FXP_OPENDIR
		// 1: byte SSH_FXP_OPENDIR (11)
		// 2: uint32 id
		// 3: string path
		protected void SendOPENDIR(byte[] path)
		{
			SendPathCommand(Constants.Fxp_Opendir, path, false);
		}
		
		// SSH_FXP_READDIR
		// 1: byte SSH_FXP_READDIR (12)
		// 2: uint32 id
		// 3: string path
		protected void SendREADDIR(byte[] path)
		{
			PutHEAD(Constants.Fxp_Readdir, 4 + path.Length);
			Packet.PutString(path);
			WritePacket(Constants.Fxp_Readdir, false);
		}

		// SSH_FXP_RENAME
		// 1: byte SSH_FXP_RENAME (18)
		// 2: uint32 id
		// 3: string oldpath
		// 4: string newpath
		protected void SendRENAME(byte[] oldPath, byte[] newPath)
		{
			SendPathCommand(Constants.Fxp_Rename, oldPath, newPath);
		}

		//SSH_FXP_SYMLINK
		// 1: byte SSH_FXP_SYMLINK (20)
		// 2: uint32 id
		// 3: string linkpath
		// 4: string targetpath
		// So, here we have linkPath = symlink(targetPath)
		// This is what is called
		//    [-----target-----]
		// a) [----path-name----]
		//    [----link-----]
		// b) [---------name------------]
		// from the Unix readlink(1) man page
		protected void SendSYMLINK(byte[] linkPath, byte[] targetPath)
		{
			SendPathCommand(Constants.Fxp_Symlink, linkPath, targetPath);
		}

		protected bool HasProgressEventHandlers()
		{
			return ((ProgressEventHandler)Events[progress] != null);
		}

		// Generates full path
		protected string GetFullPath(string path)
		{
			if (!path.Equals(".") && !path.StartsWith("/"))
			{
                if (CurrentDir != "/")
                {
                    return CurrentDir + "/" + path;
                }
				return CurrentDir + path;
			}
			return path;
		}

		// The SFTP packet format is: uint32 length; byte type; byte array data.

		// Initializes a packet buffer and fills a header
		protected void PutHEAD(byte type, int length)
		{
			Packet.Init();
			Packet.ExtendBufferSize(9 + length);
			Packet.PutInt(5 + length);
			Packet.PutByte(type);
			Packet.PutInt(requestId);
			requestId += 1;
		}

		// Sends a request to the server; packet building should be finished.
		// Returns the response length and sets ResponseType & StatusCode properties
		protected int WritePacket(int fxp, bool silent) 
		{
            using (var stream = new MemoryStream())
            {
                var conn = Connection;
                stream.Write(Packet.Buffer, 0, Packet.GetIndex());
                stream.Seek(0, SeekOrigin.Begin);
                conn.WriteData(stream);
                OnCommandSent(new SFtpCommandEventArgs(fxp, stream));

                int length;
                try
                {
                    stream.SetLength(0);
                    ResponseType = 0;
                    StatusCode = 0;
                    do
                    {
                        stream.Seek(0, SeekOrigin.End);
                        conn.ReadData(stream);
                        stream.Seek(0, SeekOrigin.Begin);
                        length = GetResponse(stream);
                        if (!silent)
                        {
                            CheckError();
                        }
                    } while (stream.Length < length + 4);
                }
                finally
                {
                    OnResponseReceived(new SFtpCommandEventArgs(fxp, stream));
                }

                return length;
            }
		}

		protected virtual void OpenChannel()
		{
			CheckDemo();
			SendINIT();
			if (ResponseType != Constants.Fxp_Version)
			{
				throw new SFtpClientError("Cannot receive the protocol version", Constants.Fx_Failure);
			}
			ServerVersion = Packet.GetInt();			
			
			ChangeCurrentDir(".");
			RootDir = CurrentDir;
		}

		protected virtual void OnCommandSent(SFtpCommandEventArgs e)
		{
			if (Events[SFtp.commandSent] != null)
			{
				((SFtpCommandEventHandler)Events[SFtp.commandSent])(this, e);
			}
		}

		protected virtual void OnResponseReceived(SFtpCommandEventArgs e)
		{
			if (Events[SFtp.responseReceived] != null)
			{
				((SFtpCommandEventHandler)Events[SFtp.responseReceived])(this, e);
			}
		}

		protected virtual void OnProgress(ProgressEventArgs e)
		{
			if (Events[SFtp.progress] != null)
			{
                ((ProgressEventHandler)Events[SFtp.progress])(this, e);
			}
		}

		protected virtual void OnDirectoryListing(SFtpDirectoryListingEventArgs e)
		{
			if (Events[SFtp.directoryListing] != null)
			{
				((SFtpDirectoryListingEventHandler)Events[SFtp.directoryListing])(this, e);
			}
		}

		protected override void InternalOpen()
		{
			base.InternalOpen();
			OpenChannel();
		}

		protected override string GetSubSystem()
		{
			return SFtp.subSystemName;
		}

		protected Packet Packet
		{
			get;
		}

		protected int ResponseType
		{
			get;
			private set;
		}

		protected int StatusCode
		{
			get;
			private set;
		}

        #region Demo requirement

        private void CheckDemo() { }

        private void TimerCallback(object state)
		{
			isTimerExpired = true;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

		#endregion

		public SFtp()
		{
            var version = (Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";
            var assName = "System.Windows.Forms, Version=" + version
                + ", Culture=neutral, PublicKeyToken=b77a5c561934e089";
			Assembly ass = Assembly.Load(assName);
            var type = ass.GetType(
                "System.Windows.Forms.SystemInformation");
            isUnderUI = (bool)type.InvokeMember("UserInteractive",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty,
                null, null, null);

            if (!isUnderUI)
            {
                timer = new System.Threading.Timer(TimerCallback, null, 30 * 60 * 1000, 30 * 60 * 1000);
            }
			isTimerExpired = false;

			// protocol variables
			Packet = new Packet();
			requestId = 0;
			RootDir = "";
			CurrentDir = "";
			ServerVersion = 0;
			fileAttributes = null;
        }

		// Changes the current remote directory
		public void ChangeCurrentDir(string newDir)
		{
			string dir = GetFullPath(newDir);
			SendREALPATH(Translator.GetBytes(dir, CharSet));
			if (ResponseType != Constants.Fxp_Name)
			{
				throw new SFtpClientError("The path operation failure", Constants.Fx_Failure);
			}
			Packet.GetInt();
			Packet.GetInt();
			byte[] newDirB = Packet.GetString();
			CurrentDir = Translator.GetString(newDirB, CharSet);
            if (CurrentDir != "/")
            {
			    CurrentDir = FileUtils.RemoveTrailingPathDelimiter(CurrentDir, '/');
            }
		}

		// Changes the current remote directory to the parent directory
		public void ChangeToParentDir()
		{
			ChangeCurrentDir("..");
		}

		// Downloads the file and saves it to the local file
		public void GetFile(string sourceFile, string destinationFile)
		{
			using (Stream stream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				GetFile(sourceFile, stream);
			}
		}

		// Overloaded version of GetFile() method
		// Downloads the file and saves it to the destination stream
		public void GetFile(string sourceFile, Stream destination)
		{
            GetFile(sourceFile, destination, -1, GetFileSizeIfNeed(sourceFile));
		}

		public void GetFile(string sourceFile, Stream destination, long position, long size)
		{
			CheckDemo();
			if (destination.CanSeek) 
			{
				if (position < 0) 
				{
					position = destination.Position;
				}
				if (destination.Length < position)
				{
					destination.SetLength(position);
				}
				destination.Position = position;
			} else 
			{
				position = 0;
			}
			sourceFile = GetFullPath(sourceFile);
			SendOPEN(Translator.GetBytes(sourceFile, CharSet), Constants.Fxf_Read);

			if ((ResponseType != Constants.Fxp_Status) && (ResponseType != Constants.Fxp_Handle))
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
			Packet.GetInt();
			byte[] handle = Packet.GetString();
			long starting_offset = position;
			long total_length = 0;
			int offset = BatchSize - this.GetPacketHeaderSize();

			Connection.InitProgress(0, 0);
			OnProgress(new ProgressEventArgs(starting_offset, size));

			while ((size < 0) || (total_length < size))
			{
				int requestSize = offset;
				if ((size > 0) && (size - total_length < requestSize))
				{
					requestSize = (int)(size - total_length);
				}
				SendREAD(handle, starting_offset, requestSize);	
				if (((ResponseType != Constants.Fxp_Status) && (ResponseType != Constants.Fxp_Data)) ||
					((ResponseType == Constants.Fxp_Status) && (StatusCode == Constants.Fx_Eof)))
				{
					break;
				}
				Packet.GetInt();
				int s, l;
				byte[] data = Packet.GetString(out s, out l);
				destination.Write(data, s, l);
				starting_offset += l;
				total_length += l;

                OnProgress(new ProgressEventArgs(starting_offset, size));
			}
			SendCLOSE(handle);

			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Uploads the local file to the server
		public void PutFile(string sourceFile, string destinationFile)
		{
			using (Stream stream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				PutFile(stream, destinationFile);		
			}
		}

		// Overloaded version of PutFile() method
		// Uploads data from a data source and saves it to the server
		public void PutFile(Stream source, string destinationFile)
		{
			PutFile(source, destinationFile, -1, -1);
		}

		public void PutFile(Stream source, string destinationFile, long position, long size)
		{
			CheckDemo();

			int mode = Constants.Fxf_Write | Constants.Fxf_Creat;
			if (position < 0) 
			{
				mode |= Constants.Fxf_Trunc;
			}
            long offset = 0;
            if (position > 0)
            {
                offset = position;
            }
			source.Position = offset;
			InternalPutData(source, destinationFile, offset, size, mode);
		}

		// Appends data from a source stream to an existing file
		public void AppendFile(Stream source, string destinationFile)
		{
			InternalPutData(source, destinationFile, Math.Max(0L, GetFileSizeSilent(destinationFile)), -1,
				Constants.Fxf_Write | Constants.Fxf_Creat);
		}

		// Creates a new directory
		public void MakeDir(string newDir)
		{
			string dir = GetFullPath(newDir);
			SendMKDIR(Translator.GetBytes(dir, CharSet), new SFtpFileAttrs());
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Deletes empty directory
		public void RemoveDir(string dir)
		{
			string fullPath = GetFullPath(dir);
			SendRMDIR(Translator.GetBytes(fullPath, CharSet));
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Deletes a file
		public void Delete(string fileName)
		{
			string fullPath = GetFullPath(fileName);
			SendREMOVE(Translator.GetBytes(fullPath, CharSet));
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Checks whether a file exists on the server
		public bool FileExists(string fileName)
		{
			string fullPath = GetFullPath(fileName);
			SendSTAT(Translator.GetBytes(fullPath, CharSet), true);
			if (ResponseType == Constants.Fxp_Attrs) 
			{
				return true;
			}
			if (ResponseType == Constants.Fxp_Status)
			{	if ((StatusCode == Constants.Fx_NoSuchFile) || 
					(StatusCode == Constants.Fx_NoSuchPath))
				{
					return false;
				}
			}
			CheckError();
			throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
		}

		// Renames a file or directory
		public void Rename(string currentName, string newName)
		{
            if (ServerVersion < Constants.FxV_2)
            {
                throw new SFtpClientError(
                    "The server is too old to support this operation", Constants.Fx_Failure);
            }
			string fullName = GetFullPath(currentName);
			string newFullName = GetFullPath(newName);
			SendRENAME(Translator.GetBytes(fullName, CharSet),
				Translator.GetBytes(newFullName, CharSet));
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Obtains attributes for a given file
		public SFtpFileAttrs GetFileAttributes(string fileName)
		{
			string fullPath = GetFullPath(fileName);
			SendSTAT(Translator.GetBytes(fullPath, CharSet), false);
			if (ResponseType != Constants.Fxp_Attrs)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
			Packet.GetInt();
			FileAttributes.Load(Packet);
			return FileAttributes;
		}

		// Obtains permissions for a given file
		public SFtpFilePermissions GetFilePermissions(string fileName)
		{
			return GetFileAttributes(fileName).Permissions;
		}

		// Obtains the size in bytes for a given file
		public long GetFileSize(string fileName)
		{
			return GetFileAttributes(fileName).Size;
		}

		// Sets the attributes for a given file
		public void SetFileAttributes(string fileName, SFtpFileAttrs attributes)
		{
			string fullPath = GetFullPath(fileName);
			SendSETSTAT(Translator.GetBytes(fullPath, CharSet), attributes);
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// Sets the permissions for a given file
		public void SetFilePermissions(string fileName, SFtpFilePermissions permissions)
		{
			SFtpFileAttrs attrs = new SFtpFileAttrs();
			attrs.SetPermissions(permissions);
			SetFileAttributes(fileName, attrs);
		}

		// Makes a link to the target name with a new link name
		// It is something like linkName = link(targetName)
		public void MakeLink(string linkName, string targetName)
		{
            if (ServerVersion < Constants.FxV_2)
            {
                throw new SFtpClientError(
                    "The server is too old to support this operation", Constants.Fx_Failure);
            }
			string fullLinkPath = GetFullPath(linkName);
			string fullTargetPath = GetFullPath(targetName);
			SendSYMLINK(Translator.GetBytes(fullLinkPath, CharSet),
				Translator.GetBytes(fullTargetPath, CharSet));
			if (ResponseType != Constants.Fxp_Status)
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
		}

		// REtrieves the target for a symbolic link (the link is actually a file
		// containing the path to the target).
		public string ReadLink(string linkName)
		{
            if (ServerVersion < Constants.FxV_2)
            {
                throw new SFtpClientError(
                    "The server is too old to support this operation", Constants.Fx_Failure);
            }
            string fullLinkPath = GetFullPath(linkName);
			SendREADLINK(Translator.GetBytes(fullLinkPath, CharSet));
			if ((ResponseType != Constants.Fxp_Status) && (ResponseType != Constants.Fxp_Name))
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
			Packet.GetInt();
			Packet.GetInt();
			return Translator.GetString(Packet.GetString(), CharSet);
		}

		// Returns the contents of a given directory
		public string[] GetList(string filePath, bool details)
		{
			string fullPath = GetFullPath(filePath);
			SendOPENDIR(Translator.GetBytes(fullPath, CharSet));
			if ((ResponseType != Constants.Fxp_Status) && (ResponseType != Constants.Fxp_Handle))
			{
				throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
			}
			Packet.GetInt();
			byte[] handle = Packet.GetString();
			StringCollectionEx list = new StringCollectionEx();

			Connection.InitProgress(0, 0);
			while (true)
			{
				SendREADDIR(handle);
				if ((ResponseType != Constants.Fxp_Status) && (ResponseType != Constants.Fxp_Name))
				{
					throw new SFtpClientError("The operation failure", Constants.Fx_Failure);
				}
				if ((ResponseType == Constants.Fxp_Status) && (StatusCode == Constants.Fx_Eof))
				{
					break;
				}
				Packet.GetInt();
				int num = Packet.GetInt();
				while (num > 0)
				{
					string fileName = Translator.GetString(Packet.GetString(), CharSet);
					byte[] longName = Packet.GetString();
					list.Add(details ? Translator.GetString(longName, CharSet) : fileName);
					OnDirectoryListing(new SFtpDirectoryListingEventArgs(fileName, 
						new SFtpFileAttrs(Packet)));
					num--;
				}
			}
			SendCLOSE(handle);

			return list.ToArray();
		}

		// Returns the list of files in the current directory
		public string[] GetList(string filePath)
		{
			return GetList(filePath, true);
		}

		// Returns the list of files in the current directory
		public string[] GetList()
		{
			return GetList("", true);
		}

		// Returns the current directory path
		[Browsable(false)]
		public string CurrentDir
		{
			get;
			private set;
		}

		// Returns the SFTP server root directory
		[Browsable(false)]
		public string RootDir
		{
			get;
			private set;
		}

		// Returns negotiated protocol version between client and server
		[Browsable(false)]
		public int ServerVersion
		{
			get;
			private set;
		}

		// Returns the file attributes obtained by the last query
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SFtpFileAttrs FileAttributes
		{
			get 
			{
				if (fileAttributes == null)
				{
					fileAttributes = new SFtpFileAttrs();
				}
				return this.fileAttributes;
			}
		}

		// Sent when the command has been sent to the server
		public event SFtpCommandEventHandler CommandSent
		{
			add { Events.AddHandler(commandSent, value); }
			remove { Events.RemoveHandler(commandSent, value); }
		}

		// Sent when the result has been received by the client
		public event SFtpCommandEventHandler ResponseReceived
		{
			add { Events.AddHandler(responseReceived, value); }
			remove { Events.RemoveHandler(responseReceived, value); }
		}

		// Indicates progress of file exchanging
		public event ProgressEventHandler Progress
		{
			add { Events.AddHandler(SFtp.progress, value); }
			remove { Events.RemoveHandler(SFtp.progress, value); }
		}

		// Indicates listing of the remote directory
		public event SFtpDirectoryListingEventHandler DirectoryListing
		{
			add { Events.AddHandler(SFtp.directoryListing, value); }
			remove { Events.RemoveHandler(SFtp.directoryListing, value); }
		}

    }
}
