/*
 * Implements an SMTP server on top of a TCP command server: GetCommands maps each SMTP verb to a
 * handler, and every handler checks and advances a per-connection SmtpConnectionState before
 * replying. Failures are thrown as SmtpServerError carrying the numeric reply code, so the base
 * class can turn them into reply lines. AUTH and DATA switch the connection out of command mode,
 * so the following client lines go to a SASL or message handler; that handler switches back with
 * AcceptCommands. A finished message is stamped with trace headers, offered to MessageReceived,
 * then to MessageRelayed for recipients without a local account, then to MessageDelivered for each
 * local one. Account lookups go through GetUserAccount, which asks the CreateUserAccount event
 * before searching UserAccounts.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Principal;
using System.Drawing;

namespace PelsaLio.InetSuite
{
	[ToolboxBitmap(typeof(SmtpServer), "Resources.SmtpServer.bmp")]
	public class SmtpServer : TcpCommandServer
	{
		/// <summary>
		/// Created only when the process is not user-interactive; it fires once after 1800000 ms
		/// and then disposes itself.
		/// </summary>
		private System.Threading.Timer timer;
		/// <summary>
		/// Set to true by TimerCallback.
		/// </summary>
		private bool isTimerExpired;
		/// <summary>
		/// Result of SystemInformation.UserInteractive, read by reflection in the constructor.
		/// </summary>
		private bool isUnderUI;

		/// <summary>
		/// Reply 503, used when a command arrives in a state that does not allow it.
		/// </summary>
		private static void RaiseBadSequenceError(string command)
		{
			RaiseSmtpError(command, "Bad sequence of commands", 503);
		}

		private static void RaiseSyntaxError(string command)
		{
			RaiseSmtpError(command, "Syntax error in parameters or arguments", 501);
		}

		/// <summary>
		/// Always throws, so no statement after a call to it in the same branch runs; the break
		/// lines after it in the switch statements are never reached. The reply text is the code,
		/// then a space, then the message, for example "503 Bad sequence of commands".
		/// </summary>
		private static void RaiseSmtpError(string command, string message, int code)
		{
			string errorText = String.Format("{0} {1}", code, message);
			throw new SmtpServerError(command, errorText, code);
		}

		/// <summary>
		/// Handler that GetNullCommand returns for any verb not registered in GetCommands; it
		/// answers 500 and repeats the unknown verb.
		/// </summary>
		private void HandleNullCommand(SmtpCommandConnection connection, string command, 
									   TcpCommandParams parameters)
		{
			RaiseSmtpError(command, "Syntax error, command unrecognized: " + command, 500);
		}

		private void HandleEHLO(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			// EHLO is accepted only before any greeting (state Connect); a second EHLO or HELO
			// gets 503 until RSET is sent or the connection is reset.
			this.CheckState(connection, command, SmtpConnectionState.Connect);
			string hostName = parameters.Parameters.Trim();

			if (StringUtils.IsEmpty(hostName)) 
			{
				RaiseSmtpError(command, "EHLO requires domain address", 501);
			}

			connection.hostName = hostName;
			this.ChangeState(connection, SmtpConnectionState.Helo);
			// Only EHLO sets this flag, and HandleAUTH requires it, so a client that greeted with
			// HELO cannot authenticate.
			connection.isEHLO = true;
			
			// With authentication switched off, every greeted client counts as authorized, which
			// makes the relay check in HandleRCPT accept any non-routed recipient.
			if (!this.UseAuth)
			{
				connection.isAuthorized = true;
			}
		
			// Every line except the last starts with "250-", the multi-line continuation form;
			// SendMultipleLines appends lastExt as the closing "250 " line.
			StringCollectionEx extensionsList = new StringCollectionEx();
			extensionsList.Add(String.Format("250-{0} Hello {1}, pleased to meet you", 
				this.GetHostName(), connection.HostName));
			this.GetExtensions(connection, extensionsList);
			// The SIZE line closes the list only when a limit is set, for example MaxDataSize
			// 1048576 gives "250 SIZE 1048576"; with 0 or less the list ends with "250 HELP".
			string lastExt = this.MaxDataSize > 0 ? "250 SIZE " + this.MaxDataSize.ToString() : "250 HELP";

			this.SendMultipleLines(connection, extensionsList, lastExt);
		}
		
		private void HandleHELO(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.CheckState(connection, command, SmtpConnectionState.Connect);
			string hostName = parameters.Parameters.Trim();

			if (StringUtils.IsEmpty(hostName)) 
			{
				RaiseSmtpError(command, "HELO requires domain address", 501);
			}

			// Stored for the greeting reply and for the Received header written in HandleMessage.
			connection.hostName = hostName;
			this.ChangeState(connection, SmtpConnectionState.Helo);

			if (!this.UseAuth)
			{
				connection.isAuthorized = true;
			}
		
			this.SendResponse(connection, command, "250 {0} Hello {1}, pleased to meet you", 
				this.GetHostName(), connection.HostName);
		}

		private void HandleAUTH(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			// With TLS mode ExplicitRequire, AUTH on a plain connection gets 530 before any other
			// check.
			this.CheckTlsMode(connection, command);

			// Rejects a second AUTH after success and AUTH after a HELO greeting; AUTH before any
			// greeting also fails here, because isEHLO is still false.
			if (connection.IsAuthorized || !connection.IsEHLO) 
			{
				RaiseBadSequenceError(command);
			}

			if (!UseAuth)
			{
				RaiseBadSequenceError(command);
			}
			
			// args[0] is the mechanism name and args[1], when present, is the client's initial
			// response.
			string[] args = StringUtils.ExtractQuotedWords(parameters.Parameters);

			if (args.Length == 0)
			{
				RaiseSmtpError(command, "Unrecognized authentication type", 504);
			}

			// Upper-cased so the mechanism name matches in any letter case. A mechanism is
			// accepted only when its SaslFlags bit is set; otherwise control falls through to the
			// 504 reply at the end.
			string authType = StringUtils.UpperCase(args[0]);

			if ((authType == "LOGIN") && (((this.SaslFlags & ServerSaslFlags.UseLogin) > 0)))
			{
				// From here on, client lines go to HandleLogin instead of the command table, until
				// AcceptCommands restores command mode.
				this.AcceptLines(connection, new SmtpCommandInfo(command, new SmtpCommandHandler(HandleLogin)));
				if (args.Length > 1)
				{
					// An initial response (AUTH LOGIN <base64 user>) is handled at once as the
					// user name, so the server skips straight to the Password prompt.
					this.HandleLogin(connection, "LOGIN", new TcpCommandParams("LOGIN", args[1]));
				}
				else
				{
					// The 334 challenge is the Base64 form of the prompt text, and the client
					// answers each prompt with a Base64 line.
					string challenge = Encoder.EncodeToString("Username:", EncodeMethod.Base64);
					this.SendResponse(connection, command, "334 " + challenge);
				}
				return;
			}
			if ((authType == "CRAM-MD5") && (((this.SaslFlags & ServerSaslFlags.UseCramMD5) > 0)))
			{
				this.AcceptLines(connection, new SmtpCommandInfo(command, new SmtpCommandHandler(HandleCramMD5)));

				// The key is kept on the connection because HandleCramMD5 needs it on the next
				// line to check the client's HMAC.
				connection.cramMD5Key = this.GenCramMD5Key();

				string challenge = Encoder.EncodeToString(connection.cramMD5Key, EncodeMethod.Base64);
				this.SendResponse(connection, command, "334 " + challenge);
				return;
			}
			if ((authType == "NTLM") && (((this.SaslFlags & ServerSaslFlags.UseNTLM) > 0)))
			{
				// A new SSPI server context is attached for each NTLM attempt, and HandleNtlm uses
				// it across the handshake lines.
				connection.AssignNtlm(new PelsaLio.InetSuite.Sspi.NtAuthServerSspi());
				this.AcceptLines(connection, new SmtpCommandInfo(command, new SmtpCommandHandler(HandleNtlm)));

				if (args.Length > 1)
				{
					this.HandleNtlm(connection, "NTLM", new TcpCommandParams("NTLM", args[1]));
				}
				else
				{
					// A bare 334 with no challenge invites the client to send its first NTLM
					// token.
					this.SendResponse(connection, command, "334");
				}
				return;
			}

			RaiseSmtpError(command, "Unrecognized authentication type", 504);
		}

		private void HandleNOOP(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.SendResponse(connection, command, "250 OK");
		}
		
		private void HandleQUIT(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			try 
			{
				// Sends 221 and then closes the connection.
				this.SendResponseAndClose(connection, command, "221 " + 
					this.GetHostName() + " closing connection");
			} 
			catch (SocketError) {} // ignore
		}

		private void HandleRSET(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.CheckTlsMode(connection, command);

			// Clears the current mail transaction. A connection that has greeted goes back to
			// Helo, so MAIL can start again; one still in Connect stays there and must greet
			// first.
			connection.Reset();
			if (connection.ConnectionState != SmtpConnectionState.Connect) 
			{
				this.ChangeState(connection, SmtpConnectionState.Helo);
			}
			this.OnReset(new SmtpConnectionEventArgs(connection));
			this.SendResponse(connection, command, "250 Reset state");
		}

		private void HandleSTARTTLS(SmtpCommandConnection connection, string command, 
									TcpCommandParams parameters)
		{
			// STARTTLS is refused with 454 when TLS is off, when the whole connection is already
			// TLS from the start (Implicit), or when this connection has already upgraded.
			if (this.UseTls == ServerTlsMode.None) 
			{
				RaiseSmtpError(command, "TLS not available", 454);
			}

			if ((this.UseTls == ServerTlsMode.Implicit) || (connection.IsTls)) 
			{
				RaiseSmtpError(command, "connection is already secured", 454);
			}

			// Connection parameters are cleared before StartTls; the 220 reply is sent after
			// StartTls has been called.
			connection.InitParams();
			this.StartTls(connection);
			this.SendResponse(connection, command, "220 please start a TLS connection");
		}

		private void HandleHELP(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			// Each HelpText line gets the "214-" continuation prefix and the list closes with "214
			// End Of Help"; an empty HelpText produces only the closing line.
			string[] helpStrings = new string[this.HelpText.Length];
			for (int i = 0; i < this.HelpText.Length; i++) 
			{
				helpStrings[i] = "214-" + this.HelpText[i];
			}
			this.SendMultipleLines(connection, helpStrings, "214 End Of Help");
		}
	
		private void HandleMAIL(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.CheckTlsMode(connection, command);
			// MAIL needs exactly the Helo state, so a second MAIL inside an open transaction gets
			// 503 until RSET or the end of DATA.
			this.CheckState(connection, command, SmtpConnectionState.Helo);

			if (StringUtils.IsEmpty(parameters.Parameters)) 
			{
				RaiseSyntaxError(command);
			}

			// Upper-casing is only used to find "FROM:" in any letter case; the address is then
			// cut from the unmodified text, so its case is kept.
			int pos = StringUtils.UpperCase(parameters.Parameters).IndexOf("FROM:");
			if (pos < 0) 
			{
				RaiseSyntaxError(command);
			}

			string displayName = String.Empty;
			string email = String.Empty;
			EmailAddressList.GetEmailAddressParts(parameters.Parameters.Substring(pos + "FROM:".Length), 
				ref displayName, ref email);
			SmtpMailFromEventArgs e = new SmtpMailFromEventArgs(connection, email, SmtpMailFromAction.Accept);
			// An address with more than one '@' (see IsRoutedMail) starts as Reject, but a
			// MailFrom handler can still change the action. Only the final Action decides the
			// outcome, and a routed address rejected this way gets its own 553 text.
			bool isRoutedMail = this.IsRoutedMail(email);
			if (isRoutedMail)
			{
				e.Action = SmtpMailFromAction.Reject;
			}
			this.OnMailFrom(e);
			
			if (e.Action == SmtpMailFromAction.Accept)
			{
				this.ChangeState(connection, SmtpConnectionState.Mail);
				connection.mailFrom = email;
				this.SendResponse(connection, command, "250 <{0}> Sender ok", email);
			}
			else if (isRoutedMail)
			{
				RaiseSmtpError(command, "This server does not accept routed mail", 553);
			}
			else 
			{
				RaiseSmtpError(command, String.Format("<{0}> Sender not permitted", email), 553);
			}
		}

		private void HandleRCPT(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.CheckTlsMode(connection, command);
			// SmtpConnectionState is tested as bit flags: RCPT is allowed right after MAIL and
			// after earlier RCPTs, which lets a client add several recipients.
			if (((connection.ConnectionState & SmtpConnectionState.Mail) == 0) && 
				((connection.ConnectionState & SmtpConnectionState.Rcpt) == 0))
			{
				RaiseBadSequenceError(command);
			}

			if (StringUtils.IsEmpty(parameters.Parameters)) 
			{
				RaiseSyntaxError(command);
			}

			int pos = StringUtils.UpperCase(parameters.Parameters).IndexOf("TO:");
			if (pos < 0) 
			{
				RaiseSyntaxError(command);
			}

			string displayName = String.Empty;
			string email = String.Empty;

			EmailAddressList.GetEmailAddressParts(parameters.Parameters.Substring(pos + "TO:".Length), 
				ref displayName, ref email);
			
			// The action starts as BadAddress, so an empty or unparsable address ends in the
			// default 500 reply unless a handler changes it.
			SmtpRecipientToEventArgs e = new SmtpRecipientToEventArgs(connection, email, 
				String.Empty, SmtpRcptToAction.BadAddress);

			if (!StringUtils.IsEmpty(email))
			{
				e.Action = SmtpRcptToAction.AddressOk;

				bool isRoutedMail = this.IsRoutedMail(email);

				// The limit is checked before anything else. With MaxRecipients 100, the first 100
				// accepted RCPTs succeed and the 101st gets 452.
				if (connection.RcptToList.Count >= this.MaxRecipients)
				{
					e.Action = SmtpRcptToAction.TooManyAddresses;
				}
				else if (isRoutedMail)
				{
					e.Action = SmtpRcptToAction.RelayDenied;
				}
				else if ((this.GetUserAccount(connection, String.Empty, email) == null) && !connection.IsAuthorized)
				{
					e.Action = SmtpRcptToAction.RelayDenied;
				}
			}

			// The RecipientTo handler sees the computed action and may replace it, for example
			// with Forward plus a ForwardTo address.
			this.OnRecipientTo(e);

			switch (e.Action)
			{
				case SmtpRcptToAction.AddressOk:
				{
					this.ChangeState(connection, SmtpConnectionState.Rcpt);
					connection.RcptToList.Add(email);
					this.SendResponse(connection, command, "250 <{0}> Recipient ok", email);
					break;
				}
				case SmtpRcptToAction.Forward:
				{
					this.ChangeState(connection, SmtpConnectionState.Rcpt);
					// For Forward, the stored recipient is e.ForwardTo, not the address the client
					// sent; the reply still names the client's address.
					connection.RcptToList.Add(e.ForwardTo);
					this.SendResponse(connection, command, "250 <{0}> Recipient ok", email);
					break;
				}
				case SmtpRcptToAction.RelayDenied:
				{
					RaiseSmtpError(command, String.Format("<{0}> Relay denied", email), 550);
					break;
				}
				case SmtpRcptToAction.NotForward:
				{
					RaiseSmtpError(command, String.Format("<{0}> User not local; please try <{1}>", email, e.ForwardTo), 551);
					break;
				}
				case SmtpRcptToAction.TooManyAddresses:
				{
                    RaiseSmtpError(command, "Too many recipients", 452);
					break;
				}
				case SmtpRcptToAction.Disabled:
				{
					RaiseSmtpError(command, String.Format("<{0}> Account disabled", email), 550);
					break;
				}
				default:
				{
					RaiseSmtpError(command, String.Format("<{0}> Invalid address", email), 500);
					break;
				}
			}
		}

		private void HandleDATA(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			this.CheckTlsMode(connection, command);
			// DATA requires the Rcpt state, so it needs at least one accepted recipient.
			this.CheckState(connection, command, SmtpConnectionState.Rcpt);

			this.ChangeState(connection, SmtpConnectionState.Data);
			// Switches the connection to multi-line mode; the lines up to the lone "." terminator
			// arrive in HandleMessage as parameters.RawData.
			this.AcceptMultipleLines(connection, new SmtpCommandInfo(command, 
				new SmtpCommandHandler(HandleMessage)));
			this.SendResponse(connection, command, "354 Start mail input, end with <CRLF>.<CRLF>");
		}

		private void HandleLogin(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			// Any exception here, including the SmtpServerError thrown for a failed or cancelled
			// login, first returns the connection to command mode and is then rethrown, so the
			// client is not left stuck in AUTH line mode.
			try 
			{
				string data = GetAuthData(connection, parameters.Parameters);
				// The empty userName is what marks the first LOGIN step: that line holds the user
				// name, and the next line is treated as the password.
				if (StringUtils.IsEmpty(connection.userName)) 
				{
					connection.userName = data;
					string challenge = Encoder.EncodeToString("Password:", EncodeMethod.Base64);
					this.SendResponse(connection, command, "334 " + challenge);
				}
				else 
				{
					bool isAuthorized = this.DoLoginAuthenticate(connection, connection.userName, 
						data);
					// Throws 535 when login fails, so isAuthorized and the 235 reply are reached
					// only on success.
					this.CheckAuthorized(connection, command, isAuthorized);
					connection.isAuthorized = true;
					this.AcceptCommands(connection);
					this.SendResponse(connection, command, "235 Authentication successful");
				}
			} 
			catch 
			{
				this.AcceptCommands(connection);
				throw;
			}
		}

		private void HandleCramMD5(SmtpCommandConnection connection, string command, 
								   TcpCommandParams parameters)
		{
			try 
			{
				string data = GetAuthData(connection, parameters.Parameters);
				// An empty decoded reply, or one that is not exactly two space-separated words,
				// goes through CheckAuthAbort("*"), which ends authentication with 501.
				if (StringUtils.IsEmpty(data)) 
				{
					this.CheckAuthAbort(connection, "*");
				}

				string[] words = StringUtils.ExtractWords(data, new char[]{' '});
				if (words.Length != 2) 
				{
					this.CheckAuthAbort(connection, "*");
				}

				// The decoded CRAM-MD5 reply has the form "user digest", for example "alice
				// 3f0a...": words[0] becomes the user name and words[1] the digest compared in
				// DoCramMD5Authenticate.
				connection.userName = words[0];
				data = words[1];

				bool isAuthorized = this.DoCramMD5Authenticate(connection, connection.userName, 
					connection.cramMD5Key, data);
				this.CheckAuthorized(connection, command, isAuthorized);
				connection.isAuthorized = true;
				this.AcceptCommands(connection);
				this.SendResponse(connection, command, "235 Authentication successful");
			}
			catch 
			{
				this.AcceptCommands(connection);
				throw;
			}
		}

		private void HandleNtlm(SmtpCommandConnection connection, string command, 
								TcpCommandParams parameters)
		{
			try 
			{
				// A "*" line from the client cancels the handshake before any decoding.
				this.CheckAuthAbort(connection, parameters.Parameters);

				System.IO.Stream stream = new System.IO.MemoryStream();
				
				try 
				{
					try 
					{
						Encoder.Decode(parameters.Parameters, stream, EncodeMethod.Base64);
						stream.Position = 0;

						// GenChallenge returns true once the SSPI handshake is complete. Until
						// then, the stream it was given is Base64-encoded and sent back as the
						// next 334 challenge.
						if (connection.ntlmAuth.GenChallenge("NTLM", stream)) 
						{
							// While impersonating, WindowsIdentity.GetCurrent() returns the
							// authenticated client's Windows account name, which becomes
							// connection.userName. RevertUser runs in the finally block, so the
							// thread stops impersonating even when CheckAuthorized throws.
							connection.ntlmAuth.ImpersonateUser();
							try 
							{
								connection.userName = WindowsIdentity.GetCurrent().Name;
								bool isAuthorized = this.DoNtlmAuthenticate(connection, connection.userName);
								this.CheckAuthorized(connection, command, isAuthorized);
							}
							finally 
							{
								connection.ntlmAuth.RevertUser();
							}

							connection.isAuthorized = true;
							this.AcceptCommands(connection);
							this.SendResponse(connection, command, "235 Authentication successful");
						}
						else 
						{
							string challenge = Encoder.EncodeToString(stream, EncodeMethod.Base64);
							this.SendResponse(connection, command, "334 " + challenge);
						}
					}
					catch (EncoderError) 
					{
						// Malformed Base64 and SSPI failures are both turned into an
						// authentication abort (501) instead of escaping as unhandled errors.
						this.CheckAuthAbort(connection, "*");
					}
					catch(PelsaLio.InetSuite.Sspi.SspiError) 
					{
						this.CheckAuthAbort(connection, "*");
					}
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

		private void HandleMessage(SmtpCommandConnection connection, string command, 
								   TcpCommandParams parameters)
		{
			// Command mode is restored first, so later lines from the client are read as commands
			// whichever way this message ends.
			this.AcceptCommands(connection);
			try 
			{
				// The state returns to Helo, so the client may start another transaction with MAIL
				// on the same connection.
				this.ChangeState(connection, SmtpConnectionState.Helo);

				StringCollectionEx message = parameters.RawData;

				// Three trace lines go at the top: "Received: from <client host> [<client IP>]",
				// "\tby <server host> [<server IP>];" and a tab-indented timestamp. A Message-ID
				// header is added at index 3 only when the headers lack one.
				message.Insert(0, String.Format("Received: from {0} [{1}]", 
					connection.HostName, connection.PeerIP.ToString()));
				message.Insert(1, String.Format("\tby {0} [{1}];", GetHostName(), GetHostIP(connection)));
				message.Insert(2, "\t" + DateUtils.DateTimeToMimeTime(DateTime.Now));

				// The headers are parsed after the trace lines are inserted, so the lookup runs
				// over the inserted lines plus the client's own headers.
				string messageID = this.GetMessageID(message);
				if (StringUtils.IsEmpty(messageID))
				{
					messageID = this.GenMessageID();
					message.Insert(3, "Message-ID: " + messageID);
				}

				SmtpMessageReceivedEventArgs e = new SmtpMessageReceivedEventArgs(connection, 
					connection.MailFrom, connection.RcptToList.ToArray(), message, 
					SmtpMailDataAction.Ok);
				this.OnMessageReceived(e);

				// Each stage runs only if the one before it returned Ok: MessageReceived, then
				// relaying for non-local recipients, then local delivery. The first non-Ok action
				// decides the reply.
				if (e.Action == SmtpMailDataAction.Ok)
				{
					e.Action = this.ProcessRelayed(connection, message);
					if(e.Action == SmtpMailDataAction.Ok)
					{
						// The Return-path line is inserted after relaying, so MessageRelayed
						// handlers get the message without it and MessageDelivered handlers get it
						// with it.
						message.Insert(0, "Return-path: <" + connection.MailFrom + ">");
						e.Action = this.ProcessDelivered(connection, message);
					}
				}

				switch (e.Action)
				{
					case SmtpMailDataAction.Ok:
					{
						this.SendResponse(connection, command, "250 Ok");
						break;
					}
					case SmtpMailDataAction.MailBoxFull:
					{
                        RaiseSmtpError(command, "Requested mail action aborted: exceeded storage allocation", 552);
						break;
					}
					case SmtpMailDataAction.SystemFull:
					{
						RaiseSmtpError(command, "Requested action not taken: insufficient system storage", 452);
						break;
					}
					case SmtpMailDataAction.ProcessingError:
					{
						RaiseSmtpError(command, "Requested action aborted: error in processing", 451);
						break;
					}
					default:
					{
						RaiseSmtpError(command, "Transaction failed", 554);
						break;
					}
				}
			} 
			finally 
			{
				// The transaction (sender and recipient list) is cleared even when an error reply
				// is thrown above.
				connection.Reset();
			}
		}

		/// <summary>
		/// Keys used to store and look up each event's handlers in this.Events; each event has its
		/// own key object.
		/// </summary>
		private static readonly object authenticate = new object();
		private static readonly object reset =  new object();
		private static readonly object mailFrom = new object();
		private static readonly object recipientTo = new object();
		private static readonly object messageReceived = new object();
		private static readonly object stateChanged = new object();
		private static readonly object messageRelayed = new object();
		private static readonly object messageDelivered = new object();
		private static readonly object createUserAccount = new object();

		private bool DoLoginAuthenticate(SmtpCommandConnection connection, string userName, string password)
		{
			MailUserAccountItem account = this.GetUserAccount(connection, userName, String.Empty);

			SmtpAuthenticateEventArgs e = new SmtpAuthenticateEventArgs(connection, account, 
				userName);
			this.OnAuthenticate(e);
			// If no Authenticate handler sets Handled and an account was found, the account checks
			// the password. Otherwise the handler's IsAuthorized is the result, which is its
			// initial value when no account was found and nothing was handled.
			if (!e.Handled && (e.Account != null))
			{
				return e.Account.Authenticate(password);
			}
			return e.IsAuthorized;
		}
			
		private bool DoCramMD5Authenticate(SmtpCommandConnection connection, string userName, string key, string hash)
		{
			MailUserAccountItem account = this.GetUserAccount(connection, userName, String.Empty);

			SmtpAuthenticateEventArgs e = new SmtpAuthenticateEventArgs(connection, account, 
				userName);
			this.OnAuthenticate(e);
			if (!e.Handled && (e.Account != null))
			{
				// Authorized when the HMAC-MD5 of the challenge key under the stored password
				// equals the digest the client sent.
				return CryptUtils.HMAC_MD5(key, e.Account.Password) == hash;
			}
			return e.IsAuthorized;
		}
		
		private bool DoNtlmAuthenticate(SmtpCommandConnection connection, string userName)
		{
			MailUserAccountItem account = this.GetUserAccount(connection, userName, String.Empty);

			SmtpAuthenticateEventArgs e = new SmtpAuthenticateEventArgs(connection, account, 
				userName);
			this.OnAuthenticate(e);
			// The SSPI handshake has already verified the Windows user, so NTLM succeeds unless an
			// Authenticate handler marks the event Handled and sets IsAuthorized to false.
			if (e.Handled)
			{
				return e.IsAuthorized;
			}
			return true;
		}

		/// <summary>
		/// True as soon as a second '@' is seen, for example "a@b@c" is true and "a@b" is false; an
		/// empty string gives false.
		/// </summary>
		private bool IsRoutedMail(string email)
		{
			int atCount = 0;
			foreach (char ch in email)
			{
				if (ch == '@') 
				{
					atCount++;
				}
				if (atCount > 1) 
				{
					return true;
				}
			}
			return false;
		}

		private string GetMessageID(StringCollectionEx message)
		{
			MailHeaderFieldList parser = new MailHeaderFieldList(String.Empty, EncodeMethod.None, 76);
			parser.Parse(0, message);
			return parser.GetFieldValue("Message-ID");
		}
		
		/// <summary>
		/// An empty HostName falls back to the local host name from HostResolver; this name appears
		/// in greetings, trace headers, CRAM-MD5 keys and message IDs.
		/// </summary>
		private string GetHostName()
		{
			if (StringUtils.IsEmpty(HostName))
			{
				return HostResolver.GetLocalHost();
			}
			return HostName;
		}
		
		/// <summary>
		/// A configured LocalBinding is used as the server IP in the Received header; otherwise the
		/// IP of the connection's network stream is used.
		/// </summary>
		private string GetHostIP(SmtpCommandConnection connection)
		{
			if (!StringUtils.IsEmpty(LocalBinding))
			{
				return LocalBinding;
			}
			return connection.NetworkStream.IP.ToString();
		}

		private void GetExtensions(SmtpCommandConnection connection, StringCollectionEx list)
		{
			if (this.UseAuth)
			{
				string authExt = String.Empty;
				// Builds a space-separated list such as "LOGIN CRAM-MD5 NTLM " from the enabled
				// SaslFlags bits; the trailing space is cut off before the list is advertised.
				if ((this.SaslFlags & ServerSaslFlags.UseLogin) > 0)
				{
					authExt += "LOGIN ";
				}
				if ((this.SaslFlags & ServerSaslFlags.UseCramMD5) > 0)
				{
					authExt += "CRAM-MD5 ";
				}
				if ((this.SaslFlags & ServerSaslFlags.UseNTLM) > 0)
				{
					authExt += "NTLM ";
				}
				if (!StringUtils.IsEmpty(authExt))
				{
					authExt = authExt.Substring(0, authExt.Length - 1);
				}
				if (!StringUtils.IsEmpty(authExt))
				{
					// The mechanism list is advertised twice, once as "AUTH <list>" and once as
					// "AUTH=<list>".
					list.Add("250-AUTH " + authExt);
                    list.Add("250-AUTH=" + authExt);
				}
			}

            // STARTTLS is offered only when TLS is configured and this connection is not already
            // encrypted.
            if ((this.UseTls != ServerTlsMode.None) && (!connection.IsTls))
            {
				list.Add("250-STARTTLS");
			}

			// Each custom extension string is sent verbatim after the "250-" prefix.
			if (this.Extensions != null)
			{
				foreach (string extension in this.Extensions)
				{
					list.Add("250-" + extension);
				}
			}
		} 

		/// <summary>
		/// Returns the Base64-decoded line. A "*" line, or text that fails to decode, ends the AUTH
		/// exchange with a 501 thrown by CheckAuthAbort.
		/// </summary>
		private string GetAuthData(SmtpCommandConnection connection, string data)
		{
			string retVal = String.Empty;
			try 
			{
				this.CheckAuthAbort(connection, data);
				retVal = Encoder.Decode(data, EncodeMethod.Base64);
			}
			catch (EncoderError) 
			{
				this.CheckAuthAbort(connection, "*");
			}
			return retVal;
		}

		private void CheckAuthAbort(SmtpCommandConnection connection, string data)
		{
			// Surrounding whitespace is ignored, so " * " also cancels. The connection parameters
			// are cleared and the state forced to Helo before 501 is thrown, so the client can
			// retry AUTH.
			if (StringUtils.Trim(data) == "*") 
			{
				connection.InitParams();
				connection.connectionState = SmtpConnectionState.Helo;
				RaiseSmtpError("AUTH", "Authentication aborted", 501);
			}
		}

		/// <exception cref="SmtpServerError">SmtpServerError</exception>
		private void CheckAuthorized(SmtpCommandConnection connection, 
									 string command, bool isAuthorized)
		{
			// A configured Guard gets the final say: it receives the user name, the verdict so
			// far, the peer IP and the port, and its return value replaces isAuthorized.
			if (this.Guard != null) 
			{
				isAuthorized = this.Guard.Login(connection.userName, isAuthorized, 
					connection.PeerIP, this.Port);
			}
			if (!isAuthorized) 
			{
				// On failure, the same cleanup as an abort runs before 535 is thrown.
				connection.InitParams();
				connection.connectionState = SmtpConnectionState.Helo;
				RaiseSmtpError(command, "Authentication failed", 535);
			}
		}

		private void CheckState(SmtpCommandConnection connection, string command, 
								SmtpConnectionState checkState)
		{
			// The comparison is exact equality, not a flag test, so a connection in a combined or
			// later state fails it.
			if (connection.ConnectionState != checkState) 
			{
				RaiseBadSequenceError(command);
			}
		}

		private void ChangeState(SmtpCommandConnection connection, 
								 SmtpConnectionState newState)
		{
			// StateChanged fires only on a real change; setting the same state again raises no
			// event.
			if (connection.ConnectionState != newState) 
			{
				connection.connectionState = newState;
				this.OnStateChanged(new SmtpConnectionEventArgs(connection));
			}
		}

		private void CheckTlsMode(SmtpCommandConnection connection, string command)
		{
			// Only ExplicitRequire enforces encryption; the None and Implicit modes pass without a
			// check.
			if ((this.UseTls == ServerTlsMode.ExplicitRequire) && (!connection.IsTls))
			{
				RaiseSmtpError(command, "Must issue a STARTTLS command first", 530);
			}
		}

		private void FillDefaultHelpText()
		{
			this.HelpText = new string[] {
				"Commands Supported:",
				"HELO EHLO AUTH HELP QUIT MAIL NOOP RSET RCPT DATA STARTTLS"
			};
		}

        private SmtpMailDataAction ProcessRelayed(SmtpCommandConnection connection, StringCollectionEx message)
        {
			// Collects every recipient that GetUserAccount cannot match to a local account; these
			// are the recipients handed to MessageRelayed.
			StringCollectionEx relayed = new StringCollectionEx();

			for(int index = 0; index < connection.RcptToList.Count; index++)
			{
				string mailTo = connection.RcptToList[index];
				if (this.GetUserAccount(connection, String.Empty, mailTo) == null)
				{
					relayed.Add(mailTo);
				}
			}
			
			// When every recipient is local, no relay event is raised and the result is Ok.
			if (relayed.Count > 0)
			{
				SmtpMessageReceivedEventArgs e = new SmtpMessageReceivedEventArgs(connection, 
					connection.MailFrom, relayed.ToArray(), message, SmtpMailDataAction.Ok);
				this.OnMessageRelayed(e);
				return e.Action;
			}
			return SmtpMailDataAction.Ok;
        }

        private SmtpMailDataAction ProcessDelivered(SmtpCommandConnection connection, StringCollectionEx message)
        {
			SmtpMailDataAction action = SmtpMailDataAction.Ok;

			// Stops at the first recipient whose MessageDelivered handler returns something other
			// than Ok; later recipients get no event, and that action becomes the reply to DATA.
			for(int index = 0; (index < connection.RcptToList.Count) && (action == SmtpMailDataAction.Ok); index++)
			{
				string mailTo = connection.RcptToList[index];
				MailUserAccountItem account = this.GetUserAccount(connection, String.Empty, mailTo);
				// Recipients without a local account are skipped here, because ProcessRelayed has
				// already handled them.
				if (account != null)
				{
					SmtpMessageDeliveredEventArgs e = new SmtpMessageDeliveredEventArgs(connection, 
						connection.MailFrom, mailTo, account, message, action);
					this.OnMessageDelivered(e);
					action = e.Action;
				}
			}
			return action;
        }

		protected MailUserAccountItem GetUserAccount(SmtpCommandConnection connection, string userName, string email)
		{
			SmtpCreateUserAccountEventArgs e = new SmtpCreateUserAccountEventArgs(connection, 
				userName, email);
			// A CreateUserAccount handler can supply an account and skip the built-in list.
			// Otherwise a non-empty userName is looked up by name; when it is empty, the lookup is
			// by email.
			this.OnCreateUserAccount(e);
			if (e.Account != null)
			{
				return e.Account;
			}

			if (!StringUtils.IsEmpty(userName))
			{
				return this.UserAccounts.AccountByUserName(userName);
			}
			return this.UserAccounts.AccountByEmail(email);
		}

		protected virtual string GenCramMD5Key()
		{
			return MailUtils.GenerateCramMD5Key(this.GetHostName());
		}

		protected virtual string GenMessageID()
		{
			return MailUtils.GenerateMessageID(this.GetHostName());
		}

		/// <summary>
		/// Called when a new incoming connection is accepted.
		/// </summary>
		/// <param name="e">A <see cref="ConnectionAcceptedEventArgs">ConnectionAcceptedEventArgs</see> that contains the event data.</param>
		protected internal override void OnConnectionAccepted(ConnectionAcceptedEventArgs e)
		{
			// The base class runs first. If any handler marks the connection Handled, the 220
			// greeting is not sent, which leaves the reply to that handler.
			base.OnConnectionAccepted(e);

			if (e.Handled)
			{
				return;
			}

			this.SendResponse(e.Connection as SmtpCommandConnection, String.Empty, "220 {0} {1}", 
				this.GetHostName(), this.ServerName);
		}

		protected override void ProcessUnhandledError(CommandConnection connection, 
			TcpCommandParams parameters, Exception ex)
		{
			// Any exception that is not an SmtpServerError becomes a generic 451 reply.
			this.SendResponse(connection, parameters.Command, 
				"451 Requested action aborted: unknown server error");
		}

		protected override void ProcessMaxDataSizeError(CommandConnection connection, ref bool handled)
		{
			// Marks the overflow as handled, returns to command mode and, if the client was in
			// DATA, drops the transaction and goes back to Helo, then replies 552.
			handled = true;
			this.AcceptCommands(connection);
			SmtpCommandConnection smtpConnection = (SmtpCommandConnection)connection;
			if (smtpConnection.ConnectionState == SmtpConnectionState.Data)
			{
				smtpConnection.Reset();
				this.ChangeState(smtpConnection, SmtpConnectionState.Helo);
			}
			this.SendResponse(connection, String.Empty, 
				"552 Requested action aborted: exceeded storage allocation");
		}

		protected override UserConnection CreateDefaultConnection()
		{
			return new SmtpCommandConnection();
		}

		/// <summary>
		/// Registers the eleven SMTP verbs with their handlers; any other verb falls through to
		/// GetNullCommand.
		/// </summary>
		protected override void GetCommands()
		{
			this.Commands.Add(new SmtpCommandInfo("EHLO", new SmtpCommandHandler(HandleEHLO)));
			this.Commands.Add(new SmtpCommandInfo("HELO", new SmtpCommandHandler(HandleHELO)));
			this.Commands.Add(new SmtpCommandInfo("AUTH", new SmtpCommandHandler(HandleAUTH)));
			this.Commands.Add(new SmtpCommandInfo("NOOP", new SmtpCommandHandler(HandleNOOP)));
			this.Commands.Add(new SmtpCommandInfo("QUIT", new SmtpCommandHandler(HandleQUIT)));
			this.Commands.Add(new SmtpCommandInfo("RSET", new SmtpCommandHandler(HandleRSET)));
			this.Commands.Add(new SmtpCommandInfo("MAIL", new SmtpCommandHandler(HandleMAIL)));
			this.Commands.Add(new SmtpCommandInfo("RCPT", new SmtpCommandHandler(HandleRCPT)));
			this.Commands.Add(new SmtpCommandInfo("DATA", new SmtpCommandHandler(HandleDATA)));
			this.Commands.Add(new SmtpCommandInfo("HELP", new SmtpCommandHandler(HandleHELP)));
			this.Commands.Add(new SmtpCommandInfo("STARTTLS", new SmtpCommandHandler(HandleSTARTTLS)));
		}

		protected override TcpCommandInfo GetNullCommand(TcpCommandParams parameters)
		{
			return new SmtpCommandInfo(parameters.Command, new SmtpCommandHandler(HandleNullCommand));
		}

		protected override void OnStarted(EventArgs e)
		{
			this.CheckDemo();
			base.OnStarted(e);
		}

		/// <summary>
		/// This event occurs when it is necessary to create a user mail account.
		/// </summary>
		public event SmtpCreateUserAccountEventHandler CreateUserAccount
		{
			add { this.Events.AddHandler(SmtpServer.createUserAccount, value); }
            remove { this.Events.RemoveHandler(SmtpServer.createUserAccount, value); }
		}

		/// <summary>
		/// This event occurs when a client tries to authorize.
		/// </summary>
		public event SmtpAuthenticateEventHandler Authenticate
		{
			add { this.Events.AddHandler(SmtpServer.authenticate, value); }
            remove { this.Events.RemoveHandler(SmtpServer.authenticate, value); }
		}

		/// <summary>
		/// This event occurs when a client connection receives a MAIL FROM command.
		/// </summary>
		public event SmtpMailFromEventHandler MailFrom
		{
			add { this.Events.AddHandler(SmtpServer.mailFrom, value); }
            remove { this.Events.RemoveHandler(SmtpServer.mailFrom, value); }
		}

		/// <summary>
		/// This event occurs when a client connection receives a RCPT TO command.
		/// </summary>
		public event SmtpRecipientToEventHandler RecipientTo
		{
			add { this.Events.AddHandler(SmtpServer.recipientTo, value); }
            remove { this.Events.RemoveHandler(SmtpServer.recipientTo, value); }
		}

		/// <summary>
		/// This event occurs when a new incoming message has been fully received.
		/// </summary>
		public event SmtpMessageReceivedEventHandler MessageReceived
		{
			add { this.Events.AddHandler(SmtpServer.messageReceived, value); }
            remove { this.Events.RemoveHandler(SmtpServer.messageReceived, value); }
		}

		/// <summary>
		/// This event occurs when a relay event is bound for processing.
		/// </summary>
		public event SmtpMessageReceivedEventHandler MessageRelayed
		{
			add { this.Events.AddHandler(SmtpServer.messageRelayed, value); }
            remove { this.Events.RemoveHandler(SmtpServer.messageRelayed, value); }
		}

		/// <summary>
		/// This event occurs when a deliver event is bound for processing.
		/// </summary>
		public event SmtpMessageDeliveredEventHandler MessageDelivered
		{
			add { this.Events.AddHandler(SmtpServer.messageDelivered, value); }
            remove { this.Events.RemoveHandler(SmtpServer.messageDelivered, value); }
		}

		/// <summary>
		/// This event occurs when a client connection is switched to a new state.
		/// </summary>
		public event SmtpConnectionEventHandler StateChanged
		{
			add { this.Events.AddHandler(SmtpServer.stateChanged, value); }
            remove { this.Events.RemoveHandler(SmtpServer.stateChanged, value); }
		}

		/// <summary>
		/// This event occurs when a message has been processed and a client connection is reset to 
		/// an initial state.
		/// </summary>
		public event SmtpConnectionEventHandler Reset
		{
			add { this.Events.AddHandler(SmtpServer.reset, value); }
            remove { this.Events.RemoveHandler(SmtpServer.reset, value); }
		}

		/// <summary>
		/// Each On... method looks up its handler delegate by key and calls it only when one is
		/// registered, so with no subscribers the event arguments keep their initial values.
		/// </summary>
		protected virtual void OnCreateUserAccount(SmtpCreateUserAccountEventArgs e)
		{
			SmtpCreateUserAccountEventHandler eh = (SmtpCreateUserAccountEventHandler)Events[SmtpServer.createUserAccount];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnAuthenticate(SmtpAuthenticateEventArgs e)
		{
			SmtpAuthenticateEventHandler eh = (SmtpAuthenticateEventHandler)Events[SmtpServer.authenticate];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnMailFrom(SmtpMailFromEventArgs e)
		{
			SmtpMailFromEventHandler eh = (SmtpMailFromEventHandler)Events[SmtpServer.mailFrom];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnRecipientTo(SmtpRecipientToEventArgs e)
		{
			SmtpRecipientToEventHandler eh = (SmtpRecipientToEventHandler)Events[SmtpServer.recipientTo];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnMessageReceived(SmtpMessageReceivedEventArgs e)
		{
			SmtpMessageReceivedEventHandler eh = (SmtpMessageReceivedEventHandler)Events[SmtpServer.messageReceived];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnMessageRelayed(SmtpMessageReceivedEventArgs e)
		{
			SmtpMessageReceivedEventHandler eh = (SmtpMessageReceivedEventHandler)Events[SmtpServer.messageRelayed];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnMessageDelivered(SmtpMessageDeliveredEventArgs e)
		{
			SmtpMessageDeliveredEventHandler eh = (SmtpMessageDeliveredEventHandler)Events[SmtpServer.messageDelivered];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnStateChanged(SmtpConnectionEventArgs e)
		{
			SmtpConnectionEventHandler eh = (SmtpConnectionEventHandler)Events[SmtpServer.stateChanged];
			if (eh != null)
				eh(this, e);
		}

		protected virtual void OnReset(SmtpConnectionEventArgs e)
		{
			SmtpConnectionEventHandler eh = (SmtpConnectionEventHandler)Events[SmtpServer.reset];
			if (eh != null)
				eh(this, e);
		}

		/// <summary>
		/// Sets the defaults matching the DefaultValue attributes: port 25, authentication on with
		/// LOGIN, CRAM-MD5 and NTLM, at most 100 recipients per transaction, an empty HostName and
		/// no custom extensions.
		/// </summary>
		protected void Init()
		{
			this.UserAccounts = new MailUserAccountList();
			// Account matching by user name and email ignores case unless CaseInsensitive is set
			// to false.
			this.UserAccounts.CaseInsensitive = true;

			this.Port = 25;
			this.ServerName = DefaultServerName;
			this.UseAuth = true;
			this.SaslFlags = ServerSaslFlags.UseLogin | 
							 ServerSaslFlags.UseCramMD5 | 
							 ServerSaslFlags.UseNTLM;
			this.MaxRecipients = 100;
			this.HostName = "";
			this.Extensions = null;
			this.FillDefaultHelpText();
		}

		public const string DefaultServerName = "Internet Suite SMTP service";

		internal static bool IsDemo = false;

		private void CheckDemo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpServer">SmtpServer</see> class.
		/// </summary>
		public SmtpServer()
		{
			// Loads System.Windows.Forms at run time, choosing the assembly version from the
			// runtime's major version, and reads UserInteractive through reflection rather than a
			// direct call.
			string version = System.Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			System.Reflection.Assembly assembly = System.Reflection.Assembly.Load("System.Windows.Forms, Version=" +
				version + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			isUnderUI = (bool) assembly.GetType("System.Windows.Forms.SystemInformation").InvokeMember(
				"UserInteractive", System.Reflection.BindingFlags.Static | 
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty,
				null, null, null);

			// In a non-interactive process, for example a service, a timer is started with a first
			// fire and period of 1800000 ms.
			if (!isUnderUI)
			{
				timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.TimerCallback), null, 
					1800000, 1800000);
			}
			isTimerExpired = false;

			this.Init();
		}

		private void TimerCallback(object state)
		{
			isTimerExpired = true;
			// Disposed on the first callback, so isTimerExpired is set once and the timer does not
			// fire again.
			if (timer != null) timer.Dispose();
		}

		/// <summary>
		/// Gets a list of mail accounts served by this server.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MailUserAccountList UserAccounts { get; private set; }

		/// <summary>
		/// Specifies whether this object is case-insensitive.
		/// </summary>
		[DefaultValue(true)]
		public bool CaseInsensitive 
		{ 
            // Forwards to the UserAccounts list, so changing it affects every later account
            // lookup.
            get { return this.UserAccounts.CaseInsensitive; }
            set { this.UserAccounts.CaseInsensitive = value; }
		}

		/// <summary>
		/// Gets or sets whether the server should use SMTP Authentication (AUTH command).
		/// </summary>
		[DefaultValue(true)]
		public bool UseAuth { get; set; }

		/// <summary>
		/// Specifies SASL methods supported by this server.
		/// </summary>
		[DefaultValue(ServerSaslFlags.UseLogin | ServerSaslFlags.UseCramMD5 | ServerSaslFlags.UseNTLM)]
		public ServerSaslFlags SaslFlags { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of recipients allowed per mail from transaction.
        /// </summary>
		[DefaultValue(100)]
        public int MaxRecipients { get; set; }

		/// <summary>
		/// Specifies the lines of data returned by this SMTP server when the client 
		/// issues the HELP command.
		/// </summary>
		public string[] HelpText { get; set; }

		/// <summary>
		/// Specifies a list of non-standard ESMTP extensions to send in response to an EHLO command.
		/// </summary>
		[DefaultValue(null)]
		public string[] Extensions { get; set; }

		/// <summary>
		/// Specifies the hostname to use for this server.
		/// </summary>
		[DefaultValue("")]
		public string HostName { get; set; }

		/// <summary>
		/// Gets or sets the TCP port monitored by this server.
		/// </summary>
		[DefaultValue(25)]
		public new int Port 
		{	
			// Redeclared with new so the designer shows a default of 25, while the value is stored
			// in the base class.
			get { return base.Port; }
			set { base.Port = value; }
		}

		/// <summary>
		/// Gets or sets the name of this service server (this name is sent in response to the initial
		/// client connection, for example, 220 [HostName] [ServerName]).
		/// </summary>
		[DefaultValue("Internet Suite SMTP service")]
		public new string ServerName 
		{	
			get { return base.ServerName; }
			set { base.ServerName = value; }
		}
	}
}
