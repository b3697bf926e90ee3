namespace PelsaLio.InetSuite
{
	using System;
	using System.Drawing;
	using System.Security.Principal;
	using System.IO;
	using System.Timers;

	using System.ComponentModel;
	using System.ComponentModel.Design;

	using PelsaLio.InetSuite.Sspi;


	/// <summary>
	/// Provides the basic members and functionality for creating a custom POP3 server.
	/// </summary>
	[ToolboxBitmap(typeof(Pop3Server), "Resources.Pop3Server.bmp")]
	public class Pop3Server : TcpCommandServer
	{
		/// <summary>
		/// Declares default server name
		/// </summary>
		public const string DefaultServerName = "Mailhouse POP3 service";

		/// <summary>
		/// These objects serve only as keys into the Events list. Their identity matters, not their
		/// value.
		/// </summary>
		private static readonly object authenticate = new object();
		private static readonly object getMailBoxInfo = new object();
		private static readonly object retrieve = new object();
		private static readonly object delete = new object();
		private static readonly object stateChanged = new object();
		private static readonly object reset = new object();
		private static readonly object createUserAccount = new object();
		
		/// <summary>
		/// Represents OK response string
		/// </summary>
		public const string OkResponse = "+OK";
		/// <summary>
		/// Represents ERR response string
		/// </summary>
		public const string ErrResponse = "-ERR";
		/// <summary>
		/// Represents message handling format string
		/// </summary>
		public const string MailBoxInfoFormat = "{0} messages ({1} octets)";

		private System.Threading.Timer timer;
		private bool isTimerExpired;
		private bool isUnderUI;
		internal static bool IsDemo = false;

		#region Basic command handlers

		private void HandleNullCommand(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			RaiseSyntaxError(command);
		}

		/// <summary>
		/// Only the name is stored here; the account is not looked up until PASS.
		/// </summary>
		private void HandleUSER(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Authorization);
			// Plain USER/PASS and APOP are accepted only in UsePlain or UseBoth mode. This matches
			// the greeting, which carries the APOP timestamp only in those modes.
			if (UseAuth != Pop3AuthMode.UsePlain && UseAuth != Pop3AuthMode.UseBoth)
			{
				this.RaiseSyntaxError(command);
			}

			connection.userName = parameters.Parameters;
			this.SendResponse(connection, command, "+OK please send the PASS");
		}

		private void HandlePASS(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Authorization);
			if (UseAuth != Pop3AuthMode.UsePlain && UseAuth != Pop3AuthMode.UseBoth)
			{
				this.RaiseSyntaxError(command);
			}

			// Uses the name stored by the preceding USER. On success the state moves to
			// TRANSACTION; this throws "maildrop already locked" when another session for the same
			// user holds it.
			bool isAuthorized = DoLoginAuthenticate(connection, connection.userName, parameters.Parameters);
			CheckAuthorized(connection, command, isAuthorized);

			ChangeState(connection, command, Pop3ConnectionState.Transaction);

			this.SendResponse(connection, command, "+OK " + CollectMailBoxInfo(connection, MailBoxInfoFormat));
		}

		private void HandleAPOP(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Authorization);
			if (UseAuth != Pop3AuthMode.UsePlain && UseAuth != Pop3AuthMode.UseBoth)
			{
				this.RaiseSyntaxError(command);
			}

			// Exactly two words are required: the user name and the hex digest.
			string[] args = StringUtils.ExtractWords(parameters.Parameters.Trim(), new char[] {' '});
			if (args.Length != 2)
			{
				this.RaiseSyntaxError(command);
			}

			connection.userName = args[0];
			string hash = args[1];

			bool isAuthorized = this.DoPopAuthenticate(connection, connection.userName, hash);
			CheckAuthorized(connection, command, isAuthorized);

			ChangeState(connection, command, Pop3ConnectionState.Transaction);

			this.SendResponse(connection, command, "+OK " + CollectMailBoxInfo(connection, MailBoxInfoFormat));
		}

		private void HandleAUTH(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Authorization);
			if (UseAuth != Pop3AuthMode.UseSASL && UseAuth != Pop3AuthMode.UseBoth)
			{
				this.RaiseSyntaxError(command);
			}

			string authType = StringUtils.UpperCase(StringUtils.Trim(parameters.Parameters));
			// An AUTH with no mechanism lists the enabled mechanisms as a dot-terminated multiline
			// reply.
			if (StringUtils.IsEmpty(authType))
			{
				// if authentication type is not specified, send the list of possible ones
				StringCollectionEx list = new StringCollectionEx();

				if ((SaslFlags & ServerSaslFlags.UseNTLM) > 0)
				{
					list.Add("NTLM");
				}
				if ((SaslFlags & ServerSaslFlags.UseCramMD5) > 0)
				{
					list.Add("CRAM-MD5");
				}

				this.SendResponse(connection, command, OkResponse);
				this.SendMultipleLines(connection, list, ".");
			}
			else if (authType == "CRAM-MD5" && (SaslFlags & ServerSaslFlags.UseCramMD5) > 0)
			{
				// handle CRAM-MD5 authentication
				connection.cramMD5Key = GenCramMD5Key();
				string base64Data = Encoder.EncodeToString(connection.cramMD5Key, EncodeMethod.Base64);

				// Incoming lines are routed to the CRAM-MD5 handler before the challenge is sent,
				// so the client's answer is picked up by that handler.
				this.AcceptLines(connection, new Pop3CommandInfo(command, new Pop3CommandHandler(this.HandleCramMD5)));
				this.SendResponse(connection, command, "+ " + base64Data);
			}
			else if (authType == "NTLM" && (SaslFlags & ServerSaslFlags.UseNTLM) > 0)
			{
				// handle (N)TLM authentication
				connection.AssignNtlm(new NtAuthServerSspi());

				// As with CRAM-MD5, line routing is switched before the "+ OK" prompt goes out.
				this.AcceptLines(connection, new Pop3CommandInfo(command, new Pop3CommandHandler(this.HandleNtlm)));
				this.SendResponse(connection, command, "+ OK");
			}
			else
			{
				this.RaiseSyntaxError(command);
			}
		}

		private void HandleQUIT(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			try
			{
				// Only a session in TRANSACTION passes through UPDATE, which releases its maildrop
				// lock.
				if (connection.ConnectionState == Pop3ConnectionState.Transaction)
				{
					this.ChangeState(connection, command, Pop3ConnectionState.Update);
				}
				// Errors while sending the farewell are swallowed, since the connection is being
				// closed anyway.
				this.SendResponseAndClose(connection, command, "+OK " + ServerName + " connection closed");
			}
			catch (SocketError)
			{
			}
		}

		private void HandleNOOP(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			this.SendResponse(connection, command, OkResponse);
		}
		#endregion

		#region Basic mailbox command handlers

		private void HandleSTAT(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			this.SendResponse(connection, command, "{0} {1} {2}", OkResponse, connection.MailBox.ActiveCount, connection.MailBox.ActiveSize);
		}

		private void HandleRETR(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			int no = StringUtils.StrToIntDef(parameters.Parameters.Trim(), 0);
			if (!connection.MailBox.MessageExists(no))
			{
				RaiseNotFoundError(command);
			}

			StringCollectionEx list = new StringCollectionEx();
			Pop3RetrieveEventArgs e = new Pop3RetrieveEventArgs(connection, no, list, true);
			this.OnRetrieve(e);
			if (!e.Success)
			{
				RaiseNotFoundError(command);
			}

			this.SendResponse(connection, command, "+OK {0}", list.StringsSize);
			this.SendMultipleLines(connection, list, ".");
		}

		private void HandleTOP(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			string[] cmds = StringUtils.ExtractWords(parameters.Parameters.Trim(), new char[] {' '});
			if (cmds.Length < 2)
			{
				RaiseSyntaxError(command);
			}

			// Non-numeric arguments become 0 and are then judged by MessageExists.
			int no = StringUtils.StrToIntDef(cmds[0], 0);
			int linesToSkip = StringUtils.StrToIntDef(cmds[1], 0);
			if (!connection.MailBox.MessageExists(no))
			{
				RaiseNotFoundError(command);
			}

			StringCollectionEx list = new StringCollectionEx();

			Pop3RetrieveEventArgs e = new Pop3RetrieveEventArgs(connection, no, list, true);
			this.OnRetrieve(e);
			if (!e.Success)
			{
				RaiseNotFoundError(command);
			}

			// The count becomes the requested line count plus the header lines up to and including
			// the first empty line. With 3 header lines, a blank line and "TOP 1 5", the value is
			// 5 + 4 = 9. If no empty line exists, every line of the message is counted.
			foreach (string s in list)
			{
				linesToSkip++;
				if (StringUtils.IsEmpty(s))
				{
					break;
				}
			}

			this.SendResponse(connection, command, OkResponse);
			this.SendMultipleLines(connection, list, ".", linesToSkip);
		}

		private void HandleDELE(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			int no = StringUtils.StrToIntDef(parameters.Parameters.Trim(), 0);
			if (!connection.MailBox.MessageExists(no))
			{
				RaiseNotFoundError(command);
			}

			Pop3DeleteEventArgs e = new Pop3DeleteEventArgs(connection, no, true);
			OnDelete(e);
			// A Delete handler can veto by clearing CanDelete. The client then sees "no such
			// message".
			if (!e.CanDelete)
			{
				RaiseNotFoundError(command);
			}

			// The message is only marked here; RSET can undo the mark.
			connection.MailBox.MarkDeleted(no);
			this.SendResponse(connection, command, "{0} message {1} deleted", OkResponse, no);
		}

		private void HandleRSET(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			// The mailbox is reset before the Reset event, so handlers see the restored state.
			connection.MailBox.Reset();
			this.OnReset(new Pop3ConnectionEventArgs(connection));
			this.SendResponse(connection, command, OkResponse);
		}

		private void HandleLIST(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			int no = StringUtils.StrToIntDef(parameters.Parameters.Trim(), 0);
			if (no > 0)
			{
				if (!connection.MailBox.MessageExists(no))
				{
					RaiseNotFoundError(command);
				}

				// Message numbers are 1-based and the mailbox index is 0-based, so "LIST 3" reads
				// MailBox[2]. Zero, negative or non-numeric arguments fall to the full listing.
				this.SendResponse(connection, command, "{0} {1} {2}", OkResponse, no, connection.MailBox[no-1].Size);
			}
			else
			{
				this.SendResponse(connection, command, "{0} {1} {2}", OkResponse, connection.MailBox.ActiveCount, connection.MailBox.ActiveSize);
				StringCollectionEx list = new StringCollectionEx();
				CollectActiveMessages(connection, list);
				this.SendMultipleLines(connection, list, ".");
			}
		}

		private void HandleUIDL(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);
			CheckConnectionState(connection, command, Pop3ConnectionState.Transaction);
			int no = StringUtils.StrToIntDef(parameters.Parameters.Trim(), 0);
			if (no > 0)
			{
				if (!connection.MailBox.MessageExists(no))
				{
					RaiseNotFoundError(command);
				}

				// Same 1-based to 0-based mapping as LIST.
				this.SendResponse(connection, command, "{0} {1} {2}", OkResponse, no, connection.MailBox[no-1].UID);
			}
			else
			{
				this.SendResponse(connection, command, OkResponse);
				StringCollectionEx list = new StringCollectionEx();
				CollectActiveMessageUids(connection, list);
				this.SendMultipleLines(connection, list, ".");
			}
		}
		#endregion

		#region Extended commands handlers
		private void HandleSTLS(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			// STLS is refused when TLS is disabled, implicit, or already active on this
			// connection.
			if (UseTls == ServerTlsMode.None || UseTls == ServerTlsMode.Implicit || connection.IsTls)
			{
				RaiseSyntaxError(command);
			}

			// Connection parameters are cleared before TLS starts, so no login state carries
			// across the switch.
			connection.InitParams();
			this.StartTls(connection);
			this.SendResponse(connection, command, "+OK start TLS negotiation");
		}

		private void HandleHELP(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			string help = StringUtils.GetStringsAsString(HelpText);
			// Help lines are joined into one comma-separated line. "USER\r\nPASS\r\n" becomes
			// "USER, PASS," and then " USER, PASS" after the trailing comma is removed.
			help = help.Replace("\r\n", ", ");
			help = help.Trim();
			if (!StringUtils.IsEmpty(help) && (help[help.Length - 1] == ','))
			{
				help = " " + help.Substring(0, help.Length - 1);
			}
			this.SendResponse(connection, command, OkResponse + help);
		}
		#endregion

		#region Authentication handlers
		/// <summary>
		/// Expects one base64 line decoding to "user digest". A "*" line aborts the exchange. On
		/// any exception the connection is switched back to normal command mode before rethrowing,
		/// so a failed or aborted CRAM-MD5 never leaves the next line routed here.
		/// </summary>
		private void HandleCramMD5(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			try
			{
				string decoded = GetAuthData(connection, parameters.Parameters);

				if (StringUtils.IsEmpty(decoded))
				{
					CheckAuthAbort(connection, "*");
				}
				string[] cmds = StringUtils.ExtractWords(decoded, new char[] {' '});
				if (cmds.Length != 2)
				{
					CheckAuthAbort(connection, "*");
				}

				connection.userName = cmds[0];
				decoded = cmds[1];
		
				bool isAuthorized = DoCramMD5Authenticate(connection, connection.userName, connection.cramMD5Key, decoded);
				CheckAuthorized(connection, command, isAuthorized);
		
				ChangeState(connection, command, Pop3ConnectionState.Transaction);
				this.AcceptCommands(connection);
				this.SendResponse(connection, command, "+OK " + CollectMailBoxInfo(connection, MailBoxInfoFormat));
			}
			catch
			{
				this.AcceptCommands(connection);
				throw;
			}
		}

		/// <summary>
		/// Can take several rounds. While GenChallenge returns false, the stream's contents go back
		/// as a "+ " continuation and the connection stays in line mode for the next client token.
		/// Any exception restores command mode before rethrowing.
		/// </summary>
		private void HandleNtlm(Pop3CommandConnection connection, string command, TcpCommandParams parameters)
		{
			try
			{
				CheckAuthAbort(connection, parameters.Parameters);

				Stream stream = new MemoryStream();
				try
				{
					Encoder.Decode(parameters.Parameters, stream, EncodeMethod.Base64);
					stream.Position = 0;

					if (connection.ntlmAuth.GenChallenge("NTLM", stream))
					{
						// The Windows account name is read while impersonating. RevertUser sits in
						// finally, so it also runs when CheckAuthorized throws on a rejected
						// login.
						connection.ntlmAuth.ImpersonateUser();
						try
						{
							connection.userName = WindowsIdentity.GetCurrent().Name;
							bool isAuthorized = DoNtlmAuthenticate(connection, connection.userName);
							CheckAuthorized(connection, command, isAuthorized);
						}
						finally
						{
							connection.ntlmAuth.RevertUser();
						}

						// The state change happens after reverting, so the maildrop lock check and
						// StateChanged handlers run under the server's own identity.
						ChangeState(connection, command, Pop3ConnectionState.Transaction);

						this.AcceptCommands(connection);
						this.SendResponse(connection, command, "+OK " + CollectMailBoxInfo(connection, MailBoxInfoFormat));
					}
					else
					{
						string base64Data = Encoder.EncodeToString(stream, EncodeMethod.Base64);
						this.SendResponse(connection, command, "+ " + base64Data);
					}
				}
				catch (EncoderError)
				{
					CheckAuthAbort(connection, "*");
				}
				catch (SspiError)
				{
					CheckAuthAbort(connection, "*");
				}
				finally
				{
					stream.Close();
				}
			}
			catch
			{
				this.AcceptCommands(connection);
				throw;
			}
		}

		/// <summary>
		/// A Guard, when present, receives the result and can override it. On rejection the
		/// connection's parameters are cleared before the error is raised.
		/// </summary>
		private void CheckAuthorized(Pop3CommandConnection connection, string command, bool isAuthorized)
		{
			if (Guard != null)
			{
				isAuthorized = Guard.Login(connection.userName, isAuthorized, connection.PeerIP, Port);
			}

			if (!isAuthorized) 
			{
				connection.InitParams();
				RaisePopError(command, "incorrect password or account name");
			}
		}

		/// <summary>
		/// The "*" abort is checked before decoding. A base64 decode failure is treated the same as
		/// an abort.
		/// </summary>
		private string GetAuthData(Pop3CommandConnection connection, string data)
		{
			string decoded = string.Empty;

			try
			{
				CheckAuthAbort(connection, data);
				decoded = Encoder.Decode(data, EncodeMethod.Base64);
			}
			catch (EncoderError)
			{
				CheckAuthAbort(connection, "*");
			}

			return decoded;
		}

		private void CheckAuthAbort(Pop3CommandConnection connection, string data)
		{
			if (StringUtils.Trim(data) == "*") 
			{
				connection.InitParams();
				// The command name is always "AUTH", whatever step raised the abort.
				RaisePopError("AUTH", "authentication aborted");
			}
		}
		#endregion

		#region Helper methods
		private void CheckTlsMode(Pop3CommandConnection connection, string command)
		{
			if (UseTls == ServerTlsMode.ExplicitRequire && !connection.IsTls)
			{
				RaisePopError(command, "Must issue a STLS command first");
			}
		}

		private void CheckConnectionState(Pop3CommandConnection connection, string command, Pop3ConnectionState checkState)
		{
			// Indexed by the enum's numeric value, so this order must match Pop3ConnectionState.
			string[] stateStr = new[] {"AUTHORIZATION", "TRANSACTION", "UPDATE" };

			if (connection.ConnectionState != checkState)
			{
				RaisePopError(command, "that command is valid only in the " + stateStr[(int)checkState] + " state!");
			}
		}

		/// <summary>
		/// Always throws. Every Check and Raise call in the handlers acts as a guard: the code
		/// after it runs only when the check passes.
		/// </summary>
		private void RaisePopError(string command, string message)
		{
			throw new Pop3ServerError(command, "-ERR " + message, -1);
		}

		private void RaisePopError(string command, string message, bool needClose)
		{
			throw new Pop3ServerError(command, "-ERR " + message, -1, needClose);
		}

		private void RaiseSyntaxError(string command)
		{
			RaisePopError(command, "Invalid command");
		}

		private void RaiseNotFoundError(string command)
		{
			RaisePopError(command, "no such message");
		}

		private bool DoLoginAuthenticate(Pop3CommandConnection connection, string userName, string password)
		{
			MailUserAccountItem user = GetUserAccount(connection, userName);

			Pop3AuthenticateEventArgs e = new Pop3AuthenticateEventArgs(connection, user, userName);
			OnAuthenticate(e);

			if (!e.Handled && (e.Account != null))
			{
				return e.Account.Authenticate(password);
			}
			else
			{
				return e.IsAuthorized;
			}
		}

		private bool DoPopAuthenticate(Pop3CommandConnection connection, string userName, string digest)
		{
			MailUserAccountItem user = GetUserAccount(connection, userName);

			Pop3AuthenticateEventArgs e = new Pop3AuthenticateEventArgs(connection, user, userName);
			OnAuthenticate(e);

			if (!e.Handled && (e.Account != null))
			{
				// The digest is compared with MD5 of the per-connection timestamp from the
				// greeting followed by the account password.
				return (Md5.MD5(connection.TimeStamp + e.Account.Password) == digest);
			}
			else
			{
				return e.IsAuthorized;
			}
		}

		private bool DoCramMD5Authenticate(Pop3CommandConnection connection, string userName, string key, string hash)
		{
			MailUserAccountItem user = GetUserAccount(connection, userName);

			Pop3AuthenticateEventArgs e = new Pop3AuthenticateEventArgs(connection, user, userName);
			OnAuthenticate(e);

			if (!e.Handled && (e.Account != null))
			{
				// The key is the challenge stored on the connection when AUTH CRAM-MD5 was issued.
				return (HmacMd5.HMAC_MD5(key, e.Account.Password) == hash);
			}
			else
			{
				return e.IsAuthorized;
			}
		}

		private bool DoNtlmAuthenticate(Pop3CommandConnection connection, string userName)
		{
			MailUserAccountItem user = GetUserAccount(connection, userName);

			Pop3AuthenticateEventArgs e = new Pop3AuthenticateEventArgs(connection, user, userName);
			OnAuthenticate(e);

			// Without a handler the result is true, because the SSPI exchange has already verified
			// the Windows credentials.
			if (e.Handled)
			{
				return e.IsAuthorized;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The lock makes the "already locked" check and the state assignment one step across
		/// connections, so two sessions for the same user cannot both enter TRANSACTION. The
		/// current connection is not yet in TRANSACTION during the check, so it never finds itself.
		/// </summary>
		private void ChangeState(Pop3CommandConnection connection, string command, Pop3ConnectionState newState)
		{
			lock (this)
			{
				if (connection.ConnectionState != newState)
				{
					// Only TRANSACTION holds the maildrop. Moving to UPDATE on QUIT or back to
					// AUTHORIZATION on close releases it for other sessions.
					if (newState == Pop3ConnectionState.Transaction && this.GetConnectionByUser(connection.userName) != null)
					{
						RaisePopError(command, "maildrop already locked", true);
					}

					connection.connectionState = newState;
					this.OnStateChanged(new Pop3ConnectionEventArgs(connection));
				}
			}
		}

		/// <summary>
		/// Names are compared case-insensitively with the invariant culture, regardless of the
		/// CaseInsensitive setting.
		/// </summary>
		private Pop3CommandConnection GetConnectionByUser(string userName)
		{
			foreach(Pop3CommandConnection conn in Connections)
			{
				if ((string.Compare(conn.userName, userName, true,
								System.Globalization.CultureInfo.InvariantCulture) == 0)
					&& (conn.ConnectionState == Pop3ConnectionState.Transaction))
				{
					return conn;
				}
			}
			return null;
		}

		private string GetHostName()
		{
			if (StringUtils.IsEmpty(HostName))
			{
				return HostResolver.GetLocalHost();
			}
			else
			{
				return HostName;
			}
		}

		/// <summary>
		/// The GetMailBoxInfo event runs before the counts are read, so a handler can fill the
		/// mailbox first. Example: 2 messages of 300 octets in total give "2 messages (300
		/// octets)".
		/// </summary>
		private string CollectMailBoxInfo(Pop3CommandConnection connection, string format)
		{
			Pop3MailBoxEventArgs e = new Pop3MailBoxEventArgs(connection, connection.MailBox);
			OnGetMailBoxInfo(e);
			return string.Format(format, connection.MailBox.ActiveCount, connection.MailBox.ActiveSize);
		}

		/// <summary>
		/// Numbers are original positions, so deleted messages leave gaps. With three messages and
		/// #2 deleted, the lines are "1 size" and "3 size".
		/// </summary>
		private void CollectActiveMessages(Pop3CommandConnection connection, StringCollectionEx list)
		{
			list.Clear();
			for (int i = 0; i < connection.MailBox.Count; i++ )
			{
				if (!connection.MailBox[i].IsDeleted)
				{
					list.Add(string.Format("{0} {1}", i+1, connection.MailBox[i].Size));
				}
			}
		}

		private void CollectActiveMessageUids(Pop3CommandConnection connection, StringCollectionEx list)
		{
			list.Clear();
			for (int i = 0; i < connection.MailBox.Count; i++ )
			{
				if (!connection.MailBox[i].IsDeleted)
				{
					list.Add(string.Format("{0} {1}", i+1, connection.MailBox[i].UID));
				}
			}
		}

		private void FillDefaultHelpText()
		{
			this.HelpText = new string[] {	"Valid commands: USER",
				"PASS", "APOP", "AUTH", "QUIT", "NOOP", "HELP", "STAT", "RETR", "TOP",
				"DELE", "RSET", "LIST", "UIDL", "STLS"};
		}
		#endregion

		#region Protected methods
		
		/// <summary>
		/// Returns a user account specified by the user name.
		/// </summary>
		/// <param name="connection">A reference to a Pop3CommandConnection instance where the 
		/// <b>userName</b> was specified.</param>
		/// <param name="userName">User name</param>
		/// <returns>A MailUserAccountItem instance</returns>
		/// <remarks>
		/// The <see cref="CreateUserAccount"/> event is raised first; if it supplies no account,
		/// the account is looked up in the <see cref="UserAccounts"/> collection.
		/// </remarks>
		protected MailUserAccountItem GetUserAccount(Pop3CommandConnection connection, string userName)
		{
			Pop3CreateUserAccountEventArgs e = new Pop3CreateUserAccountEventArgs(connection, userName);
			OnCreateUserAccount(e);
			if (e.Account != null)
			{
				return e.Account;
			}
			else
			{
				return UserAccounts.AccountByUserName(userName);
			}
		}
		#endregion

		#region Overriden members
		
		/// <summary>
		/// Raises the <see cref="TcpServer.ConnectionClosed"/> event.
		/// </summary>
		/// <param name="e">A ConnectionEventArgs instance containing event data</param>
		protected internal override void OnConnectionClosed(ConnectionEventArgs e)
		{
			// Returning a closed connection to AUTHORIZATION releases its maildrop lock and raises
			// StateChanged.
			base.OnConnectionClosed(e);
			Pop3CommandConnection connection = (Pop3CommandConnection)e.Connection;
			ChangeState(connection, string.Empty, Pop3ConnectionState.Authorization);
		}

		/// <summary>
		/// Raises the <see cref="TcpServer.ConnectionAccepted"/> event.
		/// </summary>
		/// <param name="e">A ConnectionAcceptedEventArgs instance containing event data</param>
		protected internal override void OnConnectionAccepted(ConnectionAcceptedEventArgs e)
		{
			base.OnConnectionAccepted(e);
			// When the base class or a handler has already handled the connection, no greeting is
			// sent.
			if (e.Handled)
			{
				return;
			}

			Pop3CommandConnection connection = (Pop3CommandConnection)e.Connection;
			// The timestamp is generated per connection and later combined with the password for
			// APOP.
			connection.timeStamp = GenTimeStamp();

			string responseStr = "+OK " + ServerName + " ready";
			if (UseAuth == Pop3AuthMode.UsePlain || UseAuth == Pop3AuthMode.UseBoth)
			{
				responseStr = responseStr + " " + connection.TimeStamp;
			}

			this.SendResponse(connection, string.Empty, responseStr);
		}

		/// <summary>
		/// Raises the <b>ProcessUnhandledError</b> event.
		/// </summary>
		/// <param name="connection">A reference to the Pop3CommandConnection instance that needs the error processing.</param>
		/// <param name="parameters">A TcpCommandParams instance containing event data</param>
		/// <param name="ex">An Exception instance containing unhandled exception information</param>
		protected override void ProcessUnhandledError(CommandConnection connection, TcpCommandParams parameters, Exception ex)
		{
			// Every unhandled exception produces the same reply; no exception text reaches the
			// client.
			SendResponse(connection, parameters.Command, "-ERR access denied ");
		}

		/// <summary>
		/// Returns an instance of the CommandConnection object 
		/// </summary>
		/// <returns>An instance of CommandConnection</returns>
		protected override UserConnection CreateDefaultConnection()
		{
			return new Pop3CommandConnection();
		}

		/// <summary>
		/// Fills the list of commands supported by the POP3 server.
		/// </summary>
		protected override void GetCommands()
		{
			Commands.Add(new Pop3CommandInfo("USER", new Pop3CommandHandler(this.HandleUSER)));
			Commands.Add(new Pop3CommandInfo("PASS", new Pop3CommandHandler(this.HandlePASS)));
			Commands.Add(new Pop3CommandInfo("APOP", new Pop3CommandHandler(this.HandleAPOP)));
			Commands.Add(new Pop3CommandInfo("AUTH", new Pop3CommandHandler(this.HandleAUTH)));
			Commands.Add(new Pop3CommandInfo("NOOP", new Pop3CommandHandler(this.HandleNOOP)));
			Commands.Add(new Pop3CommandInfo("QUIT", new Pop3CommandHandler(this.HandleQUIT)));
			Commands.Add(new Pop3CommandInfo("RSET", new Pop3CommandHandler(this.HandleRSET)));
			Commands.Add(new Pop3CommandInfo("STAT", new Pop3CommandHandler(this.HandleSTAT)));
			Commands.Add(new Pop3CommandInfo("RETR", new Pop3CommandHandler(this.HandleRETR)));
			Commands.Add(new Pop3CommandInfo("TOP", new Pop3CommandHandler(this.HandleTOP)));
			Commands.Add(new Pop3CommandInfo("DELE", new Pop3CommandHandler(this.HandleDELE)));
			Commands.Add(new Pop3CommandInfo("LIST", new Pop3CommandHandler(this.HandleLIST)));
			Commands.Add(new Pop3CommandInfo("UIDL", new Pop3CommandHandler(this.HandleUIDL)));
			Commands.Add(new Pop3CommandInfo("STLS", new Pop3CommandHandler(this.HandleSTLS)));
			Commands.Add(new Pop3CommandInfo("HELP", new Pop3CommandHandler(this.HandleHELP)));
		}

		/// <summary>
		/// Returns a command that should be used when no other command is applicable.
		/// </summary>
		/// <param name="parameters">Command context information</param>
		/// <returns>A TcpCommandInfo instance containing information for the command processing. 
		/// Returns <b>null</b> if there's no command handler defined.</returns>
		protected override TcpCommandInfo GetNullCommand(TcpCommandParams parameters)
		{
			// Unrecognized commands are mapped to a handler that replies with a syntax error.
			Pop3CommandInfo commandInfo = new Pop3CommandInfo(parameters.Command, new Pop3CommandHandler(this.HandleNullCommand));
			return commandInfo;
		}

		/// <summary>
		/// Raises the <see cref="ComponentManager.Started" /> event.
		/// </summary>
		/// <param name="e">An EventArgs instance containing event data</param>
		protected override void OnStarted(EventArgs e)
		{
			CheckDemo();
			base.OnStarted(e);
		}

		#endregion

		#region Virtual methods

		/// <summary>
		/// Returns a time stamp value that is used when authenticating users.
		/// </summary>
		/// <returns>Time stamp value</returns>
		protected virtual string GenTimeStamp()
		{
			string domain = GetHostName();
			return MailUtils.GenerateMessageID(domain);
		}

		/// <summary>
		/// Returns a key value that is used for the CRAM-MD5 authentication.
		/// </summary>
		/// <returns>CRAM-MD5 key value</returns>
		protected virtual string GenCramMD5Key()
		{
			string domain = GetHostName();
			return MailUtils.GenerateCramMD5Key(domain);
		}

		#endregion

		#region Events
		/// <summary>
		/// Raises the <see cref="CreateUserAccount" /> event.
		/// </summary>
		/// <param name="e">A Pop3CreateUserAccountEventArgs instance containing event data</param>
		protected virtual void OnCreateUserAccount(Pop3CreateUserAccountEventArgs e)
		{
			if (Events[createUserAccount] != null)
				((Pop3CreateUserAccountEventHandler)Events[createUserAccount])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Authenticate" /> event.
		/// </summary>
		/// <param name="e">A Pop3AuthenticateEventArgs instance containing event data</param>
		protected virtual void OnAuthenticate(Pop3AuthenticateEventArgs e)
		{
			if (Events[authenticate] != null)
				((Pop3AuthenticateEventHandler)Events[authenticate])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="GetMailBoxInfo" /> event.
		/// </summary>
		/// <param name="e">A Pop3MailBoxEventArgs instance containing event data</param>
		protected virtual void OnGetMailBoxInfo(Pop3MailBoxEventArgs e)
		{
			if (Events[getMailBoxInfo] != null)
				((Pop3MailBoxEventHandler)Events[getMailBoxInfo])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Retrieve" /> event.
		/// </summary>
		/// <param name="e">A Pop3RetrieveEventArgs instance containing event data</param>
		protected virtual void OnRetrieve(Pop3RetrieveEventArgs e)
		{
			if (Events[retrieve] != null)
				((Pop3RetrieveEventHandler)Events[retrieve])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Delete" /> event.
		/// </summary>
		/// <param name="e">A Pop3DeleteEventArgs instance containing event data</param>
		protected virtual void OnDelete(Pop3DeleteEventArgs e)
		{
			if (Events[delete] != null)
				((Pop3DeleteEventHandler)Events[delete])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="StateChanged" /> event.
		/// </summary>
		/// <param name="e">A Pop3ConnectionEventArgs instance containing event data</param>
		protected virtual void OnStateChanged(Pop3ConnectionEventArgs e)
		{
			if (Events[stateChanged] != null)
				((Pop3ConnectionEventHandler)Events[stateChanged])(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Reset" /> event.
		/// </summary>
		/// <param name="e">A Pop3ConnectionEventArgs instance containing event data</param>
		protected virtual void OnReset(Pop3ConnectionEventArgs e)
		{
			if (Events[reset] != null)
				((Pop3ConnectionEventHandler)Events[reset])(this, e);
		}
		#endregion

		#region Initialization methods
		
		/// <summary>
		/// Re-creates an instance of the Pop3Server class and initializes it with the default values.
		/// </summary>
		protected void Init()
		{
			// Accounts are recreated with case-insensitive user names, and the other POP3 defaults
			// are applied.
			this.UserAccounts = new MailUserAccountList();
			this.UserAccounts.CaseInsensitive = true;

			Port = 110;
			ServerName = DefaultServerName;
			UseAuth = Pop3AuthMode.UseBoth;
			SaslFlags = ServerSaslFlags.UseCramMD5 | ServerSaslFlags.UseNTLM;
			HostName = string.Empty;
			FillDefaultHelpText();
		}
		#endregion

		/// <summary>
		/// Checks the demo period.
		/// </summary>
		private void CheckDemo()
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3Server"/> class.
		/// </summary>
		public Pop3Server()
		{
			// SystemInformation.UserInteractive is read through reflection, so this code needs no
			// compile-time reference to the forms assembly. The assembly version loaded depends on
			// the runtime's major version.
			string systemWindowsFormsVersion = (Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";
			System.Reflection.Assembly formsAssembly = System.Reflection.Assembly.Load("System.Windows.Forms, Version=" + systemWindowsFormsVersion + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			Type systemInformationType = formsAssembly.GetType("System.Windows.Forms.SystemInformation");
			// check environment
			isUnderUI = (bool)systemInformationType.InvokeMember("UserInteractive", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, (System.Reflection.Binder)null, null, null);
			
			if (!isUnderUI)
			{
				// In a non-interactive process the callback is scheduled 30 minutes out. Time
				// values are in milliseconds.
				timer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerCallback), null, 30 * 60 * 1000, 30 * 60 * 1000);
			}
			isTimerExpired = false;
	
			Init();
		}

		/// <summary>
		/// The timer is disposed on its first firing, so the flag is set once.
		/// </summary>
		private void TimerCallback(object state)
		{
			isTimerExpired = true;
			if (timer != null)
			{
				timer.Dispose();
			}
		}

		#region Properties
		/// <summary>
		/// Specifies the POP3 authentication mode.
		/// </summary>
		[DefaultValue(Pop3AuthMode.UseBoth)]
		public Pop3AuthMode UseAuth
		{
			get;
			set;
		}
		
		/// <summary>
		/// Specifies CRAM-MD5 and NTLM flags.
		/// </summary>
		[DefaultValue(ServerSaslFlags.UseCramMD5 | ServerSaslFlags.UseNTLM)]
		public ServerSaslFlags SaslFlags
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a collection that defines user accounts for the POP3 server.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MailUserAccountList UserAccounts
		{
			get;
			private set;
		}

		/// <summary>
		/// Specifies whether user names are case insensitive.
		/// </summary>
		/// <remarks>
		/// This property supersedes the same property on the UserAccounts collection. 
		/// Setting this property modifies the UserAccounts.CaseInsensitive property value 
		/// and vice versa.
		/// </remarks>
		[DefaultValue(true)]
		public bool CaseInsensitive
		{
			// Delegates to UserAccounts, so the two settings cannot diverge.
			get
			{
				return UserAccounts.CaseInsensitive;
			}
			set
			{
				UserAccounts.CaseInsensitive = value;
			}
		}

		/// <summary>
		/// Returns an array of commands that are used to form a HELP response.
		/// </summary>
		[DefaultValue(null)]
		public string[] HelpText
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the host name of the POP3 server.
		/// </summary>
		[DefaultValue("")]
		public string HostName
		{
			get;
			set;
		}
		#endregion

		#region Hidden base properties

		/// <summary>
		/// Specifies the POP3 port number.
		/// </summary>
		[DefaultValue(110)]
		public new int Port
		{
			get
			{
				return base.Port;
			}
			set
			{
				base.Port = value;
			}
		}

		/// <summary>
		/// Specifies name of the POP3 server.
		/// </summary>
		[DefaultValue(DefaultServerName)]
		public new string ServerName
		{
			get
			{
				return base.ServerName;
			}
			set
			{
				base.ServerName = value;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// This event is raised when a new user account is requested by the POP3 server.
		/// </summary>
		/// <remarks>
		/// This event is raised to get an account information for the specified user name. 
		/// The account information is then used to authenticate the user.
		/// </remarks>
		public event Pop3CreateUserAccountEventHandler CreateUserAccount
		{
			add
			{
				Events.AddHandler(createUserAccount, value);
			}
			remove
			{
				Events.RemoveHandler(createUserAccount, value);
			}
		}

		/// <summary>
		/// This event is raised to authenticate a user.
		/// </summary>
		/// <remarks>
		/// This event is raised when a POP3 client tries to authenticate itself with the <b>USER</b> and <b>PASS</b>
		/// commands, the <b>APOP</b> command, or the <b>AUTH CRAM-MD5</b> or <b>AUTH NTLM</b> commands.
		/// <para>
		/// If you set the <b>Handled</b> flag, the value of the <b>IsAuthorized</b> property decides whether the user is authentic.
		/// For <b>AUTH NTLM</b>, the Pop3Server object impersonates the user before raising this event.
		/// </para>
		/// <para>
		/// If the <b>Handled</b> flag is not set and a user account is available, the Pop3Server object
		/// authenticates the user itself by checking the password stored in the account.
		/// The passwords are stored as plain text in the password store.
		/// </para>
		/// <para>
		/// If <b>AUTH NTLM</b> is executed and the <b>Handled</b> flag is not set, the Pop3Server object accepts any user.
		/// </para>
		/// </remarks>
		public event Pop3AuthenticateEventHandler Authenticate
		{
			add
			{
				Events.AddHandler(authenticate, value);
			}
			remove
			{
				Events.RemoveHandler(authenticate, value);
			}
		}

		/// <summary>
		/// This event is raised to get information about user's mailbox.
		/// </summary>
		/// <remarks>
		/// This event is raised when a POP3 client successfully authenticates itself. The EventArgs object
		/// contains information about the user mailbox in its <b>MailBox</b> property.
		/// </remarks>
		public event Pop3MailBoxEventHandler GetMailBoxInfo
		{
			add
			{
				Events.AddHandler(getMailBoxInfo, value);
			}
			remove
			{
				Events.RemoveHandler(getMailBoxInfo, value);
			}
		}

		/// <summary>
		/// This event is raised when the POP3 server needs the content of a message.
		/// </summary>
		public event Pop3RetrieveEventHandler Retrieve
		{
			add
			{
				Events.AddHandler(retrieve, value);
			}
			remove
			{
				Events.RemoveHandler(retrieve, value);
			}
		}

		/// <summary>
		/// This event is raised when a message is deleted from the mail box.
		/// </summary>
		public event Pop3DeleteEventHandler Delete
		{
			add
			{
				Events.AddHandler(delete, value);
			}
			remove
			{
				Events.RemoveHandler(delete, value);
			}
		}

		/// <summary>
		/// This event is raised when POP3 connection state has been changed.
		/// </summary>
		public event Pop3ConnectionEventHandler StateChanged
		{
			add
			{
				Events.AddHandler(stateChanged, value);
			}
			remove
			{
				Events.RemoveHandler(stateChanged, value);
			}
		}

		/// <summary>
		/// This event is raised when the POP3 server resets its state.
		/// </summary>
		public event Pop3ConnectionEventHandler Reset
		{
			add
			{
				Events.AddHandler(reset, value);
			}
			remove
			{
				Events.RemoveHandler(reset, value);
			}
		}
		#endregion
	}
}
