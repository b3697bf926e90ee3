/*
 * Implements an IMAP4rev1 command server on top of TcpCommandServer, turning each client command
 * into parsing, state checks and calls to host-supplied events that hold all mailbox and message
 * storage. GetCommands maps command names to Handle* methods. Most handlers check TLS and
 * connection state, split the parameters, ask GetMailBoxes and GetMessages for data, act through
 * events such as UpdateMessages, AppendMessage or DeleteMessage, and finish with untagged lines
 * and a tagged OK. Errors are thrown as Imap4ServerError by the Raise* helpers, which ends the
 * handler at once. Per-client state lives on the Imap4CommandConnection: login state, selected
 * mailbox, read-only flag, CRAM-MD5 key, NTLM context and pending APPEND data; APPEND and
 * AUTHENTICATE switch the connection to raw-byte or line mode and must return it to command mode
 * with AcceptCommands.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Drawing;
using System.Security.Principal;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Net.Sockets;
using PelsaLio.InetSuite.Sspi;

namespace PelsaLio.InetSuite 
{
    /// <summary>
    /// Represents an IMAP server object.
    /// </summary>
    /// <remarks>Use <see cref="PelsaLio.InetSuite.TcpCommandServer.Start"/> method
    /// to start accepting connections.</remarks>
    [ToolboxBitmap(typeof(Imap4Server), "Resources.Imap4Server.bmp")]
    public class Imap4Server : TcpCommandServer
    {

        #region Events

        /// <summary>
        /// Each static object is only a key into the inherited Events handler list: the add and
        /// remove accessors below store delegates under these keys and the matching On* methods
        /// read them back, so every event needs its own distinct key object.
        /// </summary>
        private static readonly object authenticate = new object();
        private static readonly object stateChanged = new object();
        private static readonly object getMailBoxes = new object();
        private static readonly object updateMailBox = new object();
        private static readonly object createMailBox = new object();
        private static readonly object deleteMailBox = new object();
        private static readonly object renameMailBox = new object();
        private static readonly object getMessages = new object();
        private static readonly object updateMessages = new object();
        private static readonly object deleteMessage = new object();
        private static readonly object getMessageSource = new object();
        private static readonly object searchMessage = new object();
        private static readonly object appendMessage = new object();
        private static readonly object createUserAccount = new object();        

        /// <summary>
        /// Occurs when the server needs the user account for the specified user name
        /// </summary>
        /// <remarks>If no account is returned, the account is looked up in
        /// <see cref="PelsaLio.InetSuite.Imap4Server.UserAccounts"/>.</remarks>
        public event Imap4CreateUserAccountEventHandler CreateUserAccount
        {
            // Handlers of this event are asked first by GetUserAccount for every LOGIN, CRAM-MD5
            // and NTLM attempt; leaving Account null makes the lookup fall back to UserAccounts.
            add { Events.AddHandler(createUserAccount, value); }
            remove { Events.RemoveHandler(createUserAccount, value); }
        }

        /// <summary>
        /// Occurs when a user attempts to login to an account
        /// </summary>
        public event Imap4AuthenticateEventHandler Authenticate
        {
            // Raised by DoLoginAuthenticate, DoCramMD5Authenticate and DoNtlmAuthenticate after
            // the account lookup; setting Handled makes the server take the handler's IsAuthorized
            // instead of running its own password, HMAC or NTLM rule.
            add { Events.AddHandler(authenticate, value); }
            remove { Events.RemoveHandler(authenticate, value);}
        }

        /// <summary>
        /// Occurs when connection state changes. For example client logged in or logged out...
        /// </summary>
        /// <remarks>See <see cref="PelsaLio.InetSuite.Imap4ConnectionState"/> for more details</remarks>
        public event Imap4ConnectionEventHandler StateChanged
        {
            // Raised only from ChangeState and only on a real transition, e.g. LOGIN moving
            // NonAuthenticated to Authenticated, SELECT moving to Selected, and CLOSE moving back
            // to Authenticated.
            add { Events.AddHandler(stateChanged, value); }
            remove { Events.RemoveHandler(stateChanged, value);}
        }

        /// <summary>
        /// Occurs when the server is ready to return list of mailboxes
        /// </summary>
        /// <remarks>When user browses MailBox tree the GetMailBoxes event is called to
        /// obtain the list of mailboxes. In addition you can use GetMailBoxes event to
        /// obtain information about specified mailbox only.</remarks>
        public event Imap4GetMailBoxesEventHandler GetMailBoxes
        {
            // Mailbox commands raise this with a single name and treat the returned count as the
            // answer: CREATE needs 0 entries, while DELETE, the RENAME source, SELECT, EXAMINE,
            // STATUS and SUBSCRIBE need exactly 1. LIST and LSUB raise it without a name and
            // filter the full list themselves.
            add { Events.AddHandler(getMailBoxes, value); }
            remove { Events.RemoveHandler(getMailBoxes, value);}
        }

        /// <summary>
        /// Occurs when any property of <see cref="Imap4MailBoxItem"/> class has been changed
        /// </summary>
        /// <remarks>For example user subscribed/unsubscribed mailbox (see <see cref="Imap4MailBoxItem.IsSubscribed"/>). In this case
        /// you should update data storage settings so changes are saved when application is turned off.</remarks>
        public event Imap4UpdateMailBoxEventHandler UpdateMailBox
        {
            // Raised after SUBSCRIBE or UNSUBSCRIBE change IsSubscribed, and after SELECT, EXAMINE
            // and STATUS copy the recalculated UIDNext back into the item; a false Success turns
            // the command into a NO response.
            add { Events.AddHandler(updateMailBox, value); }
            remove { Events.RemoveHandler(updateMailBox, value);}
        }

        /// <summary>
        /// Occurs when a new mailbox has been created
        /// </summary>
        /// <remarks>Create command was sent and GetMailBoxes event returned no any mailboxes.</remarks>
        public event Imap4MailBoxEventHandler CreateMailBox
        {
            // Raised only after GetMailBoxes returned no mailbox with that name; the handler must
            // set Success or the client receives NO Access denied.
            add { Events.AddHandler(createMailBox, value); }
            remove { Events.RemoveHandler(createMailBox, value);}
        }

        /// <summary>
        /// Occurs when a new mailbox has been deleted
        /// </summary>
        /// <remarks>Delete command was sent and GetMailBoxes event returned previously created mailbox.</remarks>
        public event Imap4MailBoxEventHandler DeleteMailBox
        {
            // Raised only when GetMailBoxes returned exactly one match for the name; zero or
            // several matches stop the command before this point.
            add { Events.AddHandler(deleteMailBox, value); }
            remove { Events.RemoveHandler(deleteMailBox, value);}
        }

        /// <summary>
        /// Occurs when an existing mailbox needs to be renamed
        /// </summary>
        public event Imap4RenameMailBoxEventHandler RenameMailBox
        {
            // Raised only after the old name was found exactly once and the new name was not found
            // at all.
            add { Events.AddHandler(renameMailBox, value); }
            remove { Events.RemoveHandler(renameMailBox, value);}
        }

        /// <summary>
        /// Occurs when a client connects to a mailbox and need to get messages list
        /// </summary>
        /// <remarks>When user brouses 
        /// MailBox tree the GetMailBoxes event is called to
        /// obtain the list of mailboxes. When user connects to a mailbox the event is
        /// called to obtain the list of messages. In addition you can use event to
        /// obtain information about specified messages only</remarks>
        public event Imap4MessagesEventHandler GetMessages
        {
            // Raised with different arguments per command: the whole list for SELECT, EXAMINE and
            // STATUS, a Deleted flag hint for EXPUNGE and CLOSE, the raw criteria for SEARCH, and
            // a message set plus a UID switch for FETCH, STORE and COPY. A handler that already
            // narrowed the list can set Filtered so the server skips its own selection.
            add { Events.AddHandler(getMessages, value); }
            remove { Events.RemoveHandler(getMessages, value);}
        }

        /// <summary>
        /// Occurs when a message status has been changed
        /// </summary>
        public event Imap4MessagesEventHandler UpdateMessages
        {
            // Raised with the whole list by DoUpdateMessages, and with a one-message list after
            // STORE changes flags or FETCH implicitly sets Seen.
            add { Events.AddHandler(updateMessages, value); }
            remove { Events.RemoveHandler(updateMessages, value);}
        }

        /// <summary>
        /// Occurs when client has marked a message for deletion
        /// </summary>
        public event Imap4MessageEventHandler DeleteMessage
        {
            // Raised once per message carrying the Deleted flag when EXPUNGE or CLOSE runs; only
            // EXPUNGE reports the successfully deleted messages back to the client.
            add { Events.AddHandler(deleteMessage, value); }
            remove { Events.RemoveHandler(deleteMessage, value);}
        }

        /// <summary>
        /// Occurs when a client connects to a mailbox and need to get message source
        /// </summary>
        public event Imap4GetMessageSourceEventHandler GetMessageSource
        {
            // Raised per message by FETCH, COPY and SEARCH, keyed by the message's Name; when
            // Success stays false the message is skipped rather than failing the whole command.
            add { Events.AddHandler(getMessageSource, value); }
            remove { Events.RemoveHandler(getMessageSource, value);}
        }

        /// <summary>
        /// Occurs when a client calls a search command
        /// </summary>
        public event Imap4SearchMessageEventHandler SearchMessage
        {
            // Raised per candidate message during SEARCH; a handler sets Handled and Matches
            // itself, otherwise the built-in CheckSearchCriteria decides.
            add { Events.AddHandler(searchMessage, value); }
            remove { Events.RemoveHandler(searchMessage, value);}
        }

        /// <summary>
        /// Occurs when a client has sent a new message using the append command
        /// </summary>
        public event Imap4AppendMessageEventHandler AppendMessage
        {
            // Raised by APPEND once the literal has arrived and by COPY for each copied message,
            // always with the target mailbox, flags, date and the message lines.
            add { Events.AddHandler(appendMessage, value); }
            remove { Events.RemoveHandler(appendMessage, value);}
        }

        #endregion

        #region Private members

        private void HandleNullCommand(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // Reached for any command name not registered in GetCommands, through the handler
            // built by GetNullCommand; the client gets a tagged BAD naming the command.
            RaiseImapError(parameters, "Invalid command: " + parameters.Command);
        }

        private void HandleLOGIN(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // LOGIN fails with BAD when TLS is required but not yet negotiated, and when the
            // client is already logged in.
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.NonAuthenticated);

            // Plain LOGIN is allowed only in the UseIP and UseBoth modes; RaiseImapError throws,
            // so nothing below runs in other modes.
            if ((UseAuth != Imap4AuthMode.UseIP) && (UseAuth != Imap4AuthMode.UseBoth))
            {
                RaiseImapError(parameters, "Unrecognized authentication type");
            }

            // Expects exactly a user name and a password, each optionally quoted; e.g. LOGIN user1
            // "pass word" yields two words, while a missing password gives a parse error.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if (data.Length != 2)
            {
                RaiseParseError(parameters);
            }

            // The user name is stored before the check so CheckAuthorized can pass it to Guard; on
            // rejection CheckAuthorized resets the connection parameters through InitParams.
            connection.userName = data[0];
            bool authorized = DoLoginAuthenticate(connection, connection.userName, data[1]);
            CheckAuthorized(connection, parameters, authorized);

            // The state changes only after CheckAuthorized returned, since that method throws on
            // rejection.
            ChangeState(connection, Imap4ConnectionState.Authenticated);
            SendTaggedResponse(connection, parameters, "OK LOGIN completed");
        }

        private void HandleAUTHENTICATE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.NonAuthenticated);

            // SASL mechanisms are accepted only in UseSASL and UseBoth modes, which matches what
            // GetCapabilities advertises as AUTH= entries.
            if ((UseAuth != Imap4AuthMode.UseSASL) && (UseAuth != Imap4AuthMode.UseBoth))
            {
                RaiseImapError(parameters, "Unrecognized authentication type");
            }

            // The mechanism name is trimmed and upper-cased, so cram-md5 and CRAM-MD5 are treated
            // alike; an empty parameter reaches the final error branch.
            string authType = parameters.Parameters;
            if (!StringUtils.IsEmpty(authType))
            {
                authType = StringUtils.UpperCase(authType.Trim());
            }

            if ((authType == "CRAM-MD5") && ((SaslFlags & ServerSaslFlags.UseCramMD5) > 0))
            {
                // The challenge is kept on the connection because HandleCramMD5, which runs on the
                // client's next line, needs the same key to verify the digest.
                connection.cramMD5Key = this.GenCramMD5Key();
                string key = Encoder.EncodeToString(connection.cramMD5Key, EncodeMethod.Base64);
                // The connection is switched to line mode with HandleCramMD5 as continuation
                // before the challenge goes out, so the client's reply reaches that handler
                // instead of the command table; the original tag travels along for the final
                // tagged response.
                AcceptLines(connection, new Imap4CommandInfo(parameters.Tag, parameters.Command,
                    new Imap4CommandHandler(HandleCramMD5)));
                SendResponse(connection, parameters.Command, "+ " + key);
            }
            else if ((authType == "NTLM") && ((SaslFlags & ServerSaslFlags.UseNTLM) > 0))
            {
                // Each AUTHENTICATE NTLM gets a fresh SSPI server context; the empty "+"
                // continuation asks the client for its first NTLM token, which HandleNtlm then
                // processes.
                connection.AssignNtlm(new NtAuthServerSspi());
                AcceptLines(connection, new Imap4CommandInfo(parameters.Tag, parameters.Command,
                    new Imap4CommandHandler(HandleNtlm)));
                SendResponse(connection, parameters.Command, "+");
            }
            else
            {
                RaiseImapError(parameters, "Unrecognized authentication type");
            }
        }

        private void HandleLOGOUT(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // BYE is sent untagged first, then the tagged OK goes out and the connection is
            // closed; socket errors raised while signing off are swallowed because the session
            // ends either way.
            try
            {
                SendTaggedResponse(connection, "*", parameters.Command, "BYE IMAP engine signing off");
                SendTaggedResponseAndClose(connection, parameters, "OK LOGOUT completed");
            }
            catch (SocketError)
            {
            }
        }

        private void HandleCAPABILITY(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // The list comes from GetCapabilities, which reads the current settings and this
            // connection's TLS state, so STARTTLS stops being advertised once TLS is active; the
            // entries are joined with single spaces after the CAPABILITY keyword.
            StringCollectionEx list = new StringCollectionEx();
            GetCapabilities(connection, list);
            string response = "CAPABILITY " + list.ToString(" ").Trim();
            SendTaggedResponse(connection, "*", parameters.Command, response);
            SendTaggedResponse(connection, parameters, "OK CAPABILITY completed");
        }

        private void HandleLIST(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // LIST passes includeAll as true so every mailbox matching the pattern is listed; LSUB
            // passes false and keeps only subscribed ones.
            InternalHandleList(connection, parameters, true);
        }

        private void HandleLSUB(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleList(connection, parameters, false);
        }

        private void HandleCREATE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            // Exactly one non-empty mailbox name is required; it arrives in modified UTF-7 and is
            // decoded before any event sees it, so handlers get the plain name.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if ((data.Length != 1) || StringUtils.IsEmpty(data[0]))
            {
                RaiseParseError(parameters);
            }
            string mailBox = ImapUtf7Encoder.Decode(data[0]);

            // The existence probe starts from a fresh empty list; whatever the GetMailBoxes
            // handlers add to it decides whether the name is already taken.
            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), mailBox);
            OnGetMailBoxes(getMailBoxes);

            if (getMailBoxes.MailBoxes.Count > 0)
            {
                RaiseImapNoResponse(parameters, "Mailbox already exists");
            }

            Imap4MailBoxEventArgs args = new Imap4MailBoxEventArgs(connection, mailBox);
            OnCreateMailBox(args);
            if (!args.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            SendTaggedResponse(connection, parameters, "OK CREATE completed");       
        }

        private void HandleDELETE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if ((data.Length != 1) || StringUtils.IsEmpty(data[0]))
            {
                RaiseParseError(parameters);
            }
            string mailBox = ImapUtf7Encoder.Decode(data[0]);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), mailBox);
            OnGetMailBoxes(getMailBoxes);

            // Deletion needs exactly one match; zero or several matches both yield NO Access
            // denied without raising DeleteMailBox.
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            Imap4MailBoxEventArgs args = new Imap4MailBoxEventArgs(connection, mailBox);
            OnDeleteMailBox(args);
            if (!args.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            SendTaggedResponse(connection, parameters, "OK DELETE completed");       
        }

        private void HandleRENAME(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            // The two names are compared as sent, before UTF-7 decoding, so RENAME a a is rejected
            // as a parse error.
            if ((data.Length != 2) || StringUtils.IsEmpty(data[0]) || StringUtils.IsEmpty(data[1]) ||
                data[0] == data[1])
            {
                RaiseParseError(parameters);
            }
            string oldMailBox = ImapUtf7Encoder.Decode(data[0]);
            string newMailBox = ImapUtf7Encoder.Decode(data[1]);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), oldMailBox);
            OnGetMailBoxes(getMailBoxes);
            // The source must exist exactly once and the target not at all; the order means a
            // missing source is reported before a clashing target.
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Mailbox does not exist");
            }
            getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), newMailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 0)
            {
                RaiseImapNoResponse(parameters, "Mailbox already exists");
            }

            Imap4RenameMailBoxEventArgs args = new Imap4RenameMailBoxEventArgs(
                connection, oldMailBox, newMailBox);
            OnRenameMailBox(args);

            if (!args.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            SendTaggedResponse(connection, parameters, "OK RENAME completed");       
        }

        private void HandleSUBSCRIBE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalSubscribe(connection, parameters, true);
        }

        private void HandleUNSUBSCRIBE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalSubscribe(connection, parameters, false);
        }

        private void HandleSELECT(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalSelectMailBox(connection, parameters, false);
        }

        private void HandleEXAMINE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalSelectMailBox(connection, parameters, true);
        }

        private void HandleSTATUS(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            // STATUS takes a mailbox and a parenthesized item list; quote and parenthesis pairs
            // keep "My Box" (MESSAGES UNSEEN) as two words, and the second word is then split on
            // spaces into the item names.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters, ' ', 
                new char[] {'\"', '('}, new char[] {'\"', ')'}, false);
            if ((data.Length != 2) || StringUtils.IsEmpty(data[0]))
            {
                RaiseParseError(parameters);
            }

            string mailBox = ImapUtf7Encoder.Decode(data[0]);
            data = StringUtils.ExtractQuotedWords(data[1], ' ');

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), mailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Mailbox does not exist");
            }

            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, mailBox, new Imap4MessageList());
            // The whole message list is loaded because GetActualMailBoxInfo derives the counts
            // from it; STATUS therefore also assigns UIDs to new messages and raises
            // UpdateMessages and UpdateMailBox, just as SELECT does.
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            // GetActualMailBoxInfo can itself throw NO when the host refuses to save the mailbox,
            // in which case no STATUS line is sent.
            Imap4ServerMailBoxInfo info = GetActualMailBoxInfo(connection, parameters, 
                getMailBoxes.MailBoxes[0], getMessages.Messages);

            string response = CollectStatusResponse(info, data);
            SendTaggedResponse(connection, "*", parameters.Command, response);
            SendTaggedResponse(connection, parameters, "OK STATUS completed");
        }

        private void HandleNOOP(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            SendTaggedResponse(connection, parameters, "OK NOOP completed");
        }

        private void HandleCHECK(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            SendTaggedResponse(connection, parameters, "OK CHECK completed");
        }

        private void HandleSTARTTLS(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // STARTTLS is refused with NO when TLS is switched off, configured as implicit, or
            // already active on this connection.
            if ((UseTls == ServerTlsMode.None) || (UseTls == ServerTlsMode.Implicit) || connection.IsTls)
            {
                RaiseImapNoResponse(parameters, "you have already logged in");
            }

            // InitParams resets the connection's parameters before StartTls begins the handshake,
            // and the tagged OK is sent after StartTls returns.
            connection.InitParams();
            StartTls(connection);
            SendTaggedResponse(connection, parameters, "OK begin TLS negotiation");
        }

        private void HandleSEARCH(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleSearch(connection, parameters, false);
        }

        private void HandleUIDSEARCH(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleSearch(connection, parameters, true);
        }

        private void HandleCOPY(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleCOPY(connection, parameters, false);
        }

        private void HandleUIDCOPY(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleCOPY(connection, parameters, true);
        }

        private void HandleSTORE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleSTORE(connection, parameters, false);
        }

        private void HandleUIDSTORE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleSTORE(connection, parameters, true);
        }

        private void HandleAPPEND(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            // APPEND carries a mailbox, optional (flags), an optional quoted date and a {size}
            // literal marker; braces are added as a grouping pair so the marker stays one word,
            // e.g. INBOX (\Seen) {310} gives three words.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters, ' ', 
                new char[] {'\"', '(', '{'}, new char[] {'\"', ')', '}'}, true);
            // The mailbox and at least one more word are required, and the last word must be
            // non-empty; the literal size itself is checked after the loop.
            if ((data.Length < 2) || StringUtils.IsEmpty(data[0]) || StringUtils.IsEmpty(data[data.Length - 1]))
            {
                RaiseParseError(parameters);
            }

            // The mailbox is stored on the connection because the message body arrives later, and
            // HandleAppendDone reads it from there together with Flags and Date.
            connection.appendInfo.MailBox = ImapUtf7Encoder.Decode(
                StringUtils.ExtractQuotedString(data[0], '\"'));

            long literalSize = 0;
            // Each later word is recognised by its first character; a word starting with anything
            // else is ignored.
            for (int i = 1; i < data.Length; i++)
            {
                string text = data[i];
                if (!StringUtils.IsEmpty(text))
                {
                    if (text[0] == '(')
                    {
                        text = StringUtils.ExtractQuotedString(text, '(', ')');
                        connection.appendInfo.Flags = ImapUtils.GetImapMessageFlagsByStr(
                            text.ToUpper(CultureInfo.InvariantCulture));
                    }
                    else if (text[0] == '\"')
                    {
                        text = StringUtils.ExtractQuotedString(text, '\"', '\"');
                        // A date that cannot be parsed is ignored, and appendInfo.Date keeps
                        // whatever value it already held.
                        try
                        {
                            connection.appendInfo.Date = DateUtils.MimeTimeToDateTime(text);
                        }
                        catch
                        {}
                    }
                    else if (text[0] == '{')
                    {
                        text = StringUtils.ExtractQuotedString(text, '{', '}');
                        // A non-numeric size becomes 0 through StrToIntDef and is then rejected as
                        // a parse error below.
                        literalSize = StringUtils.StrToIntDef(text, 0);
                    }
                }
            }

            if (literalSize == 0)
            {
                RaiseParseError(parameters);
            }

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.appendInfo.MailBox);
            OnGetMailBoxes(getMailBoxes);
            // The target must exist exactly once; the [TRYCREATE] code tells the client it may
            // CREATE the mailbox and retry.
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "[TRYCREATE] Mailbox does not exist");
            }

            // The connection now collects raw bytes instead of commands: the literal plus the CRLF
            // that ends the APPEND line, e.g. {310} makes it wait for 312 bytes before calling
            // HandleAppendDone with the original tag and command.
            AcceptFixedBytes(connection, new Imap4CommandInfo(parameters.Tag, 
                parameters.Command, new Imap4CommandHandler(HandleAppendDone)), 
                literalSize + "\r\n".Length);
            // The continuation is sent only after the byte counter is armed, so none of the
            // literal bytes can be read as a command.
            SendResponse(connection, parameters.Command, "+ Ready for append literal");
        }

        private void HandleCLOSE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // CLOSE and EXPUNGE share one routine; CLOSE removes Deleted messages without
            // reporting them and then leaves the Selected state.
            InternalExpunge(connection, parameters, true);
        }

        private void HandleEXPUNGE(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalExpunge(connection, parameters, false);
        }

        private void HandleFETCH(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleFETCH(connection, parameters, false);
        }

        private void HandleUIDFETCH(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            InternalHandleFETCH(connection, parameters, true);
        }

        private void HandleAppendDone(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            try
            {
                // The CRLF that followed the literal yields a trailing empty line in RawData; it
                // is dropped so the stored message ends with its own last line.
                if ((parameters.RawData.Count > 0) && (parameters.RawData[parameters.RawData.Count - 1].Length == 0))
                {
                    parameters.RawData.RemoveAt(parameters.RawData.Count - 1);
                }

                var args = new Imap4AppendMessageEventArgs(connection, connection.appendInfo.MailBox,
                    connection.appendInfo.Flags, connection.appendInfo.Date, parameters.RawData);
                OnAppendMessage(args);
                if (!args.Success)
                {
                    RaiseImapNoResponse(parameters, "Access denied");
                }

                // Command mode is restored before the tagged OK so the client's next command is
                // parsed normally; the catch block restores it as well before rethrowing,
                // otherwise a failed append would leave the connection waiting for raw bytes.
                AcceptCommands(connection);
                SendTaggedResponse(connection, parameters, "OK APPEND completed");
            }
            catch 
            {
                AcceptCommands(connection);
                throw;
            }
        }

        private void HandleCramMD5(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            try
            {
                // GetAuthData decodes the client's Base64 line; a lone "*" or invalid Base64
                // aborts the exchange with BAD Authentication aborted.
                string data = GetAuthData(connection, parameters);
                if (StringUtils.IsEmpty(data))
                {
                    RaiseAuthAbort(parameters);
                }

                // The decoded reply must be a user name, one space and the hex digest; any other
                // word count aborts. The digest is passed on unchanged to DoCramMD5Authenticate.
                string[] tmp = StringUtils.ExtractWords(data, new char[] {' '});
                if (tmp.Length != 2)
                {
                    RaiseAuthAbort(parameters);
                }

                connection.userName = tmp[0];
                data = tmp[1];

                bool authorized = DoCramMD5Authenticate(connection, connection.userName, 
                    connection.cramMD5Key, data);
                CheckAuthorized(connection, parameters, authorized);

                ChangeState(connection, Imap4ConnectionState.Authenticated);
                // Command mode returns only on success here; every failure goes through the catch,
                // which restores command mode and rethrows so the client gets the error under this
                // tag.
                AcceptCommands(connection);
                SendTaggedResponse(connection, parameters, "OK AUTHENTICATE completed");
            }
            catch 
            {
                AcceptCommands(connection);
                throw;
            }
        }

        private void HandleNtlm(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            try
            {
                // A lone "*" from the client cancels the NTLM exchange.
                if (StringUtils.Trim(parameters.Parameters) == "*")
                {
                    RaiseAuthAbort(parameters);
                }

                using (Stream data = new MemoryStream())
                {
                    try
                    {
                        // Decoding writes the client's token into the stream and leaves the
                        // position at its end, which is why the position is rewound before
                        // GenChallenge reads it.
                        Encoder.Decode(parameters.Parameters, data, EncodeMethod.Base64);

                        data.Position = 0; // must be set to 0 !!!

                        // GenChallenge returns true once the handshake is complete; until then the
                        // stream's content is Base64-encoded and sent as the next "+" challenge,
                        // and the connection stays in line mode with HandleNtlm as continuation.
                        if (connection.ntlmAuth.GenChallenge("NTLM", data))
                        {
                            connection.ntlmAuth.ImpersonateUser();
                            try
                            {
                                connection.userName = WindowsIdentity.GetCurrent().Name;
                                bool authorized = DoNtlmAuthenticate(connection, connection.userName);
                                CheckAuthorized(connection, parameters, authorized);
                            }
                            finally
                            {
                                connection.ntlmAuth.RevertUser();
                            }

                            ChangeState(connection, Imap4ConnectionState.Authenticated);
                            AcceptCommands(connection);
                            SendTaggedResponse(connection, parameters, "OK AUTHENTICATE completed");
                        }
                        else
                        {
                            string key = Encoder.EncodeToString(data, EncodeMethod.Base64);
                            SendResponse(connection, parameters.Command, "+ " + key);
                        }

                    }
                    catch (EncoderError)
                    {
                        // Bad Base64 and SSPI failures both end the exchange with BAD
                        // Authentication aborted; the outer catch then puts the connection back
                        // into command mode.
                        RaiseAuthAbort(parameters);
                    }
                    catch (SspiError)
                    {
                        RaiseAuthAbort(parameters);
                    }
                    finally
                    {
                        data.Close();
                    }
                }
            }
            catch 
            {
                AcceptCommands(connection);
                throw;
            }
        }
        
        /// <summary>
        /// Writes one piece of a FETCH line: a separating space before every piece except the first
        /// since isFirst was last set, then the text converted by Translator. An empty string
        /// writes only the space, which lets callers emit the separator and then hand the stream to
        /// a builder.
        /// </summary>
        private void WriteFetchResponse(Stream response, ref bool isFirst, string data)
        {
            if (!isFirst)
            {
                response.WriteByte((byte)' ');
            }
            isFirst = false;
            if (!StringUtils.IsEmpty(data))
            {
                byte[] bytes = Translator.GetBytes(data);
                response.Write(bytes, 0, bytes.Length);
            }
        }

        private void FetchMessage(Imap4CommandConnection connection, Imap4CommandParams parameters,
            Imap4FetchList fetchList, Imap4MessageItem messageItem, 
            StringCollectionEx messageSource, bool useUID)
        {
            using (Stream response = new MemoryStream())
            {
                bool isFirst = true;
                // Starts a line such as "* 3 FETCH (" for a message with ID 3; isFirst is set true
                // again before the items so the first item after the parenthesis gets no leading
                // space.
                WriteFetchResponse(response, ref isFirst, String.Format("* {0} FETCH (", messageItem.ID));

                bool seenChanged = false;
                // Only BODY, RFC822 and RFC822.TEXT mark a message as read; BODY.PEEK and
                // RFC822.HEADER leave Seen alone.
                foreach (Imap4FetchItem item in fetchList)
                {
                    if ((item.Name == "BODY") || (item.Name == "RFC822") || (item.Name == "RFC822.TEXT"))
                    {
                        seenChanged = true;
                        break;
                    }
                }
                if (seenChanged)
                {
                    // Seen is set only when it was missing and the mailbox was opened with SELECT
                    // rather than EXAMINE; the change is saved at once through UpdateMessages with
                    // a one-message list.
                    seenChanged = ((messageItem.Flags & MailMessageFlags.Seen) == 0) && !connection.ReadOnlyAccess;
                    if (seenChanged)
                    {
                        messageItem.Flags |= MailMessageFlags.Seen;
                        Imap4MessageList messages = new Imap4MessageList();
                        messages.Add(messageItem);

                        Imap4MessagesEventArgs args = 
                            new Imap4MessagesEventArgs(connection, connection.CurrentMailBox, messages);
                        OnUpdateMessages(args);
                    }
                }

                isFirst = true;
                bool uidReturned = false;
                bool flagsReturned = false;
                Imap4FetchBody fetch = new Imap4FetchBody();
                foreach (Imap4FetchItem item in fetchList)
                {
                    if ((item.Name == "BODY") || (item.Name == "BODY.PEEK"))
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        // With a partial range the response label carries only the start offset,
                        // e.g. start 0 and length 100 give the label BODY[TEXT]<0>, while Build
                        // receives both numbers to cut the section.
                        if (item.PartialLength > 0)
                        {
                            fetch.Build(messageSource, 
                                "BODY[" + item.Section + "]<" + item.PartialStart.ToString() + ">",
                                item.Section, item.PartialStart, item.PartialLength, response);
                        }
                        else
                        {
                            fetch.Build(messageSource, "BODY[" + item.Section + "]", item.Section, response);
                        }
                    }
                    else if (item.Name == "RFC822")
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        // RFC822 maps to the whole message and RFC822.HEADER and RFC822.TEXT to
                        // the HEADER and TEXT sections, while the RFC822 names are kept as labels
                        // in the response.
                        fetch.Build(messageSource, item.Name, "", response);
                    }
                    else if (item.Name == "RFC822.HEADER")
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        fetch.Build(messageSource, item.Name, "HEADER", response);
                    }
                    else if (item.Name == "RFC822.TEXT")
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        fetch.Build(messageSource, item.Name, "TEXT", response);
                    }
                    else if (item.Name == "RFC822.SIZE")
                    {
                        // RFC822.SIZE reports StringsSize of the source lines exactly as
                        // GetMessageSource supplied them.
                        WriteFetchResponse(response, ref isFirst, "RFC822.SIZE " + messageSource.StringsSize.ToString());
                    }
                    else if (item.Name == "UID")
                    {
                        WriteFetchResponse(response, ref isFirst, "UID " + messageItem.UID.ToString());
                        uidReturned = true;
                    }
                    else if (item.Name == "FLAGS")
                    {
                        WriteFetchResponse(response, ref isFirst, "FLAGS (" + 
                            ImapUtils.GetStrByImapMessageFlags(messageItem.Flags) + ")");
                        flagsReturned = true;
                    }
                    else if (item.Name == "ENVELOPE")
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        Imap4FetchEnvelope.Build(messageSource, response);
                    }
                    else if (item.Name == "BODYSTRUCTURE")
                    {
                        WriteFetchResponse(response, ref isFirst, "");
                        Imap4FetchBodyStructure.Build(messageSource, response);
                    }
                    else if (item.Name == "INTERNALDATE")
                    {
                        WriteFetchResponse(response, ref isFirst, "INTERNALDATE \"" + 
                            ImapUtils.DateTimeToImapTime(messageItem.Date) + "\"");
                    }
                }

                // When the fetch set Seen but the client did not ask for FLAGS, the new flags are
                // appended anyway so the client learns of the change; UID FETCH likewise always
                // returns UID, e.g. UID FETCH 17 BODY[] on an unread message ends with FLAGS (...)
                // UID 17).
                if (!flagsReturned && seenChanged)
                {
                    WriteFetchResponse(response, ref isFirst, "FLAGS (" + 
                        ImapUtils.GetStrByImapMessageFlags(messageItem.Flags) + ")");
                }
                if (!uidReturned && useUID)
                {
                    WriteFetchResponse(response, ref isFirst, "UID " + messageItem.UID.ToString());
                }

                // isFirst is set so the closing parenthesis follows without a space; the finished
                // buffer is rewound and written to the connection in one piece.
                isFirst = true;
                WriteFetchResponse(response, ref isFirst, ")\r\n");
                
                response.Seek(0, SeekOrigin.Begin);
                connection.WriteData(response);
            }
        }

        /// <summary>
        /// Walks parallel arrays of names and flags and appends the name of each flag that is set
        /// in attrs; a space is written before every entry taken from an array slot past the first.
        /// </summary>
        private string GetMailBoxAttrsStr(Imap4MailBoxAttributes attrs)
        {
            string[] attributes = new string[] {"", "\\Noinferiors", "\\Noselect", "\\Marked", "\\Unmarked"};
            Imap4MailBoxAttributes[] flags = new Imap4MailBoxAttributes[] {Imap4MailBoxAttributes.None, Imap4MailBoxAttributes.Noinferiors,
                Imap4MailBoxAttributes.Noselect, Imap4MailBoxAttributes.Marked, Imap4MailBoxAttributes.Unmarked};

            System.Text.StringBuilder result = new System.Text.StringBuilder();
            for (int i = 0; i < attributes.Length; i++)
            {
                if ((attrs & flags[i]) != 0)
                {
                    if (i > 0)
                    {
                        result.Append(' ');
                    }
                    result.Append(attributes[i]);
                }
            }
            return result.ToString();
        }

        private string GetMailBoxResponse(Imap4CommandParams parameters, 
            Imap4MailBoxAttributes attrs, string mailBox)
        {
            // Builds an untagged LIST or LSUB line from the command name, attributes, separator
            // and UTF-7 encoded name; e.g. LIST with no attributes, separator '/' and mailbox
            // Work/Reports gives * LIST () "/" "Work/Reports".
            return "* " + parameters.Command + " (" 
                + GetMailBoxAttrsStr(attrs)  + ") \""
                + MailBoxSeparator.ToString() + "\" \"" + ImapUtf7Encoder.Encode(mailBox) + "\"";
        }

        private Imap4ServerMailBoxInfo GetActualMailBoxInfo(Imap4CommandConnection connection,
            Imap4CommandParams parameters, Imap4MailBoxItem mailBox, Imap4MessageList messages)
        {
            // Combines stored mailbox data with freshly computed message counts: the item's fields
            // go into info, DoUpdateMessages assigns UIDs and counts, and the advanced UIDNext is
            // copied back before UpdateMailBox lets the host save it.
            Imap4ServerMailBoxInfo info = new Imap4ServerMailBoxInfo();

            AssignMailBoxInfo(mailBox, info);
            DoUpdateMessages(connection, parameters, mailBox.Name, messages, info);
            AssignMailBoxByInfo(info, mailBox);

            Imap4UpdateMailBoxEventArgs args = new Imap4UpdateMailBoxEventArgs(connection, mailBox);
            OnUpdateMailBox(args);
            if (!args.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }
            return info;
        }
       
        /// <summary>
        /// Emits only the requested items, in request order, and ignores unknown names; e.g.
        /// MESSAGES and UNSEEN for INBOX with 4 messages, 1 unseen, give STATUS "INBOX" (MESSAGES 4
        /// UNSEEN 1).
        /// </summary>
        private string CollectStatusResponse(Imap4ServerMailBoxInfo mailBoxInfo, string[] statusNames)
        {
            string response = "";

            foreach (string item in statusNames)
            {
                string name = StringUtils.UpperCase(item);
                if (name == "MESSAGES")
                {
                    response += String.Format("MESSAGES {0} ", mailBoxInfo.ExistsMessages);
                }
                else if (name == "RECENT")
                {
                    response += String.Format("RECENT {0} ", mailBoxInfo.RecentMessages);
                }
                else if (name == "UIDNEXT")
                {
                    response += String.Format("UIDNEXT {0} ", mailBoxInfo.UIDNext);
                }
                else if (name == "UIDVALIDITY")
                {
                    response += String.Format("UIDVALIDITY {0} ", mailBoxInfo.UIDValidity);
                }
                else if (name == "UNSEEN")
                {
                    response += String.Format("UNSEEN {0} ", mailBoxInfo.UnseenMessages);
                }
            }

            response = response.Trim();
            return String.Format("STATUS \"{0}\" ({1})", ImapUtf7Encoder.Encode(mailBoxInfo.Name), response);
        }

        private void CollectMailBoxesResponse(Imap4CommandConnection connection, Imap4CommandParams parameters,
            Imap4MailBoxList mailBoxes, string referenceName, string criteria, bool includeAll, StringCollectionEx list)
        {
            list.Clear();

            // The reference name is used as given while the pattern is UTF-7 decoded first, so
            // matching runs against decoded mailbox names.
            string searchMask = referenceName + ImapUtf7Encoder.Decode(criteria);

            // Turns the IMAP wildcards into an anchored regex: * matches anything including the
            // separator, % anything up to the next separator, and every other character is
            // escaped. Reference "" with pattern Work/% and separator '/' gives ^Work/[^/]*$,
            // which matches Work/Reports but not Work/Reports/Old.
            string pattern = "^";

            foreach (char chr in searchMask)
            {
                if (chr == '*')
                {
                    pattern = pattern + ".*";
                }
                else if (chr == '%')
                {
                    pattern = pattern + "[^" + MailBoxSeparator.ToString() + "]*";
                }
                else if (
                    (chr=='$') || (chr=='(') || (chr==')') 
                    || (chr=='+') || (chr=='-') || (chr=='.'))
                {
                    pattern = pattern + "\\" + chr.ToString();
                }
                else
                {
                    pattern = pattern + Regex.Escape(chr.ToString());
                }
            }
            pattern = pattern + "$";

            // Matching ignores case, so the pattern inbox also lists INBOX.
            Regex regex = new Regex(
                pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (Imap4MailBoxItem item in mailBoxes)
            {
                // LSUB drops unsubscribed mailboxes before the pattern is tested.
                if (includeAll || item.IsSubscribed)
                {
                    if (regex.IsMatch(item.Name))
                    {
                        list.Add(GetMailBoxResponse(parameters, item.Attributes, item.Name));
                    } 
                }
            }
        }
        
        /// <summary>
        /// Copies only the stored mailbox fields into info; the message counters are left for
        /// DoUpdateMessages to fill.
        /// </summary>
        private void AssignMailBoxInfo(Imap4MailBoxItem mailBox, Imap4ServerMailBoxInfo info)
        {
            info.Name = mailBox.Name;
            info.Flags = mailBox.Flags;
            info.ChangeableFlags = mailBox.ChangeableFlags;
            info.UIDNext = mailBox.UIDNext;
            info.UIDValidity = mailBox.UIDValidity;
        }

        /// <summary>
        /// Reverse copy done after DoUpdateMessages, so the UIDNext it advanced ends up on the
        /// mailbox item handed to UpdateMailBox.
        /// </summary>
        private void AssignMailBoxByInfo(Imap4ServerMailBoxInfo info, Imap4MailBoxItem mailBox)
        {
            mailBox.Name = info.Name;
            mailBox.Flags = info.Flags;
            mailBox.ChangeableFlags = info.ChangeableFlags;
            mailBox.UIDNext = info.UIDNext;
            mailBox.UIDValidity = info.UIDValidity;
        }

        /// <summary>
        /// Produces the untagged lines that precede the tagged OK of SELECT and EXAMINE; the UNSEEN
        /// line is left out when FirstUnseen is 0, i.e. the box is empty or every message is seen.
        /// </summary>
        private void CollectMailBoxInfoResponse(Imap4ServerMailBoxInfo info, StringCollectionEx list)
        {
            list.Add(String.Format("* {0} EXISTS", info.ExistsMessages));
            list.Add(String.Format("* {0} RECENT", info.RecentMessages));
            if (info.FirstUnseen > 0)
            {
                list.Add(String.Format("* OK [UNSEEN {0}] first unseen", info.FirstUnseen));
            }
            list.Add(String.Format("* OK [UIDVALIDITY {0}] UIDs valid", info.UIDValidity));
            list.Add(String.Format("* FLAGS ({0})", ImapUtils.GetStrByImapMessageFlags(info.Flags)));
            list.Add(String.Format("* OK [PERMANENTFLAGS ({0})] .", 
                            ImapUtils.GetStrByImapMessageFlags(info.ChangeableFlags)));
        }

        private void InternalExpunge(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool isClose)
        {
            CheckTlsMode(connection, parameters);
            // EXPUNGE and CLOSE need a selected mailbox and are refused with NO when it was opened
            // read-only by EXAMINE.
            CheckConnectionState(connection, parameters, Imap4ConnectionState.Selected);

            if (connection.ReadOnlyAccess)
            {
                RaiseImapNoResponse(parameters, "Mailbox is read-only");
            }

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.CurrentMailBox);
            OnGetMailBoxes(getMailBoxes);

            // When the selected mailbox no longer exists the command still completes with OK
            // without deleting anything, and CLOSE then keeps the Selected state because
            // ChangeState is never reached.
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                SendTaggedResponse(connection, parameters, "{0} {1} completed", 
                    new object[] {OkResponse, parameters.Command});
                return;
            }

            // The Deleted flag is passed as a hint; a handler that already returned only deleted
            // messages sets Filtered, otherwise SelectByFlag picks them out here.
            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, connection.CurrentMailBox, new Imap4MessageList(), MailMessageFlags.Deleted);
            OnGetMessages(getMessages);

            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            Imap4MessageList deletedMessages = getMessages.Filtered ? 
                    getMessages.Messages : 
                    getMessages.Messages.SelectByFlag(MailMessageFlags.Deleted);

            foreach (Imap4MessageItem item in deletedMessages)
            {
                Imap4MessageEventArgs args = new Imap4MessageEventArgs(
                    connection, connection.CurrentMailBox, item);
                OnDeleteMessage(args);
                
                // Each expunged message is reported with the ID it had when passed to
                // DeleteMessage; CLOSE sends no EXPUNGE lines, and a message whose deletion failed
                // is not reported.
                if (!isClose && args.Success)
                {
                    SendResponse(connection, parameters.Command, "* {0} EXPUNGE", new object[] {item.ID});
                }
            }

            if (isClose)
            {
                // Leaving Selected also clears the current mailbox name inside ChangeState.
                ChangeState(connection, Imap4ConnectionState.Authenticated);
            }

            SendTaggedResponse(connection, parameters, "{0} {1} completed", new object[] {OkResponse, parameters.Command});
        }

        private void InternalSubscribe(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool isSubscribe)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if ((data.Length != 1) || StringUtils.IsEmpty(data[0]))
            {
                RaiseParseError(parameters);
            }
            string mailBox = ImapUtf7Encoder.Decode(data[0]);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), mailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            // The flag is changed on the item returned by GetMailBoxes and that item is then
            // handed to UpdateMailBox, whose Success decides between OK and NO.
            getMailBoxes.MailBoxes[0].IsSubscribed = isSubscribe;

            Imap4UpdateMailBoxEventArgs args = new Imap4UpdateMailBoxEventArgs(
                connection, getMailBoxes.MailBoxes[0]);
            OnUpdateMailBox(args);
            if (!args.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            SendTaggedResponse(connection, parameters, "{0} {1} completed", new object[] {OkResponse, parameters.Command});
        }

        private void InternalHandleList(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool includeAll)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            // LIST and LSUB take a reference name and a pattern; both words must be present,
            // though either may be an empty quoted string.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if (data.Length != 2)
            {
                RaiseParseError(parameters);
            }

            StringCollectionEx response = new StringCollectionEx();

            // An empty pattern asks only for the hierarchy separator, so one Noselect line with an
            // empty name is returned without raising GetMailBoxes.
            if (StringUtils.IsEmpty(data[1]))
            {
                response.Add(GetMailBoxResponse(parameters, Imap4MailBoxAttributes.Noselect, String.Empty));
            }
            else
            {
                // The list is requested without a name filter; wildcard matching happens here in
                // CollectMailBoxesResponse.
                Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                    connection, new Imap4MailBoxList());
                OnGetMailBoxes(getMailBoxes);

                CollectMailBoxesResponse(connection, parameters, 
                    getMailBoxes.MailBoxes, data[0], data[1], includeAll, response);
            }

            // The untagged lines and the tagged completion, e.g. a1 OK LIST completed, are sent
            // together.
            SendMultipleLines(connection, response, 
                String.Format("{0} {1} {2} completed", 
                    parameters.Tag, OkResponse, parameters.Command));
        }

        private void InternalSelectMailBox(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool readOnly)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, 
                Imap4ConnectionState.Authenticated, Imap4ConnectionState.Selected);

            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            if ((data.Length != 1) || StringUtils.IsEmpty(data[0]))
            {
                RaiseParseError(parameters);
            }
            string mailBox = ImapUtf7Encoder.Decode(data[0]);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), mailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Mailbox does not exist");
            }

            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, mailBox, new Imap4MessageList());
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "Access denied");
            }

            // The counts sent to the client come from GetActualMailBoxInfo, which assigns UIDs to
            // new messages and saves mailbox data through events before anything is reported.
            Imap4ServerMailBoxInfo info = GetActualMailBoxInfo(connection, parameters, 
                getMailBoxes.MailBoxes[0], getMessages.Messages);

            StringCollectionEx response = new StringCollectionEx();
            CollectMailBoxInfoResponse(info, response);

            // ChangeState clears currentMailBox whenever the state changes, so the mailbox name
            // and read-only flag must be set after it; selecting again while already Selected
            // leaves the state alone and just replaces both.
            ChangeState(connection, Imap4ConnectionState.Selected);
            connection.readOnlyAccess = readOnly;
            connection.currentMailBox = mailBox;
            
            // The tagged line carries READ-ONLY for EXAMINE and READ-WRITE for SELECT, e.g. a2 OK
            // [READ-WRITE] SELECT completed.
            SendMultipleLines(connection, response, 
                String.Format("{0} {1} [{2}] {3} completed", parameters.Tag,
                    OkResponse, readOnly ? "READ-ONLY" : "READ-WRITE", parameters.Command));
        }

        private void InternalHandleSearch(Imap4CommandConnection connection, Imap4CommandParams parameters,
            bool useUid)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.Selected);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.CurrentMailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "SEARCH error");
            }

            // The raw criteria are handed to GetMessages so a handler may narrow the list; the
            // Filtered flag is not consulted here, and every returned message is still tested one
            // by one.
            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, connection.CurrentMailBox, new Imap4MessageList(), parameters.Parameters);
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "SEARCH error");
            }

            getMessages.Messages.Init();
            string foundMessages = "";

            foreach (Imap4MessageItem item in getMessages.Messages)
            {
                // Messages with a negative UID, i.e. not yet numbered by SELECT, EXAMINE or
                // STATUS, are left out of the search.
                if (item.UID > -1)
                {
                    Imap4GetMessageSourceEventArgs getMessageSource = new Imap4GetMessageSourceEventArgs(
                        connection, connection.CurrentMailBox, item.Name,
                        new StringCollectionEx(), parameters.Parameters);
                    OnGetMessageSource(getMessageSource);

                    if (getMessageSource.Success)
                    {
                        Imap4SearchMessageEventArgs searchMessage = new Imap4SearchMessageEventArgs(
                            connection, parameters.Parameters, item, getMessageSource.MessageSource);
                        OnSearchMessage(searchMessage);

                        // The built-in check runs only when no SearchMessage handler set Handled.
                        if (!searchMessage.Handled)
                        {
                            CheckSearchCriteria(searchMessage);
                        }

                        if (searchMessage.Matches)
                        {
                            // SEARCH reports sequence IDs and UID SEARCH reports UIDs, separated
                            // by spaces; with no matches the untagged response is just SEARCH with
                            // nothing after it.
                            if (useUid)
                            {
                                foundMessages = foundMessages + " " + item.UID.ToString();
                            }
                            else
                            {
                                foundMessages = foundMessages + " " + item.ID.ToString();
                            }                            
                        }
                    }
                }
            }

            SendTaggedResponse(connection, "*", parameters.Command, "SEARCH " + foundMessages.Trim());
            SendTaggedResponse(connection, parameters, "OK SEARCH completed");
        }

        private void InternalHandleCOPY(Imap4CommandConnection connection, Imap4CommandParams parameters,
            bool useUid)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.Selected);

            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters);
            // COPY needs a message set and a target mailbox, e.g. 2:4 "Archive"; the set stays raw
            // for GetMessages and SelectMessages.
            if ((data.Length != 2) || StringUtils.IsEmpty(data[0]) || StringUtils.IsEmpty(data[1]))
            {
                RaiseImapError(parameters, "COPY parse error");
            }
            string targetMailBox = ImapUtf7Encoder.Decode(data[1]);

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.CurrentMailBox);
            OnGetMailBoxes(getMailBoxes);
            // The current mailbox is checked first, then the target; a missing target answers
            // [TRYCREATE] so the client may create it and retry.
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "Mailbox does not exist");
            }

            getMailBoxes = new Imap4GetMailBoxesEventArgs(connection, new Imap4MailBoxList(), targetMailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "[TRYCREATE] Mailbox does not exist");
            }

            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, connection.CurrentMailBox, new Imap4MessageList(), data[0], useUid);
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "COPY error");
            }

            // When the handler did not set Filtered, SelectMessages applies the set to the full
            // list, reading its numbers as UIDs for UID COPY and as sequence IDs otherwise.
            Imap4MessageList copiedMessages = getMessages.Filtered ? getMessages.Messages : getMessages.Messages
                    .SelectMessages(data[0], useUid);

            foreach (Imap4MessageItem item in copiedMessages)
            {
                Imap4GetMessageSourceEventArgs getMessageSource = new Imap4GetMessageSourceEventArgs(
                    connection, connection.CurrentMailBox, item.Name, new StringCollectionEx());
                OnGetMessageSource(getMessageSource);

                // A message whose source cannot be obtained is skipped; a failed append stops the
                // loop with NO, and the messages appended before it remain in the target.
                if (getMessageSource.Success)
                {
                    Imap4AppendMessageEventArgs append = new Imap4AppendMessageEventArgs(
                        connection, targetMailBox, item.Flags, item.Date, getMessageSource.MessageSource);
                    OnAppendMessage(append);

                    if (!append.Success)
                    {
                        RaiseImapNoResponse(parameters, "COPY error");
                    }
                }
            }

            SendTaggedResponse(connection, parameters, "OK COPY completed");
        }

        private void InternalHandleSTORE(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool useUid)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.Selected);

            // STORE is refused with NO on mailboxes opened with EXAMINE.
            if (connection.ReadOnlyAccess)
            {
                RaiseImapNoResponse(parameters, "Mailbox is read-only");
            }

            // Expects a set, an action and a parenthesized flag list, e.g. 1:3 +FLAGS.SILENT
            // (\Deleted \Seen) splits into three words.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters, ' ', 
                new char[] {'\"', '('}, new char[] {'\"', ')'}, false);
            if ((data.Length != 3) || StringUtils.IsEmpty(data[0])
                || StringUtils.IsEmpty(data[1]) || StringUtils.IsEmpty(data[2]))
            {
                RaiseImapError(parameters, "STORE parse error");
            }

            // The first character of the action picks the method: + adds, - removes, anything else
            // replaces; .SILENT anywhere in the action, compared case-insensitively, suppresses
            // the untagged FETCH replies.
            SetFlagsMethod method = SetFlagsMethod.Replace;
            switch (data[1][0])
            {
                case '+': method = SetFlagsMethod.Add; break;
                case '-': method = SetFlagsMethod.Remove; break;
            }
            bool silent = StringUtils.UpperCase(data[1]).IndexOf(".SILENT") > -1;

            // Flag names are upper-cased before parsing, so \seen and \SEEN give the same flag.
            MailMessageFlags flags = ImapUtils.GetImapMessageFlagsByStr(
                StringUtils.UpperCase(data[2]));

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.CurrentMailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "STORE error");
            }

            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, connection.CurrentMailBox, new Imap4MessageList(), data[0], useUid);
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "STORE error");
            }

            Imap4MessageList messagesToChange = getMessages.Filtered ? getMessages.Messages : getMessages.Messages.SelectMessages(
                    data[0], useUid);
            

            // Flags are changed in memory first, then each message is saved through its own
            // UpdateMessages call; e.g. a message holding Seen and Deleted that receives -FLAGS
            // (\Seen) keeps only Deleted. A failed update is not reported, yet the command still
            // ends with OK.
            foreach (Imap4MessageItem item in messagesToChange)
            {
                switch (method)
                {
                    case SetFlagsMethod.Add: item.Flags |= flags; break;
                    case SetFlagsMethod.Remove: item.Flags &= ~flags; break;
                    default: item.Flags = flags; break;
                }
                    
                Imap4MessageList imapMessage = new Imap4MessageList();
                imapMessage.Add(item);
                Imap4MessagesEventArgs args = new Imap4MessagesEventArgs(
                    connection, connection.CurrentMailBox, imapMessage);
                OnUpdateMessages(args);

                if (!silent && args.Success)
                {
                    SendResponse(connection, parameters.Command, "* {0} FETCH (FLAGS ({1}))", new object[] {item.ID, 
                        ImapUtils.GetStrByImapMessageFlags(item.Flags)});
                }
            }

            SendTaggedResponse(connection, parameters, "OK STORE completed");
        }
        
        private void InternalHandleFETCH(Imap4CommandConnection connection,
            Imap4CommandParams parameters, bool useUid)
        {
            CheckTlsMode(connection, parameters);
            CheckConnectionState(connection, parameters, Imap4ConnectionState.Selected);

            // FETCH takes a set and either one item name or a parenthesized list such as (FLAGS
            // UID); the second word is parsed into items by Imap4FetchList.
            string[] data = StringUtils.ExtractQuotedWords(parameters.Parameters, ' ',
                new char[] {'\"', '('}, new char[] {'\"', ')'}, false);
            if ((data.Length != 2) || StringUtils.IsEmpty(data[0]) || StringUtils.IsEmpty(data[1]))
            {
                RaiseImapError(parameters, "FETCH parse error");
            }

            Imap4GetMailBoxesEventArgs getMailBoxes = new Imap4GetMailBoxesEventArgs(
                connection, new Imap4MailBoxList(), connection.CurrentMailBox);
            OnGetMailBoxes(getMailBoxes);
            if (getMailBoxes.MailBoxes.Count != 1)
            {
                RaiseImapNoResponse(parameters, "FETCH error");
            }

            Imap4MessagesEventArgs getMessages = new Imap4MessagesEventArgs(
                connection, connection.CurrentMailBox, new Imap4MessageList(), data[0], useUid);
            OnGetMessages(getMessages);
            if (!getMessages.Success)
            {
                RaiseImapNoResponse(parameters, "FETCH error");
            }

            // Without Filtered, SelectMessages applies the set to the full list, reading it as
            // UIDs for UID FETCH and as sequence IDs otherwise.
            Imap4MessageList fetchedMessages = getMessages.Filtered ? getMessages.Messages : getMessages
                .Messages.SelectMessages(data[0], useUid);

            Imap4FetchList fetchList = new Imap4FetchList();
            fetchList.Parse(data[1]);

            // Each message with an available source gets one untagged FETCH line written directly
            // by FetchMessage; messages without a source are left out without an error.
            foreach (Imap4MessageItem item in fetchedMessages)
            {
                Imap4GetMessageSourceEventArgs getMessageSource = new Imap4GetMessageSourceEventArgs(
                    connection, connection.CurrentMailBox, item.Name, new StringCollectionEx());
                OnGetMessageSource(getMessageSource);

                if (getMessageSource.Success)
                {
                    FetchMessage(connection, parameters, fetchList, item, getMessageSource.MessageSource, useUid);
                }
            }
            SendTaggedResponse(connection, parameters, "OK FETCH completed");
        }

        private void GetCapabilities(Imap4CommandConnection connection, StringCollectionEx list)
        {
            // IMAP4REV1 is always listed first; the AUTH= entries follow only when SASL is allowed
            // and the matching SaslFlags bit is set.
            list.Add("IMAP4REV1");

            if ((UseAuth == Imap4AuthMode.UseSASL) || (UseAuth == Imap4AuthMode.UseBoth))
            {
                if ((SaslFlags & ServerSaslFlags.UseCramMD5) > 0)
                {
                    list.Add("AUTH=CRAM-MD5");
                }
                if ((SaslFlags & ServerSaslFlags.UseNTLM) > 0)
                {
                    list.Add("AUTH=NTLM");
                }
            }

            // STARTTLS is advertised only while TLS is configured and not yet active on this
            // connection.
            if ((UseTls != ServerTlsMode.None) && !connection.IsTls)
            {
                list.Add("STARTTLS");
            }
            // Host-supplied capabilities are appended last, unchanged.
            if (Capabilities != null)
            {
                list.AddRange(Capabilities);
            }
        }

        /// <summary>
        /// Returns the decoded text of a SASL continuation line; a lone "*" or invalid Base64
        /// throws through RaiseAuthAbort, so callers only ever see decoded data.
        /// </summary>
        private string GetAuthData(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            string data = String.Empty;
            try
            {
                if (StringUtils.Trim(parameters.Parameters) == "*")
                {
                    RaiseAuthAbort(parameters);
                }
                data = Encoder.Decode(parameters.Parameters, EncodeMethod.Base64);
            }
            catch (EncoderError)
            {
                RaiseAuthAbort(parameters);
            }

            return data;
        }

        private void CheckTlsMode(Imap4CommandConnection connection, Imap4CommandParams parameters)
        {
            // Only ExplicitRequire forces TLS; commands that call this before STARTTLS fail with
            // BAD. CAPABILITY, NOOP, CHECK, LOGOUT and STARTTLS do not call it and so stay
            // available.
            if ((UseTls == ServerTlsMode.ExplicitRequire) && !connection.IsTls)
            {
                RaiseImapError(parameters, "Must issue a STARTTLS command first");
            }
        }

        private void CheckConnectionState(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, params Imap4ConnectionState[] checkStates)
        {
            // Passes when the current state is any of checkStates; otherwise the command fails
            // with BAD Bad state for the command name.
            if (!ImapUtils.IsInState(connection.ConnectionState, checkStates))
            {
                RaiseBadStateError(parameters);
            }
        }

        private void CheckAuthorized(Imap4CommandConnection connection, 
            Imap4CommandParams parameters, bool isAuthorized)
        {
            // When a Guard is set it sees every login result together with user name, peer address
            // and port, and its return value replaces the result.
            if (Guard != null)
            {
                isAuthorized = Guard.Login(connection.userName, isAuthorized, 
                    connection.PeerIP, Port);
            }

            if (!isAuthorized)
            {
                // On rejection the connection parameters are reset through InitParams before BAD
                // with the command name and "failed" is thrown.
                connection.InitParams();
                RaiseImapError(parameters, parameters.Command + " failed");
            }
        }

        private void CheckSearchCriteria(Imap4SearchMessageEventArgs searchArgs)
        {
            string value;
            string[] data = StringUtils.ExtractQuotedWords(searchArgs.Criteria);
            // No words means no criteria, which matches every message.
            if (data.Length == 0)
            {
                searchArgs.Matches = true;
                return;
            }

            string criteria = data[0].ToUpper(CultureInfo.InvariantCulture);
            if (criteria == "ALL")
            {
                searchArgs.Matches = true;
                return;
            }
            // FROM, TO and SUBJECT test the first argument as a case-insensitive substring of that
            // header field parsed from the message source; e.g. SUBJECT report matches Weekly
            // Report. Other keys, and these keys without an argument, leave Matches as it was.
            if ((criteria == "FROM") || (criteria == "TO") || (criteria == "SUBJECT"))
            {
                if (data.Length > 1)
                {
                    MailHeaderFieldList fields = new MailHeaderFieldList("iso-8859-1", EncodeMethod.None, 76);
                    fields.Parse(0, searchArgs.MessageSource);
                    value = StringUtils.UpperCase(fields.GetFieldValue(criteria));

                    searchArgs.Matches = (value.IndexOf(StringUtils.UpperCase(data[1])) > -1);
                    return;
                }
            }
        }

        private bool DoLoginAuthenticate(Imap4CommandConnection connection, string userName, string password)
        {
            MailUserAccountItem account = GetUserAccount(connection, userName);

            Imap4AuthenticateEventArgs args = new Imap4AuthenticateEventArgs(connection, account, 
                userName);
            OnAuthenticate(args);

            // Unless a handler set Handled, an existing account checks the password itself; with
            // no account the result is whatever IsAuthorized holds on the event arguments.
            if (!args.Handled && args.Account != null)
            {
                return args.Account.Authenticate(password);
            }

            return args.IsAuthorized;
        }

        private bool DoCramMD5Authenticate(Imap4CommandConnection connection, string userName, 
            string key, string hash)
        {
            MailUserAccountItem account = GetUserAccount(connection, userName);
            Imap4AuthenticateEventArgs args = new Imap4AuthenticateEventArgs(connection, account, userName);
            OnAuthenticate(args);

            if (!args.Handled && args.Account != null)
            {
                // CRAM-MD5 is verified by computing HMAC-MD5 of the stored challenge key with the
                // account password and comparing the result with the client's digest string as
                // sent.
                return (HmacMd5.HMAC_MD5(key, args.Account.Password) == hash);
            }

            return args.IsAuthorized;
        }

        private bool DoNtlmAuthenticate(Imap4CommandConnection connection, string userName)
        {
            MailUserAccountItem account = GetUserAccount(connection, userName);
            Imap4AuthenticateEventArgs args = new Imap4AuthenticateEventArgs(connection, account, userName);
            OnAuthenticate(args);

            // NTLM credentials were already proven by SSPI, so an unhandled event accepts the
            // user; a handler can still refuse by setting Handled and leaving IsAuthorized false.
            if (!args.Handled)
            {
                return true;
            }

            return args.IsAuthorized;
        }

        private string GetHostName()
        {
            // An empty HostName falls back to the local host name, which then goes into the
            // CRAM-MD5 challenge.
            if (StringUtils.IsEmpty(HostName))
            {
                return PelsaLio.InetSuite.HostResolver.GetLocalHost();
            }
            return HostName;
        }

        private void ChangeState(Imap4CommandConnection connection, Imap4ConnectionState newState)
        {
            // Only a real transition changes anything; each one clears the selected mailbox name
            // before StateChanged is raised.
            if (connection.ConnectionState != newState)
            {
                connection.connectionState = newState;
                connection.currentMailBox = String.Empty;

                OnStateChanged(new Imap4ConnectionEventArgs(connection));
            }
        }

        private string GetTaggedResponse(Imap4CommandParams parameters, string response)
        {
            string tag = parameters.Tag;
            // An empty tag is replaced by "*" so the line is still well-formed.
            if (StringUtils.IsEmpty(tag))
            {
                tag = "*";
            }
            return tag + " " + response;
        }

        private void RaiseImapError(Imap4CommandParams parameters, string message)
        {
            // Errors are thrown rather than returned; the exception carries the whole response
            // line, e.g. a3 BAD Invalid command: FOO, and every caller relies on the throw to stop
            // its own processing.
            throw new Imap4ServerError(parameters.Tag, parameters.Command, 
                parameters.Tag + " " + BadResponse + " " + message, -1);
        }

        private void RaiseImapNoResponse(Imap4CommandParams parameters, string message)
        {
            // Same as RaiseImapError but with NO, used for well-formed commands that cannot be
            // carried out.
            throw new Imap4ServerError(parameters.Tag, parameters.Command, 
                parameters.Tag + " " + NoResponse + " " + message, -1);
        }

        private void RaiseBadStateError(Imap4CommandParams parameters)
        {
            RaiseImapError(parameters, "Bad state for " + parameters.Command);
        }

        private void RaiseAuthAbort(Imap4CommandParams parameters)
        {
            RaiseImapError(parameters, "Authentication aborted");
        }

        private void RaiseParseError(Imap4CommandParams parameters)
        {
            RaiseImapError(parameters, parameters.Command + " parse error");
        }
        
        private void FillDefaultCapabilities()
        {
            // A null Capabilities makes CAPABILITY list only the built-in entries from
            // GetCapabilities.
            Capabilities = null;
        }
             
        #endregion

        #region Protected members and methods

        /// <summary>
        /// Virtual so a subclass can compute mailbox counters another way; SELECT, EXAMINE and
        /// STATUS reach it through GetActualMailBoxInfo.
        /// </summary>
        protected virtual void DoUpdateMessages(Imap4CommandConnection connection,
            Imap4CommandParams parameters, string mailBox, Imap4MessageList messages,
            Imap4ServerMailBoxInfo info)
        {

            // Counters start from the given list: e.g. three messages with UIDs 5, -1, -1, only
            // the first one Seen, and UIDNext 6 end with UIDs 5, 6, 7, UIDNext 8, RECENT 2, UNSEEN
            // 2 and FirstUnseen 2.
            info.ExistsMessages = messages.Count;
            info.RecentMessages = 0;
            info.UnseenMessages = 0;
            info.FirstUnseen = 0;

            int num = 0;
            foreach (Imap4MessageItem item in messages)
            {
                // A negative UID marks a message not numbered yet: it gets the next UID and the
                // Recent flag, while every other message loses Recent, so a message stays recent
                // only until the next recount, provided the host stores the assigned UID.
                if (item.UID < 0)
                {
                    item.UID = info.UIDNext;
                    info.UIDNext++;
                    item.Flags |= MailMessageFlags.Recent;
                }
                else
                {
                    item.Flags &= ~MailMessageFlags.Recent;
                }

                if ((item.Flags & MailMessageFlags.Seen) == 0)
                {
                    info.UnseenMessages = info.UnseenMessages + 1;
                    if (info.FirstUnseen == 0)
                    {
                        // FirstUnseen is a 1-based sequence position, which is why 0 can mean
                        // none.
                        info.FirstUnseen = num + 1;
                    }
                }
                if ((item.Flags & MailMessageFlags.Recent) > 0)
                {
                    info.RecentMessages = info.RecentMessages + 1;
                }

                num = num + 1;
            }

            // The whole list goes to UpdateMessages so the newly assigned UIDs and Recent changes
            // can be stored.
            var args = new Imap4MessagesEventArgs(connection, mailBox, messages);
            OnUpdateMessages(args);
        }

        protected MailUserAccountItem GetUserAccount(Imap4CommandConnection connection, string userName)
        {
            // The CreateUserAccount event is asked first; only when it supplies no account is
            // UserAccounts searched by name, honouring its CaseInsensitive setting.
            Imap4CreateUserAccountEventArgs args = new Imap4CreateUserAccountEventArgs(connection, userName);
            OnCreateUserAccount(args);
            if (args.Account != null)
            {
                return args.Account;
            }

            return this.UserAccounts.AccountByUserName(userName);
        }

        protected internal override void OnConnectionAccepted(ConnectionAcceptedEventArgs e)
        {
            // The greeting, e.g. * OK IMAP4rev1 followed by ServerName and Ready, is sent only
            // when no ConnectionAccepted handler set Handled.
            base.OnConnectionAccepted(e);
            if (e.Handled)
            {
                return;
            }

            string response = OkResponse + " IMAP4rev1 " + ServerName + " Ready";
            SendTaggedResponse((Imap4CommandConnection)e.Connection, "*", String.Empty, response);
        }

        protected override void OnCreateCommandParams(CreateCommandParamsEventArgs e)
        {
            base.OnCreateCommandParams(e);
            // Guarantees Imap4CommandParams instances, because every handler and
            // ProcessUnhandledError cast the parameters to that type.
            if (e.CommandParams == null)
            {
                e.CommandParams = new Imap4CommandParams();
            }
        }

        protected override void ProcessUnhandledError(CommandConnection connection,
            TcpCommandParams parameters, Exception ex)
        {
            // Any exception that escapes a handler is answered with a tagged BAD carrying the
            // trimmed exception message.
            SendTaggedResponse(connection, (Imap4CommandParams)parameters, BadResponse + " " + ex.Message.Trim());
        }

        protected override UserConnection CreateDefaultConnection()
        {
            // Every connection is an Imap4CommandConnection so the per-client fields used by the
            // handlers exist.
            return new Imap4CommandConnection();
        }

        protected override void GetCommands()
        {
            // Each command name maps to one handler; two-word names such as UID FETCH are
            // registered as separate entries.
            Commands.Add(new Imap4CommandInfo("LOGIN", new Imap4CommandHandler(this.HandleLOGIN)));
            Commands.Add(new Imap4CommandInfo("AUTHENTICATE", new Imap4CommandHandler(this.HandleAUTHENTICATE)));
            Commands.Add(new Imap4CommandInfo("LOGOUT", new Imap4CommandHandler(this.HandleLOGOUT)));
            Commands.Add(new Imap4CommandInfo("CAPABILITY", new Imap4CommandHandler(this.HandleCAPABILITY)));
            Commands.Add(new Imap4CommandInfo("LIST", new Imap4CommandHandler(this.HandleLIST)));
            Commands.Add(new Imap4CommandInfo("CREATE", new Imap4CommandHandler(this.HandleCREATE)));
            Commands.Add(new Imap4CommandInfo("DELETE", new Imap4CommandHandler(this.HandleDELETE)));
            Commands.Add(new Imap4CommandInfo("RENAME", new Imap4CommandHandler(this.HandleRENAME)));
            Commands.Add(new Imap4CommandInfo("LSUB", new Imap4CommandHandler(this.HandleLSUB)));
            Commands.Add(new Imap4CommandInfo("SUBSCRIBE", new Imap4CommandHandler(this.HandleSUBSCRIBE)));
            Commands.Add(new Imap4CommandInfo("UNSUBSCRIBE", new Imap4CommandHandler(this.HandleUNSUBSCRIBE)));
            Commands.Add(new Imap4CommandInfo("SELECT", new Imap4CommandHandler(this.HandleSELECT)));
            Commands.Add(new Imap4CommandInfo("EXAMINE", new Imap4CommandHandler(this.HandleEXAMINE)));
            Commands.Add(new Imap4CommandInfo("STATUS", new Imap4CommandHandler(this.HandleSTATUS)));
            Commands.Add(new Imap4CommandInfo("NOOP", new Imap4CommandHandler(this.HandleNOOP)));
            Commands.Add(new Imap4CommandInfo("CHECK", new Imap4CommandHandler(this.HandleCHECK)));
            Commands.Add(new Imap4CommandInfo("STARTTLS", new Imap4CommandHandler(this.HandleSTARTTLS)));
            Commands.Add(new Imap4CommandInfo("SEARCH", new Imap4CommandHandler(this.HandleSEARCH)));
            Commands.Add(new Imap4CommandInfo("COPY", new Imap4CommandHandler(this.HandleCOPY)));
            Commands.Add(new Imap4CommandInfo("STORE", new Imap4CommandHandler(this.HandleSTORE)));
            Commands.Add(new Imap4CommandInfo("APPEND", new Imap4CommandHandler(this.HandleAPPEND)));
            Commands.Add(new Imap4CommandInfo("CLOSE", new Imap4CommandHandler(this.HandleCLOSE)));
            Commands.Add(new Imap4CommandInfo("EXPUNGE", new Imap4CommandHandler(this.HandleEXPUNGE)));
            Commands.Add(new Imap4CommandInfo("FETCH", new Imap4CommandHandler(this.HandleFETCH)));
            Commands.Add(new Imap4CommandInfo("UID SEARCH", new Imap4CommandHandler(this.HandleUIDSEARCH)));
            Commands.Add(new Imap4CommandInfo("UID COPY", new Imap4CommandHandler(this.HandleUIDCOPY)));
            Commands.Add(new Imap4CommandInfo("UID STORE", new Imap4CommandHandler(this.HandleUIDSTORE)));
            Commands.Add(new Imap4CommandInfo("UID FETCH", new Imap4CommandHandler(this.HandleUIDFETCH)));
        }

        protected override TcpCommandInfo GetNullCommand(TcpCommandParams parameters)
        {
            // Unknown commands get a handler under their own name so the BAD response can quote
            // it.
            return new Imap4CommandInfo(parameters.Command, new Imap4CommandHandler(HandleNullCommand));
        }

        /// <summary>
        /// Fires the <see cref="E:PelsaLio.InetSuite.TcpCommandServer.Started"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected override void OnStarted(EventArgs e)
        {
            CheckDemo();
            base.OnStarted(e);
        }

        /// <summary>
        /// Creates a new CRAM MD5 authentication key.
        /// </summary>
        /// <remarks>The key is generated according to RFC 2195 during AUTH CRAM-MD5 handshake.</remarks>
        /// <returns>The CRAM MD5 authentication key.</returns>
        protected virtual string GenCramMD5Key()
        {
            // The challenge is built from GetHostName, which uses HostName or the local host name.
            return MailUtils.GenerateCramMD5Key(GetHostName());
        }

        /// <summary>
        /// Raises the <see cref="E:CreateUserAccount"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4CreateUserAccountEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCreateUserAccount(PelsaLio.InetSuite.Imap4CreateUserAccountEventArgs e)
        {
            // When no handler is attached e keeps its initial values, so Account stays null and
            // GetUserAccount falls back to UserAccounts.
            Imap4CreateUserAccountEventHandler handler = ((Imap4CreateUserAccountEventHandler)(Events[createUserAccount]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:PelsaLio.InetSuite.Imap4Server.Authenticate"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4AuthenticateEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAuthenticate(PelsaLio.InetSuite.Imap4AuthenticateEventArgs e)
        {
            // With no handler attached Handled stays unset, so the built-in password, HMAC or NTLM
            // rule decides.
            Imap4AuthenticateEventHandler handler = ((Imap4AuthenticateEventHandler)(Events[authenticate]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:StateChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4ConnectionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnStateChanged(PelsaLio.InetSuite.Imap4ConnectionEventArgs e)
        {
            Imap4ConnectionEventHandler handler = ((Imap4ConnectionEventHandler)(Events[stateChanged]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:GetMailBoxes"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4GetMailBoxesEventArgs"/> instance containing the event data.</param>
        protected virtual void OnGetMailBoxes(PelsaLio.InetSuite.Imap4GetMailBoxesEventArgs e)
        {
            // With no handler attached the list stays empty: CREATE then proceeds to
            // CreateMailBox, while SELECT, DELETE, STATUS and the selected-state commands answer
            // NO.
            Imap4GetMailBoxesEventHandler handler = ((Imap4GetMailBoxesEventHandler)(Events[getMailBoxes]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:UpdateMailBox"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4UpdateMailBoxEventArgs"/> instance containing the event data.</param>
        protected virtual void OnUpdateMailBox(PelsaLio.InetSuite.Imap4UpdateMailBoxEventArgs e)
        {
            Imap4UpdateMailBoxEventHandler handler = ((Imap4UpdateMailBoxEventHandler)(Events[updateMailBox]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:CreateMailBox"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4MailBoxEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCreateMailBox(PelsaLio.InetSuite.Imap4MailBoxEventArgs e)
        {
            Imap4MailBoxEventHandler handler = ((Imap4MailBoxEventHandler)(Events[createMailBox]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:DeleteMailBox"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4MailBoxEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDeleteMailBox(PelsaLio.InetSuite.Imap4MailBoxEventArgs e)
        {
            Imap4MailBoxEventHandler handler = ((Imap4MailBoxEventHandler)(Events[deleteMailBox]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:RenameMailBox"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4RenameMailBoxEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRenameMailBox(PelsaLio.InetSuite.Imap4RenameMailBoxEventArgs e)
        {
            Imap4RenameMailBoxEventHandler handler = ((Imap4RenameMailBoxEventHandler)(Events[renameMailBox]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:GetMessages"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4MessagesEventArgs"/> instance containing the event data.</param>
        protected virtual void OnGetMessages(PelsaLio.InetSuite.Imap4MessagesEventArgs e)
        {
            Imap4MessagesEventHandler handler = ((Imap4MessagesEventHandler)(Events[getMessages]));
            // Handlers receive the list to fill plus any filter hints; Success and Filtered set
            // here steer every command that reads messages.
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:UpdateMessages"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4MessagesEventArgs"/> instance containing the event data.</param>
        protected virtual void OnUpdateMessages(PelsaLio.InetSuite.Imap4MessagesEventArgs e)
        {
            Imap4MessagesEventHandler handler = ((Imap4MessagesEventHandler)(Events[updateMessages]));
            // Called both for bulk recounts from DoUpdateMessages and for single-message flag
            // changes from STORE and FETCH.
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:DeleteMessage"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4MessageEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDeleteMessage(PelsaLio.InetSuite.Imap4MessageEventArgs e)
        {
            Imap4MessageEventHandler handler = ((Imap4MessageEventHandler)(Events[deleteMessage]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:GetMessageSource"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4GetMessageSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnGetMessageSource(PelsaLio.InetSuite.Imap4GetMessageSourceEventArgs e)
        {
            Imap4GetMessageSourceEventHandler handler = ((Imap4GetMessageSourceEventHandler)(Events[getMessageSource]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:PelsaLio.InetSuite.Imap4Server.SearchMessage"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4SearchMessageEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSearchMessage(PelsaLio.InetSuite.Imap4SearchMessageEventArgs e)
        {
            Imap4SearchMessageEventHandler handler = ((Imap4SearchMessageEventHandler)(Events[searchMessage]));
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:PelsaLio.InetSuite.Imap4Server.AppendMessage"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PelsaLio.InetSuite.Imap4AppendMessageEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAppendMessage(PelsaLio.InetSuite.Imap4AppendMessageEventArgs e)
        {
            Imap4AppendMessageEventHandler handler = ((Imap4AppendMessageEventHandler)(Events[appendMessage]));
            if (handler != null)
                handler(this, e);
        }


        protected void Init()
        {
            // Sets the defaults the DefaultValue attributes describe: port 143, LOGIN and SASL
            // both allowed with CRAM-MD5 and NTLM, '/' as separator, empty HostName and
            // case-insensitive user names; UserAccounts must exist before CaseInsensitive is used
            // because that property forwards to it.
            UserAccounts = new MailUserAccountList();
            UserAccounts.CaseInsensitive = true;
            Port = 143;
            ServerName = DefaultServerName;
            UseAuth = Imap4AuthMode.UseBoth;
            SaslFlags = ServerSaslFlags.UseCramMD5 | ServerSaslFlags.UseNTLM;
            MailBoxSeparator = '/';
            HostName = "";

            FillDefaultCapabilities();
        }

        #endregion

        #region Private members

        private void CheckDemo()
        {
        }

        bool isUnderUI = false;
        Timer timer = null;
        bool isTimerExpired = false;
        private void TimerCallback(object state)
        {
            isTimerExpired = true;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        internal static bool IsDemo = false;
        #endregion

        #region Constructor and destructor

        /// <summary>Initializes a new instance of the Imap4Server class.</summary>
        public Imap4Server()
            : base()
        {
            string netVersion = (System.Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";

            // trick to get "System.Environment.UserInteractive" = true
            Assembly ass = Assembly.Load("System.Windows.Forms, Version=" + netVersion + 
                ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
            isUnderUI = (bool)ass.GetType("System.Windows.Forms.SystemInformation").InvokeMember(
                "UserInteractive",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
            
            if (!isUnderUI)
            {
                timer = new Timer(new TimerCallback(TimerCallback), null, 30 * 60000, 30 * 60000);
            }
            isTimerExpired = false;
            // Init runs at the end of the constructor, so its defaults are in place before a
            // caller assigns any property.
            Init();
        }

        #endregion

        #region Public members

        /// <summary>
        /// Sends a response to the IMAP client
        /// </summary>
        /// <param name="connection">Connection specified</param>
        /// <param name="tag">Data to be sent</param>
        /// <param name="command">The command</param>
        /// <param name="response">The response</param>
        public void SendTaggedResponse(CommandConnection connection, string tag,
            string command, string response)
        {
            // The line is tag, one space, response; e.g. tag "*" and "BYE IMAP engine signing off"
            // give the untagged BYE line.
            SendResponse(connection, command, tag + " " + response);
        }

        /// <summary>
        /// Sends a response to the IMAP client
        /// </summary>
        /// <param name="connection">Connection specified</param>
        /// <param name="parameters">Command params</param>
        /// <param name="response">The response</param>
        public void SendTaggedResponse(CommandConnection connection, Imap4CommandParams parameters,
            string response)
        {
            // The tag comes from the command through GetTaggedResponse, which substitutes "*" for
            // an empty tag.
            SendResponse(connection, parameters.Command, GetTaggedResponse(parameters, response));
        }

        /// <summary>
        /// Sends a response to the IMAP client
        /// </summary>
        /// <param name="connection">Connection specified</param>
        /// <param name="parameters">Command params</param>
        /// <param name="response">The response</param>
        /// <param name="args">An array of objects containing the values to add to the response.</param>
        public void SendTaggedResponse(CommandConnection connection, Imap4CommandParams parameters,
            string response, object[] args)
        {
            // The args fill placeholders in response, e.g. "{0} {1} completed" with OK and EXPUNGE
            // gives a4 OK EXPUNGE completed.
            SendResponse(connection, parameters.Command, GetTaggedResponse(parameters, response), args);
        }

        /// <summary>
        /// Sends an response to the IMAP Client and closes the connection.
        /// </summary>
        /// <param name="connection">Reference to the CommandConnection that has received the command.</param>
        /// <param name="response">A String that cotains a reponse.</param>
        /// <param name="parameters">Command params</param>
        public void SendTaggedResponseAndClose(CommandConnection connection,
            Imap4CommandParams parameters, string response)
        {
            // Used by LOGOUT so the tagged OK is the last line before the connection closes.
            SendResponseAndClose(connection, parameters.Command, GetTaggedResponse(parameters, response));
        }

        /// <summary>Gets/sets authorization mode.</summary>
        /// <remarks>By default, it is set to <see cref="Imap4AuthMode.UseBoth"/> which means
        /// that both plain authentication and SASL authentication is accepted by the server.</remarks>
        [DefaultValue(Imap4AuthMode.UseBoth)]
        public Imap4AuthMode UseAuth
        {
            get;
            set;
        }

        /// <summary>Gets/sets SASL authentication mechanism.</summary>
        [DefaultValue(ServerSaslFlags.UseCramMD5 | ServerSaslFlags.UseNTLM)]
        public ServerSaslFlags SaslFlags
        {
            get;
            set;
        }

        /// <summary>Gets collection of mail accounts used to login the server.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public MailUserAccountList UserAccounts
        {
            get;
            private set;
        }

        /// <summary>Gets/sets flag indicating if user names are case-insensitive.</summary>
        /// <remarks>By default, it is set to <strong>True</strong>.</remarks>
        [DefaultValue(true)]
        public bool CaseInsensitive
        {
            // Forwards to UserAccounts, so the setting affects account lookups made by
            // GetUserAccount.
            get { return UserAccounts.CaseInsensitive; }
            set { UserAccounts.CaseInsensitive = value; }
        }

        /// <summary>Gets/sets an array of server capabilities to be sent with the CAPABILITY command.</summary>
        /// <remarks>See a complete list of available Imap server capabilities at
        /// <a href="http://www.iana.org/assignments/imap4-capabilities">IANA web site</a>.</remarks>
        [DefaultValue(null)]
        public string[] Capabilities
        {
            get;
            set;
        }

        /// <summary>Gets/sets a char serving as the hierarchy separator. </summary>
        [DefaultValue('/')]
        public char MailBoxSeparator
        {
            get;
            set;
        }

        /// <summary>Gets/sets the host name used for authentication.</summary>
        /// <remarks>If the HostName property is empty, the value returned by HostResolver.GetLocalHost
        /// is used instead.</remarks>
        [DefaultValue("")]
        public string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the TCP port on which the Imap4Server object listens.
        /// </summary>
        /// <remarks>By default, it is set to 143.</remarks>
        [DefaultValue(143)]
        public new int Port
        {
            // Only forwards to the base port; redeclared so the default of 143 set in Init can be
            // attached as DefaultValue.
            get { return base.Port; }
            set { base.Port = value; }
        }

        /// <summary>
        /// Gets/sets the name of the server.
        /// </summary>
        /// <remarks>This name is used in the initial greetings sent to the client.
        /// By default, it is set to "Contoso Internet Suite IMAP4 service".
        /// </remarks>
        [DefaultValue("Contoso Internet Suite IMAP4 service")]
        public new string ServerName
        {
            // Only forwards to the base name, which OnConnectionAccepted puts into the greeting.
            get { return base.ServerName; }
            set { base.ServerName = value; }
        }

        #endregion

        #region Public constants

        /// <summary>
        /// Default server name
        /// </summary>
        public const string DefaultServerName = "Contoso Internet Suite IMAP4 service";

        /// <summary>
        /// OK
        /// </summary>
        public const string OkResponse = "OK";

        /// <summary>
        /// NO
        /// </summary>
        public const string NoResponse = "NO";

        /// <summary>
        /// BAD
        /// </summary>
        public const string BadResponse = "BAD";

        #endregion
    }
}
