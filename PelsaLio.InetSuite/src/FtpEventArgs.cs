/*
 * Defines the argument types passed with FTP server events. Each one carries the
 * FtpCommandConnection it concerns, and FtpStatusEventArgs adds a Success flag and an
 * ErrorMessage. Properties with public setters, such as Stream, Account, HelpText, Response,
 * StatusCode, Result and Handled, can be changed by a handler so that the code raising the event
 * can read them afterwards. Properties with private setters are fixed by the constructor.
 */
using System;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The connection is fixed at construction and shared by every derived type below.
	/// </summary>
	public class FtpConnectionEventArgs : EventArgs
	{
		public FtpConnectionEventArgs(FtpCommandConnection connection) {
			Connection = connection;
		}

		public FtpCommandConnection Connection { get; private set; }
	}

	public class FtpStatusEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// ErrorMessage starts as an empty string rather than null, and Success starts as whatever
		/// the caller passes.
		/// </summary>
		public FtpStatusEventArgs(FtpCommandConnection connection, bool success) : base(connection) {
			Success = success;
			ErrorMessage = "";
		}

		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class FtpGetFileEventArgs : FtpStatusEventArgs
	{
		/// <summary>
		/// Stream starts null, so a reader sees no stream until a handler assigns one.
		/// </summary>
		public FtpGetFileEventArgs(FtpCommandConnection connection, string fileName, bool success) : base(connection, success) {
			FileName = fileName;
			Stream = null;
		}

		public string FileName { get; private set; }
		public Stream Stream { get; set; }
	}

	/// <summary>
	/// Derives from the get-file arguments, so it also carries Stream, Success and ErrorMessage; it
	/// only adds Overwrite.
	/// </summary>
	public class FtpPutFileEventArgs : FtpGetFileEventArgs
	{
		public FtpPutFileEventArgs(FtpCommandConnection connection, string fileName, bool overwrite, bool success) : base(connection, fileName, success) {
			Overwrite = overwrite;
		}

		public bool Overwrite { get; private set; }
	}

	/// <summary>
	/// The two constructors differ only in ErrorMessage: the shorter one sets it to an empty
	/// string.
	/// </summary>
	public class FtpFileTransferEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public FtpFileTransferEventArgs(FtpCommandConnection connection, string fileName, long fileSize, FtpFileTransferStatus status, string errorMessage) : base(connection) {
			FileName = fileName;
			FileSize = fileSize;
			Status = status;
			ErrorMessage = errorMessage;
		}

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public FtpFileTransferEventArgs(FtpCommandConnection connection, string fileName, long fileSize, FtpFileTransferStatus status) : base(connection) {
			FileName = fileName;
			FileSize = fileSize;
			Status = status;
			ErrorMessage = "";
		}

		public FtpFileTransferStatus Status { get; set; }

		public string ErrorMessage { get; set; }
		/// <summary>
		/// Neither constructor sets this, so it stays null until assigned.
		/// </summary>
		public string ResponseMessage { get; set; }
		public string FileName { get; private set; }
		public long FileSize { get; set; }
	}

	/// <summary>
	/// Does not derive from FtpStatusEventArgs, so it has no Success or ErrorMessage. Its Source
	/// stream is fixed by the caller.
	/// </summary>
	public class FtpPutFileReadyEventArgs : FtpConnectionEventArgs
	{
		public FtpPutFileReadyEventArgs(FtpCommandConnection connection, string fileName, System.IO.Stream source) : base(connection) {
			FileName = fileName;
			Source = source;
		}

		public string FileName { get; private set; }
		public System.IO.Stream Source { get; private set; }
	}

	public class FtpAuthenticateEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// Account, IsAuthorized and Handled start from the caller's values and stay writable.
		/// UserName and Password cannot be changed.
		/// </summary>
		public FtpAuthenticateEventArgs(FtpCommandConnection connection, FtpUserAccountItem account, string userName, string password, bool isAuthorized, bool handled) : base(connection) {
			Account = account;
			UserName = userName;
			Password = password;
			IsAuthorized = isAuthorized;
			Handled = handled;
		}

		public FtpUserAccountItem Account { get; set; }
		public string UserName { get; private set; }
		public string Password { get; private set; }
		public bool IsAuthorized { get; set; }
		public bool Handled { get; set; }
	}

	public class FtpNameEventArgs : FtpStatusEventArgs
	{
		public FtpNameEventArgs(FtpCommandConnection connection, string name, bool success) : base(connection, success) {
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class FtpFileListEventArgs : FtpStatusEventArgs
	{
		/// <summary>
		/// FileList is fixed as a reference, but the property cannot be replaced by a handler.
		/// </summary>
		public FtpFileListEventArgs(FtpCommandConnection connection, string pathName, string fileMask, bool includeHidden, FtpFileInfoList fileList, bool success) : base(connection, success) {
			PathName = pathName;
			FileMask = fileMask;
			IncludeHidden = includeHidden;
			FileList = fileList;
		}

		public string PathName { get; private set; }
		public string FileMask { get; private set; }
		public bool IncludeHidden { get; private set; }
		public FtpFileInfoList FileList { get; private set; }
	}

	public class FtpRenameEventArgs : FtpStatusEventArgs
	{
		public FtpRenameEventArgs(FtpCommandConnection connection, string currentName, string newName, bool success) : base(connection, success) {
			CurrentName = currentName;
			NewName = newName;
		}

		public string CurrentName { get; private set; }
		public string NewName { get; private set; }
	}

	public class FtpHelpCommandEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// HelpText starts null until a handler supplies an array.
		/// </summary>
		public FtpHelpCommandEventArgs(FtpCommandConnection connection, string parameters) : base(connection) {
			Parameters = parameters;
			HelpText = null;
		}

		public string Parameters { get; private set; }
		public string[] HelpText { get; set; }
	}

	public class FtpSiteCommandEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// StatusCode starts as the value passed in, and a handler may overwrite it along with
		/// Response, which starts null.
		/// </summary>
		public FtpSiteCommandEventArgs(FtpCommandConnection connection, string parameters, int statusCode) : base(connection) {
			Parameters = parameters;
			Response = null;
			StatusCode = statusCode;
		}

		public string Parameters { get; private set; }
		public string[] Response { get; set; }
		public int StatusCode { get; set; }
	}

	public class FtpGetFullPathEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// Handled starts false and Result starts empty, so a handler must set both to supply a
		/// path.
		/// </summary>
		public FtpGetFullPathEventArgs(FtpCommandConnection connection, string rootDir, string currentDir, string pathName) : base(connection) {
			RootDir = rootDir;
			CurrentDir = currentDir;
			PathName = pathName;
			Handled = false;
			Result = "";
		}

		public string RootDir { get; private set; }
		public string CurrentDir { get; private set; }
		public string PathName { get; private set; }
		public string Result { get; set; }
		public bool Handled { get; set; }
	}

	public class FtpCreateUserAccountEventArgs : FtpConnectionEventArgs
	{
		/// <summary>
		/// Account starts null, so a reader gets no account unless a handler creates one.
		/// </summary>
		public FtpCreateUserAccountEventArgs(FtpCommandConnection connection, string userName) : base(connection) {
			UserName = userName;
			Account = null;
		}

		public string UserName { get; private set; }
		public FtpUserAccountItem Account { get; set; }
	}
}
