/*
 * Holds the per-session state of one FTP command connection: login state, user, root and current
 * directory, transfer mode, structure and type, data endpoint, and the data connection currently
 * attached. The constructor creates dataLock and then calls InitParams, which resets every setting
 * to its default. AssignDataConnection swaps the data connection under dataLock and resets
 * dataPosition. Dispose calls it with null so that any attached data connection is closed and
 * disposed before the base class is disposed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace PelsaLio.InetSuite
{
	[
		SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification="TCPClient is disposed, when is changed")
	]
	public class FtpCommandConnection : CommandConnection
	{
		/// <summary>
		/// Guards DataConnection and dataPosition so that a swap and its reset happen together; it
		/// is set in the constructor before any call can reach AssignDataConnection, because lock
		/// on a null reference throws.
		/// </summary>
		internal object dataLock;

		internal bool isAuthorized;
		internal string userName;
		internal string rootDir;
		internal FtpTransferMode transferMode;
		internal FtpTransferStructure transferStructure;
		internal FtpTransferType transferType;
		internal long dataPosition;
		internal bool passiveMode;
		internal int dataPort;
		internal IPAddress dataIP;
		internal string currentDir;
		internal string currentName;
		internal bool dataProtection;
		internal int dataBitsPerSec;

		/// <summary>
		/// Closes and disposes any current data connection before storing the new one, so at most
		/// one is held at a time. Passing null only releases the current one. dataPosition goes
		/// back to 0 in both cases.
		/// </summary>
		internal void AssignDataConnection(TcpConnection connection) {
			lock (dataLock) {
				if (DataConnection != null) {
					DataConnection.Close(true);
					DataConnection.Dispose();
					DataConnection = null;
				}
				DataConnection = connection;
				dataPosition = 0;
			}
		}

		/// <summary>
		/// Ignores sender and args; it only calls UpdateTimeTicks, whatever the progress values
		/// are.
		/// </summary>
		internal void DoProgress(object sender, ProgressEventArgs args) {
			UpdateTimeTicks();
		}

		/// <summary>
		/// Releases the data connection only when disposing is true, and always before base.Dispose
		/// runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				AssignDataConnection(null);
			}
			base.Dispose (disposing);
		}

		public FtpCommandConnection() {
			dataLock = new object();
			InitParams();
		}

		/// <summary>
		/// Does not touch DataConnection. A caller that resets the session this way keeps any
		/// attached data connection until AssignDataConnection replaces it. Permissions is set back
		/// to All here, which overrides any earlier value.
		/// </summary>
		public void InitParams() {
			transferMode = FtpTransferMode.Stream;
			transferStructure = FtpTransferStructure.File;
			transferType = FtpTransferType.Ascii;
			currentDir = "/";
			isAuthorized = false;
			Permissions = FtpServerPermissions.All;
			dataPosition = 0;
			currentName = "";
			userName = "";
			rootDir = "";
			dataPort = 0;
			dataIP = null;
			passiveMode = false;
			dataProtection = false;
			dataBitsPerSec = 0;
		}

		public bool IsAuthorized {
			get {return isAuthorized;}
		}

		public string CurrentDir {
			get { return currentDir;}
		}

		public string RootDir {
			get { return rootDir;}
		}

		public long DataPosition {
			get { return dataPosition;}
		}

		public string CurrentName {
			get { return currentName;}
		}

		/// <summary>
		/// Only AssignDataConnection writes this, so replacing it outside the lock is not possible
		/// from other classes.
		/// </summary>
		public TcpConnection DataConnection { get; private set; }

		public FtpTransferMode TransferMode {
			get { return transferMode;}
		}

		public FtpTransferStructure TransferStructure {
			get { return transferStructure;}
		}

		public FtpTransferType TransferType {
			get { return transferType;}
		}

		public string UserName {
			get { return userName;}
		}

		public FtpServerPermissions Permissions { get; set; }

		public IPAddress DataIP {
			get { return dataIP;}
		}

		public int DataPort {
			get { return dataPort; }
		}

		public bool PassiveMode {
			get { return passiveMode; }
		}

		public bool DataProtection {
			get { return dataProtection; }
		}

		/// <summary>
		/// This is the only settable session value besides Permissions. InitParams resets it to 0.
		/// </summary>
		public int DataBitsPerSec {
			get {return dataBitsPerSec;}
			set {dataBitsPerSec = value;}
		}
	}
}
