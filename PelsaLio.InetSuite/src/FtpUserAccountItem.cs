using System;
using System.ComponentModel;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the FTP server user account item.
	/// </summary>
	public class FtpUserAccountItem : UserAccountItem
	{
		/// <summary>
		/// Stored without trailing backslashes when set through RootDir; the constructors store the
		/// value as given.
		/// </summary>
		private string rootDir;

		/// <summary>
		/// Instantiates the FtpUserAccountItem class.
		/// </summary>
		public FtpUserAccountItem() {
			// New accounts get full permissions unless told otherwise.
			Permissions = FtpServerPermissions.All;
			rootDir = "";
		}

		
		/// <summary>
		/// Instantiates the FtpUserAccountItem class with the specified arguments.
		/// </summary>
		/// <param name="userName">The user name of the account.</param>
		/// <param name="password">The password of the account.</param>
		/// <param name="displayName">The device-independent display string of the account.</param>
		/// <param name="rootDir">The root directory of the account.</param>
		/// <param name="permissions">The FTP server permissions of the account.</param>
		public FtpUserAccountItem(string userName, string password, string displayName, string rootDir, FtpServerPermissions permissions) : base(userName, password, displayName){
			Permissions = permissions;
			this.rootDir = rootDir;
		}

		
		/// <summary>
		/// Instantiates the FtpUserAccountItem class with the specified arguments.
		/// </summary>
		/// <param name="userName">Represents the user name of the account.</param>
		/// <param name="password">Represents the password of the account.</param>
		public FtpUserAccountItem(string userName, string password) : base(userName, password){
			Permissions = FtpServerPermissions.All;
			rootDir = "";
		}

		/// <summary>
		/// Gets or sets permissions of the account.
		/// </summary>
		[
		DefaultValue(FtpServerPermissions.All)
		]
		public FtpServerPermissions Permissions { get; set; }

		/// <summary>
		/// Gets or sets the root directory of the account.
		/// </summary>
		[
		DefaultValue("")
		]
		public string RootDir {
			get { return rootDir;}
			set {
				if (rootDir != value) {
					// Trailing backslashes are removed so paths can be joined to the root with
					// their own separator; "C:\ftp\\" becomes "C:\ftp". Null is kept as null.
					rootDir = value?.TrimEnd('\\');
				}
			}
		}

		/// <summary>
		/// Zero is the default; the shown code stores the value without checking it.
		/// </summary>
		[
		DefaultValue(0)
		]
		public int BitsPerSec { get; set; }
	}

	/// <summary>
	/// Represents the FTP server user account list.
	/// </summary>
	public class FtpUserAccountList : UserAccountList {
		/// <summary>
		/// Gets the FtpUserAccountItem instance at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the user account item.</param>
		public new FtpUserAccountItem this[int index] {
			get {
				// The cast throws InvalidCastException if the base list holds an item that is not
				// an FtpUserAccountItem.
				return (FtpUserAccountItem)base[index];
			}
		}

		///<summary>
		/// Returns the account associated with the specified user name.
		///</summary>
		///
		///<param name="userName"> The specified user name.</param>
		public new FtpUserAccountItem AccountByUserName(string userName) {
			// The cast throws for an account of another type; a null result from the base passes
			// through as null.
			return (FtpUserAccountItem)base.AccountByUserName(userName);
		}
	}
}
