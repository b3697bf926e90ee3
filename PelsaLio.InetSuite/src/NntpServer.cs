/*
 * Runs an NNTP news server on top of TcpCommandServer. GetCommands maps each command verb to a
 * handler. Each handler parses its parameters, checks the TLS mode, the selected group and
 * permissions, then sends a status line, often followed by dot-terminated lines. Group and article
 * contents are not kept in this class: handlers fill event-args objects and raise GetGroupInfo,
 * GetArticles, GetArticleSource and ArticleReceived so that subscribers supply or store the data.
 * Per-connection state on NntpCommandConnection carries over between commands: current group,
 * current article, user name, authorization flag and pending IHAVE message ID. Every refusal is
 * thrown as an NntpServerError carrying the numeric reply code.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using PelsaLio.InetSuite.Helpers;
using System.Globalization;
using System.Drawing;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/*'/>
	[ToolboxBitmap(typeof(NntpServer), "Resources.NntpServer.bmp")]
	public class NntpServer : TcpCommandServer
	{
		/// <summary>
		/// Specifies the default value of the <see cref="ServerName"/> property.
		/// </summary>
		public const string DefaultServerName = "Clever Internet Suite NNTP service";
		
		/// <summary>
		/// Reply codes indexed by "posting allowed": index 0 gives 201 and index 1 gives 200. The
		/// two arrays below use the same index, so all three must keep this order.
		/// </summary>
		static int[] postingStatus = new int[] {201, 200};
		/// <summary>
		/// Greeting and MODE READER text, chosen with the same 0/1 index as postingStatus.
		/// </summary>
		static string[] postingStatusMsg = new string[] {"Posting not allowed", "Posting allowed"};
		/// <summary>
		/// Posting flag written as the last column of LIST ACTIVE and NEWGROUPS lines: "n" at index
		/// 0, "y" at index 1.
		/// </summary>
		static string[] postingStatusBool = new string[] {"n", "y"};
		
		/// <summary>
		/// Static key objects identifying each event's handler in the Events list. Each add, remove
		/// and On* method must use the same key, or handlers are stored under one key and looked up
		/// under another.
		/// </summary>
		private static readonly object authenticate = new object();
		private static readonly object listCommand = new object();
		private static readonly object getGroupInfo = new object();
		private static readonly object canAccessGroup = new object();
		private static readonly object getArticles = new object();
		private static readonly object getArticleSource = new object();
		private static readonly object articleReceived = new object();
		private static readonly object canAcceptArticle = new object();
		private static readonly object createUserAccount = new object();

		System.Threading.Timer timer = null;
		bool isTimerExpired = false;
		bool isUnderUI = false;

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="Groups"]/*'/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public NewsGroupList Groups { get; private set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="UserAccounts"]/*'/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UserAccountList UserAccounts { get; private set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="CaseInsensitive"]/*'/>
		[DefaultValue(true)]
		public bool CaseInsensitive 
		{ 
			get 
			{
				// Delegates to the user account list, so UserAccounts must exist before this
				// property is read or set. Init creates it at construction. The same flag controls
				// the user-name comparison in HasUserGroupAccess.
				return UserAccounts.CaseInsensitive;
			}
			set 
			{
				UserAccounts.CaseInsensitive = value;
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="HelpText"]/*'/>
		public string[] HelpText { get; set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="OverviewFormat"]/*'/>
		public string[] OverviewFormat { get; set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="Capabilities"]/*'/>
		public string[] Capabilities { get; set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="Subscriptions"]/*'/>
		[DefaultValue(null)]
		public string[] Subscriptions { get; set;}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="TooOldDays"]/*'/>
		[DefaultValue(35)]
		public int TooOldDays { get; set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="HostName"]/*'/>
		[DefaultValue("")]
		public string HostName { get; set; }

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="Port"]/*'/>
		[DefaultValue(119)]
		public new int Port 
		{ 
			get 
			{
				// Hides the base Port only to attach the NNTP default of 119; storage stays in the
				// base class.
				return base.Port;
			}
			set 
			{
				base.Port = value;
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/property[@name="ServerName"]/*'/>
		[DefaultValue(DefaultServerName)]
		public new string ServerName 
		{ 
			get 
			{
				// Hides the base ServerName only to attach DefaultServerName as its designer
				// default.
				return base.ServerName;
			}
			set 
			{
				base.ServerName = value;
			}
		}

		void HandleNullCommand(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Reached through GetNullCommand for any verb not registered in GetCommands; it always
			// throws with code 500.
			RaiseNntpError(command, "command not recognized", 500);
		}

		void HandleAUTHINFO(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// In ExplicitRequire mode this throws 483 until STARTTLS has succeeded, so credentials
			// are never taken over a plain connection in that mode.
			CheckTlsMode(connection, command);

			// Expects exactly two words, such as "USER name" or "PASS secret". Anything else
			// throws 481 here, so str[0] and str[1] below are always present.
			string[] str = StringUtils.ExtractWords(parameters.Parameters, ' ');
			if ((str == null) || (str.Length != 2))
			{
				RaiseNntpError(command, "bad authinfo param", 481);
			}

			string paramType = StringUtils.UpperCase(str[0]);
			// The subcommand is upper-cased first, so "user" and "User" both match.
			if (paramType == "USER")
			{
				// A new USER clears any earlier login before PASS arrives. With a user name set
				// but isAuthorized false, HasUserGroupAccess denies every group, including groups
				// with no user list.
				connection.isAuthorized = false;
				connection.userName = str[1];
				SendResponse(connection, command, "381 PASS required");
			}
			else if (paramType == "PASS")
			{
				// PASS is only accepted after USER has set a name; otherwise it throws 482.
				if (StringUtils.IsEmpty(connection.UserName))
				{
					RaiseNntpError(command, "USER required", 482);
				}

				connection.isAuthorized = false;
				// DoAuthenticate consults the Authenticate event and the account list.
				// CheckAuthorized may then let Guard override the result, and it throws 502 on
				// failure, so the two lines after it run only on success.
				bool auth = DoAuthenticate(connection, connection.UserName, str[1]);
				CheckAuthorized(connection, command, auth);

				connection.isAuthorized = true;
				SendResponse(connection, command, "281 Ok");
			}
			else
			{
				RaiseNntpError(command, "bad authinfo param", 481);
			}
		}

		void HandleMODE(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Only "READER" and "STREAM" are accepted after upper-casing; any other value,
			// including an empty one, throws 500.
			string param = StringUtils.UpperCase(parameters.Parameters);
			if ("READER" == param)
			{
				connection.modeType = NntpModeType.Reader;
				// Posting counts as allowed when at least one group grants Post, not per user. For
				// example, it yields index 1, so the reply is "200 <ServerName>: Posting allowed".
				bool allowPost = GetAllowedPermission(NntpAccessPermission.Post);
				int index = allowPost ? 1 : 0;
				SendResponse(connection, command, "{0} {1}: {2}", postingStatus[index], ServerName, postingStatusMsg[index]);
				return;
			}
			if ("STREAM" == param)
			{
				connection.modeType = NntpModeType.Stream;
				SendResponse(connection, command, "203 StreamOK");
				return;
			}
			RaiseNntpError(command, "syntax error or bad command", 500);
		}

		void HandleQUIT(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Sends 205 and closes the connection; no later command is read on it.
			SendResponseAndClose(connection, command, "205 closing connection");
		}

		void HandleLIST(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			// The ListCommand event runs first. A subscriber that sets Handled must send its own
			// reply, because the built-in LIST variants are then skipped.
			NntpListCommandEventArgs e = new NntpListCommandEventArgs(connection, parameters);
			OnListCommand(e);
			if (e.Handled)
			{
				return;
			}

			// Matching is a substring test on the upper-cased parameters, checked in this order.
			// An empty parameter, "ACTIVE" or "ACTIVE.TIMES" gives the group list, since
			// "ACTIVE.TIMES" contains "ACTIVE". "OVERVIEW.FMT" gives the overview format and
			// "SUBSCRIPTIONS" gives the subscription list. Anything else throws 501.
			string upparams = StringUtils.UpperCase(parameters.Parameters);
			if (StringUtils.IsEmpty(upparams) || (upparams.IndexOf("ACTIVE") > -1))
			{
				HandleGroupList(connection, command, parameters);
				return;
			}
			if (upparams.IndexOf("OVERVIEW.FMT") > -1)
			{
				HandleOverviewFormat(connection, command, parameters);
				return;
			}
			if (upparams.IndexOf("SUBSCRIPTIONS") > -1)
			{
				HandleSubscriptions(connection, command, parameters);
				return;
			}
			RaiseNntpError(command, "command syntax error", 501);
		}

		void HandleNEWGROUPS(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			// Starts as the current local time. ParseNntpQuery overwrites date, gmt and dist from
			// the "yymmdd hhmmss [GMT] [<distributions>]" parameters.
			DateTime date = DateTime.Now;
			bool gmt = false;
			string dist = string.Empty;
			NntpUtils.ParseNntpQuery(parameters.Parameters, ref date, ref gmt, ref dist);

			StringCollectionEx list = new StringCollectionEx();
			// Walks every configured group. A group is listed only if the connection may read it
			// and it was created on or after the query date and matches the distributions.
			// GetGroupInfo then supplies the article range, and each line reads "name last first
			// y|n".
			foreach (NewsGroupItem item in Groups)
			{
				if (IsGroupAvailable(connection, item, NntpAccessPermission.Read) && IsGroupMatches(connection, item, date, gmt, dist))
				{
					NntpGetGroupInfoEventArgs e = new NntpGetGroupInfoEventArgs(connection, item);
					OnGetGroupInfo(e);
					int postingType = ((item.Permissions & NntpAccessPermission.Post) > 0) ? 1 : 0;
					list.Add(string.Format("{0} {1} {2} {3}", item.Name, e.LastArticle, e.FirstArticle, postingStatusBool[postingType]));
				}
			}

			SendResponse(connection, command, "231 list of new newsgroups follows");
			SendMultipleLines(connection, list, ".");
		}

		void HandleGROUP(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			// The group name is trimmed and looked up in Groups. An unknown name throws 411 before
			// any permission check is made.
			string param = StringUtils.Trim(parameters.Parameters);
			NewsGroupItem group = Groups.FindGroup(param);
			if (group == null)
			{
				RaiseNntpError(command, "no such news group", 411);
			}

			// Throws 502 or 480 when read access is refused, so selection state is not changed for
			// a group the user cannot read.
			CheckGroupAvailable(connection, command, group, NntpAccessPermission.Read);

			NntpGetGroupInfoEventArgs e = new NntpGetGroupInfoEventArgs(connection, group);
			OnGetGroupInfo(e);
			// Selecting a group sets the current article to the first article number reported by
			// GetGroupInfo. LAST, NEXT, STAT, XHDR and XOVER then work from that number.
			connection.currentGroup = group.Name;
			connection.currentArticle = e.FirstArticle;

			SendResponse(connection, command, "211 {0} {1} {2} {3} selected", e.ArticleCount, e.FirstArticle, e.LastArticle, group.Name);
		}

		void HandleNEWNEWS(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string param = StringUtils.Trim(parameters.Parameters);
			DateTime date = DateTime.Now;
			bool gmt = false;
			string dist = string.Empty;

			// The first word is the group name set and the rest is the date query. For example,
			// "comp.* 990101 000000 GMT" selects groups by "comp.*" and parses "990101 000000
			// GMT". Without a space the whole parameter is the name set and the date stays at the
			// current time.
			int index = param.IndexOf(' ');
			if (index > -1)
			{
				NntpUtils.ParseNntpQuery(param.Substring(index + 1), ref date, ref gmt, ref dist);
				param = param.Remove(index, param.Length - index);
			}

			NewsGroupList groups = Groups.SelectGroupsByNameSet(param);

			StringCollectionEx list = new StringCollectionEx();
			// Only readable groups are queried. GetArticles receives the date, GMT flag and
			// distributions, and each returned article contributes its normalized message ID.
			foreach (NewsGroupItem item in groups)
			{
				if (IsGroupAvailable(connection, item, NntpAccessPermission.Read))
				{
					NntpGetArticlesEventArgs e = new NntpGetArticlesEventArgs(connection, item, date, gmt, dist, new NntpArticleList());
					OnGetArticles(e);
					foreach (NntpArticleItem ai in e.Articles)
					{
						list.Add(NntpUtils.GetNormMessageID(ai.MessageID));
					}
				}
			}

			SendResponse(connection, command, "230 list of new articles by message-id follows");
			SendMultipleLines(connection, list, ".");
		}

		void HandleLISTGROUP(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string param = StringUtils.Trim(parameters.Parameters);
			// With no argument, LISTGROUP lists the currently selected group. If none is selected
			// the lookup below fails and throws 412.
			if (StringUtils.IsEmpty(param))
			{
				param = connection.CurrentGroup;
			}
			NewsGroupItem group = Groups.FindGroup(param);
			if (group == null)
			{
				RaiseNntpError(command, "no such news group", 412);
			}

			CheckGroupAvailable(connection, command, group, NntpAccessPermission.Read);

			StringCollectionEx list = new StringCollectionEx();
			// DateTime.MinValue with no distribution asks GetArticles for the group's full article
			// list rather than only new ones.
			NntpGetArticlesEventArgs e = new NntpGetArticlesEventArgs(connection, group, DateTime.MinValue, false, string.Empty, new NntpArticleList());
			OnGetArticles(e);
			foreach (NntpArticleItem ia in e.Articles)
			{
				list.Add(ia.ArticleNo.ToString());
			}

			// LISTGROUP also selects the group, like GROUP. The current article becomes the first
			// number returned, or 0 for an empty list, and 0 makes later LAST, NEXT and XOVER
			// calls throw 420.
			connection.currentGroup = param;
			connection.currentArticle = 0;
			if (e.Articles.Count > 0)
			{
				connection.currentArticle = e.Articles[0].ArticleNo;
			}

			SendResponse(connection, command, "211 list of article numbers follow");
			SendMultipleLines(connection, list, ".");
		}

		void HandleSTAT(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string messageID = string.Empty;
			int articleNo = 0;
			StringCollectionEx lines = new StringCollectionEx();
			// STAT runs the same lookup as ARTICLE but sends only the status line. The lines
			// collection is filled and then dropped.
			InternalGetArticle(connection, command, StringUtils.Trim(parameters.Parameters), ref articleNo, ref messageID, lines);

			SendResponse(connection, command, "223 {0} {1} article retrieved - request text separately", articleNo, messageID);
		}

		void HandleLAST(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			NewsGroupItem group = GetSelectedGroup(connection, command);
			// Current article numbers start at 1, so 0 means nothing has been selected yet.
			if (connection.CurrentArticle < 1)
			{
				RaiseNntpError(command, "no current article has been selected", 420);
			}
			// Moves back by exactly one number. For example, with current article 5 the source of
			// article 4 is requested. If GetArticleSource reports no success, the pointer stays at
			// 5 and 422 is thrown.
			int articleNo = connection.CurrentArticle - 1;

			NntpGetArticleSourceEventArgs e = new NntpGetArticleSourceEventArgs(connection, group, articleNo, string.Empty, new StringCollectionEx());
			OnGetArticleSource(e);
			if (!e.Success)
			{
				RaiseNntpError(command, "no previous article in this group", 422);
			}

			// The pointer moves only after the article was found, so a failed LAST leaves it
			// unchanged.
			connection.currentArticle = articleNo;
			SendResponse(connection, command, "223 {0} {1} article retrieved - request text separately", e.ArticleNo, NntpUtils.GetNormMessageID(e.MessageID));
		}

		void HandleNEXT(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			NewsGroupItem group = GetSelectedGroup(connection, command);
			if (connection.CurrentArticle < 1)
			{
				RaiseNntpError(command, "no current article has been selected", 420);
			}
			// Moves forward by exactly one number. With current article 5, article 6 is requested.
			// Gaps in numbering are not skipped, so a missing 6 gives 421 even when 7 exists.
			int articleNo = connection.CurrentArticle + 1;

			NntpGetArticleSourceEventArgs e = new NntpGetArticleSourceEventArgs(connection, group, articleNo, string.Empty, new StringCollectionEx());
			OnGetArticleSource(e);
			if (!e.Success)
			{
				RaiseNntpError(command, "no next article in this group", 421);
			}

			connection.currentArticle = articleNo;
			SendResponse(connection, command, "223 {0} {1} article retrieved - request text separately", e.ArticleNo, NntpUtils.GetNormMessageID(e.MessageID));
		}

		void HandleARTICLE(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string messageID = string.Empty;
			int articleNo = 0;
			StringCollectionEx lines = new StringCollectionEx();
			// InternalGetArticle throws on any failure. When it returns, lines holds the full
			// article, headers then an empty line then the body, as filled by GetArticleSource.
			InternalGetArticle(connection, command, StringUtils.Trim(parameters.Parameters), ref articleNo, ref messageID, lines);

			SendResponse(connection, command, "220 {0} {1} article retrieved - head and body follows", articleNo, messageID);
			SendMultipleLines(connection, lines, ".");
		}

		void HandleBODY(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string messageID = string.Empty;
			int articleNo = 0;
			StringCollectionEx lines = new StringCollectionEx();
			InternalGetArticle(connection, command, StringUtils.Trim(parameters.Parameters), ref articleNo, ref messageID, lines);

			// Drops header lines up to and including the first empty line. For example, ["From:
			// a", "Subject: b", "", "text"] leaves ["text"]. If the article has no empty line,
			// every line is removed and an empty body is sent.
			while (lines.Count > 0)
			{
				if (StringUtils.IsEmpty(lines[0]))
				{
					lines.RemoveAt(0);
					break;
				}
				lines.RemoveAt(0);
			}

			SendResponse(connection, command, "222 {0} {1} article retrieved - body follows", articleNo, messageID);
			SendMultipleLines(connection, lines, ".");
		}

		void HandleHEAD(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string messageID = string.Empty;
			int articleNo = 0;
			StringCollectionEx lines = new StringCollectionEx();
			InternalGetArticle(connection, command, StringUtils.Trim(parameters.Parameters), ref articleNo, ref messageID, lines);

			// Counts the header lines before the first empty line. For the same example the count
			// is 2, and that count is passed to SendMultipleLines along with the full list.
			int index = 0;
			foreach (string line in lines)
			{
				if (StringUtils.IsEmpty(line))
				{
					break;
				}
				index++;
			}

			SendResponse(connection, command, "221 {0} {1} article retrieved - head follows", articleNo, messageID);
			SendMultipleLines(connection, lines, ".", index);
		}

		void HandlePOST(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			// Posting is refused with 440 only when no group at all grants Post. Permission for
			// each target group is checked later in ValidatePostArticle.
			if (!GetAllowedPermission(NntpAccessPermission.Post))
			{
				RaiseNntpError(command, "posting not allowed", 440);
			}

			// Registers HandlePostArticle to receive the dot-terminated article data. This is done
			// before the 340 reply is sent, so data sent right after the reply already reaches
			// that handler.
			AcceptMultipleLines(connection, new NntpCommandInfo(command, new NntpCommandHandler(this.HandlePostArticle)));
			SendResponse(connection, command, "340 send article to be posted. End with <CR-LF>.<CR-LF>");
		}

		void HandleIHAVE(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			string messageID = StringUtils.Trim(parameters.Parameters);
			// The message ID must contain both '<' and '>' somewhere; their order and position are
			// not checked here.
			if (StringUtils.IsEmpty(messageID) || (messageID.IndexOf('<') < 0) || (messageID.IndexOf('>') < 0))
			{
				RaiseNntpError(command, "article not wanted - Missing angle brackets", 435);
			}

			// CanAcceptArticle starts with Allow true, so without a subscriber every ID that
			// passes the bracket check is wanted.
			NntpCanAcceptArticleEventArgs e = new NntpCanAcceptArticleEventArgs(connection, messageID, true);
			OnCanAcceptArticle(e);
			if (!e.Allow)
			{
				RaiseNntpError(command, "article not wanted - do not send it", 435);
			}

			// Stored on the connection because the article text arrives later in
			// HandleIHaveArticle. There it must match the article's own Message-ID header and is
			// used when storing.
			connection.messageID = messageID;
			AcceptMultipleLines(connection, new NntpCommandInfo(command, new NntpCommandHandler(this.HandleIHaveArticle)));
			SendResponse(connection, command, "335 send article to be transferred.  End with <CR-LF>.<CR-LF>");
		}

		void HandleSLAVE(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Only records the flag on the connection; no other shown code reads it.
			connection.isSlave = true;
			SendResponse(connection, command, "202 slave status noted");
		}

		void HandleHELP(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			StringCollectionEx list = new StringCollectionEx();
			// Each help line is indented by two spaces. HelpText is filled with defaults in Init
			// and may be replaced.
			foreach (string line in HelpText)
			{
				list.Add("  " + line);
			}
			SendResponse(connection, command, "100 Legal commands");
			SendMultipleLines(connection, list, ".");
		}

		void HandleDATE(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			DateTime date = DateTime.Now;
			// The time is converted to UTC before formatting, so the 111 reply is independent of
			// the server's time zone. The format is 14 digits, year through seconds.
			date = date.ToUniversalTime();
			SendResponse(connection, command, "111 " + date.ToString("yyyyMMddHHmmss"));
		}

		void HandleCAPABILITIES(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			StringCollectionEx list = new StringCollectionEx();
			GetCapabilities(connection, list);
			SendResponse(connection, command, "101 Capability list:");
			SendMultipleLines(connection, list, ".");
		}

		void HandleSTARTTLS(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Refused with 580 when TLS is not configured at all, and with 502 when TLS is already
			// active, either implicitly or from an earlier STARTTLS.
			if (UseTls == ServerTlsMode.None)
			{
				RaiseNntpError(command, "Can not initiate TLS negotiation", 580);
			}

			if ((UseTls == ServerTlsMode.Implicit) || connection.IsTls)
			{
				RaiseNntpError(command, "STARTTLS not allowed with active TLS layer", 502);
			}

			// Connection parameters are reset before StartTls, the same call CheckAuthorized makes
			// after a failed login. The 382 reply is sent after StartTls has been called.
			connection.InitParams();
			StartTls(connection);
			SendResponse(connection, command, "382 Continue with TLS negotiation");
		}

		void HandleXHDR(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			NewsGroupItem group = GetSelectedGroup(connection, command);
			// For example, "Subject 10-20" gives field "Subject" and range "10-20". A missing
			// range falls back to the current article number, and a missing current article throws
			// 420.
			string[] parms = StringUtils.ExtractWords(StringUtils.Trim(parameters.Parameters), ' ');
			string range = string.Empty;
			string field = string.Empty;
			if ((parms != null) && (parms.Length > 0))
			{
				field = parms[0];
			}
			if ((parms != null) && (parms.Length > 1))
			{
				range = parms[1];
			}

			if (StringUtils.IsEmpty(range))
			{
				if (connection.CurrentArticle < 1)
				{
					RaiseNntpError(command, "no current article has been selected", 420);
				}
				range = connection.CurrentArticle.ToString();
			}

			StringCollectionEx lines = new StringCollectionEx();
			// A range wrapped in angle brackets is read as a single message ID. Otherwise the
			// group's full article list is fetched and narrowed with SelectArticles. Each line is
			// "number value", separated by a space, and articles whose source cannot be found are
			// left out.
			if ((range[0] == '<') && (range[range.Length - 1] == '>'))
			{
				string line = CollectArticleHeaders(connection, command, group, range, new string[]{field}, " ");
				if (!StringUtils.IsEmpty(line))
				{
					lines.Add(line);
				}
			}
			else
			{
				NntpGetArticlesEventArgs e = new NntpGetArticlesEventArgs(connection, group, DateTime.MinValue, false, string.Empty, new NntpArticleList());
				OnGetArticles(e);
				NntpArticleList list = e.Articles.SelectArticles(range);
				foreach (NntpArticleItem item in list)
				{
					string line = CollectArticleHeaders(connection, command, group, item.MessageID, new string[]{field}, " ");
					if (!StringUtils.IsEmpty(line))
					{
						lines.Add(line);
					}
				}
			}

			SendResponse(connection, command, "221 {0} fields follow", field);
			SendMultipleLines(connection, lines, ".");
		}

		void HandleXOVER(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			CheckTlsMode(connection, command);

			NewsGroupItem group = GetSelectedGroup(connection, command);
			// XOVER takes a range or a bracketed message ID in the same way as XHDR. It uses every
			// entry of OverviewFormat as the field list, joined by tabs.
			string param = StringUtils.Trim(parameters.Parameters);

			if (StringUtils.IsEmpty(param))
			{
				if (connection.CurrentArticle < 1)
				{
					RaiseNntpError(command, "no current article has been selected", 420);
				}
				param = connection.CurrentArticle.ToString();
			}

			StringCollectionEx lines = new StringCollectionEx();
			if ((param[0] == '<') && (param[param.Length - 1] == '>'))
			{
				// A null or empty OverviewFormat gives lines holding only the article number. LIST
				// OVERVIEW.FMT refuses to report such a format with 503.
				string info = CollectArticleHeaders(connection, command, group, param, OverviewFormat, "\t");
				if (!StringUtils.IsEmpty(info))
				{
					lines.Add(info);
				}
			}
			else
			{
				NntpGetArticlesEventArgs e = new NntpGetArticlesEventArgs(connection, group, DateTime.MinValue, false, string.Empty, new NntpArticleList());
				OnGetArticles(e);
				NntpArticleList list = e.Articles.SelectArticles(param);
				foreach (NntpArticleItem item in list)
				{
					string info = CollectArticleHeaders(connection, command, group, item.MessageID, OverviewFormat, "\t");
					if (!StringUtils.IsEmpty(info))
					{
						lines.Add(info);
					}
				}
			}

			SendResponse(connection, command, "224 data follows");
			SendMultipleLines(connection, lines, ".");
		}

		void HandlePostArticle(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// AcceptCommands pairs with the AcceptMultipleLines call in HandlePOST. It runs before
			// any validation, so it is reached even when a check below throws.
			AcceptCommands(connection);
			StringCollectionEx article = parameters.RawData;
			// Throws 441 on the first problem found. On success it returns the target groups, each
			// already checked for Post access.
			NewsGroupList groups = ValidatePostArticle(connection, command, article);
			
			// If the posted article has no Message-ID header, one is generated from the host name
			// and inserted as the first line before delivery. Every group then receives the same
			// ID.
			string messageID = GetMessageID(article);
			if (StringUtils.IsEmpty(messageID))
			{
				messageID = GenMessageID();
				article.Insert(0, "Message-ID: " + messageID);
			}

			// ArticleReceived is raised once per target group. A failure throws 441 at that group,
			// so groups earlier in the Newsgroups header have already received the article.
			foreach (NewsGroupItem group in groups)
			{
				NntpArticleReceivedEventArgs e = new NntpArticleReceivedEventArgs(connection, group, messageID, article);
				OnArticleReceived(e);
				if (!e.Success)
				{
					RaiseNntpError(command, "posting failed", 441);
				}
			}

			SendResponse(connection, command, "240 article posted ok");
		}

		void HandleIHaveArticle(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Restores command handling first, the counterpart of AcceptMultipleLines in
			// HandleIHAVE, and does so before any check below can throw.
			AcceptCommands(connection);
			StringCollectionEx article = parameters.RawData;
			NewsGroupList groups = ValidateIHaveArticle(connection, command, article);

			// First pass: if any target group already has an article with this ID, the whole
			// transfer is rejected with 437 before any group receives it.
			foreach (NewsGroupItem group in groups)
			{
				NntpGetArticleSourceEventArgs e = new NntpGetArticleSourceEventArgs(connection, group, 0, connection.MessageID, new StringCollectionEx());
				OnGetArticleSource(e);
				if (e.Success)
				{
					RaiseNntpError(command, "article rejected - do not try again", 437);
				}
			}
			// Second pass stores the article in each group under the ID announced in the IHAVE
			// command. A failure throws 437 after earlier groups have received it.
			foreach (NewsGroupItem group in groups)
			{
				NntpArticleReceivedEventArgs e = new NntpArticleReceivedEventArgs(connection, group, connection.MessageID, article);
				OnArticleReceived(e);
				if (!e.Success)
				{
					RaiseNntpError(command, "article rejected - do not try again", 437);
				}
			}

			SendResponse(connection, command, "235 article transferred ok");
		}

		void HandleGroupList(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			StringCollectionEx list = new StringCollectionEx();
			// The first word is the LIST keyword and the optional second word is a wildmat
			// pattern. "LIST ACTIVE comp.*" filters by "comp.*", and plain "LIST" passes an empty
			// pattern to SelectGroupsByWildMat.
			string[] words = StringUtils.ExtractWords(parameters.Parameters, ' ');
			string groups = string.Empty;
			if (words.Length > 1)
			{
				groups = words[1];
			}

			// With ACTIVE.TIMES each line is "name times owner" from the group item. Otherwise it
			// is "name last first y|n", with the range supplied by GetGroupInfo.
			bool times = StringUtils.UpperCase(parameters.Parameters).IndexOf("ACTIVE.TIMES") > -1;

			NewsGroupList found = Groups.SelectGroupsByWildMat(groups);
			foreach (NewsGroupItem item in found)
			{
				if (IsGroupAvailable(connection, item, NntpAccessPermission.Read))
				{
					NntpGetGroupInfoEventArgs e = new NntpGetGroupInfoEventArgs(connection, item);
					OnGetGroupInfo(e);
					if (times)
					{
						list.Add(string.Format("{0} {1} {2}", item.Name, item.Times, item.Owner));
					}
					else
					{
						int postingType = ((item.Permissions & NntpAccessPermission.Post) > 0) ? 1 : 0;
						list.Add(string.Format("{0} {1} {2} {3}", item.Name, e.LastArticle, e.FirstArticle, postingStatusBool[postingType]));
					}
				}
			}

			SendResponse(connection, command, "215 list of newsgroups follows");
			SendMultipleLines(connection, list, ".");
		}

		void HandleOverviewFormat(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Each entry is sent with a trailing colon added when it has none. "Subject" becomes
			// "Subject:", while "Subject:" and "Xref:full" are sent unchanged.
			if ((OverviewFormat == null) || (OverviewFormat.Length == 0))
			{
				RaiseNntpError(command, "program error, function not performed", 503);
			}

			StringCollectionEx list = new StringCollectionEx();
			foreach (string line in OverviewFormat)
			{
				if (line.IndexOf(':') < 0)
				{
					list.Add(line + ":");
				}
				else
				{
					list.Add(line);
				}
			}

			SendResponse(connection, command, "215 information follows");
			SendMultipleLines(connection, list, ".");
		}

		void HandleSubscriptions(NntpCommandConnection connection, string command, TcpCommandParams parameters)
		{
			// Without configured subscriptions the reply is 503 instead of an empty list.
			// Subscriptions is null by default.
			if ((Subscriptions == null) || (Subscriptions.Length == 0))
			{
				RaiseNntpError(command, "list not available", 503);
			}

			StringCollectionEx list = new StringCollectionEx();
			list.AddRange(Subscriptions);

			SendResponse(connection, command, "215 list of default group subscriptions follow");
			SendMultipleLines(connection, list, ".");
		}

		string CollectArticleHeaders(NntpCommandConnection connection, string command, NewsGroupItem group, 
			string messageID, string[] fieldNames, string delimiter)
		{
			// Looks the article up by message ID only; article number 0 is passed. An unknown
			// article yields an empty string, and callers skip empty results.
			NntpGetArticleSourceEventArgs e = new NntpGetArticleSourceEventArgs(connection, group, 0, messageID, new StringCollectionEx());
			OnGetArticleSource(e);
			if (!e.Success)
			{
				return string.Empty;
			}

			// Only the article's header fields are read, through MailHeaderFieldList, and no text
			// is decoded (EncodeMethod.None).
			MailHeaderFieldList headers = new MailHeaderFieldList("iso-8859-1", EncodeMethod.None, 76);
			headers.Parse(0, e.ArticleSource);

			// The line always begins with the article number reported by GetArticleSource. Each
			// field value is then appended after the delimiter.
			string result = e.ArticleNo.ToString();
			foreach (string fieldName in fieldNames)
			{
				// An entry is split at ':'. The part before it is the header name. A second part
				// equal to "full", ignoring case and surrounding spaces, puts the header name in
				// front of the value. For example, "Xref:full" gives "Xref: <value>", while
				// "Subject:" gives just the subject text.
				string[] list = StringUtils.ExtractWords(fieldName, ':');
				string fName = string.Empty;
				string fFlag = string.Empty;
				if (list.Length > 0)
				{
					fName = list[0];
				}
				if ((list.Length > 1) && (StringUtils.LowerCase(StringUtils.Trim(list[1])) == "full"))
				{
					fFlag = fFlag + fName + ": ";
				}
				string line = fFlag + headers.GetFieldValue(fName);
				// Tabs inside a header value become spaces so that the value cannot be mistaken
				// for the tab delimiter used by XOVER.
				line = line.Replace('\t', ' ');
				result = result + delimiter + line;
			}

			return result;
		}

		NewsGroupItem GetSelectedGroup(NntpCommandConnection connection, string command)
		{
			// A selection is needed both as a name on the connection and as a group that still
			// exists in Groups. Both cases throw 412, then read access is checked again.
			if (StringUtils.IsEmpty(connection.CurrentGroup))
			{
				RaiseNntpError(command, "no newsgroup has been selected", 412);
			}
			NewsGroupItem group = Groups.FindGroup(connection.CurrentGroup);
			if (group == null)
			{
				RaiseNntpError(command, "no newsgroup has been selected", 412);
			}

			CheckGroupAvailable(connection, command, group, NntpAccessPermission.Read);

			return group;
		}

		void InternalGetArticle(NntpCommandConnection connection, string command, string parameter, 
			ref int articleNo, ref string messageID, StringCollectionEx article)
		{
			// Article commands always need a selected, readable group, even when the article is
			// requested by message ID.
			NewsGroupItem group = GetSelectedGroup(connection, command);

			messageID = parameter;
			// A positive number selects by article number and clears messageID. For example, "42"
			// gives articleNo 42 and an empty ID. Input that yields no positive number, such as
			// "<id@host>", stays a message ID.
			articleNo = StringUtils.StrToIntDef(messageID, 0);
			if (articleNo > 0)
			{
				messageID = string.Empty;
			}

			// No argument at all falls back to the current article. If none is selected this
			// throws 420.
			if ((articleNo < 1) && StringUtils.IsEmpty(messageID))
			{
				if (connection.CurrentArticle < 1)
				{
					RaiseNntpError(command, "no current article has been selected", 420);
				}
				articleNo = connection.CurrentArticle;
			}

			NntpGetArticleSourceEventArgs e = new NntpGetArticleSourceEventArgs(connection, group, articleNo, messageID, article);
			OnGetArticleSource(e);
			if (!e.Success)
			{
				RaiseNntpError(command, "no such article number in this group", 423);
			}

			// Only a lookup by number moves the current article pointer; a lookup by message ID
			// leaves it unchanged.
			if (StringUtils.IsEmpty(messageID))
			{
				connection.currentArticle = articleNo;
			}

			// The values returned to the caller come from the event, so a message-ID lookup still
			// reports the article's number, and the ID is normalized for the reply line.
			articleNo = e.ArticleNo;
			messageID = NntpUtils.GetNormMessageID(e.MessageID);
		}

		NewsGroupList ValidatePostArticle(NntpCommandConnection connection, string command, StringCollectionEx article)
		{
			// Checks run in order, each throwing 441: empty data, then the From, Newsgroups and
			// Subject headers, a body after the header block, and finally each named group.
			if (article.Count == 0)
			{
				RaiseNntpError(command, "Article is empty?", 441);
			}

			NewsGroupList result = new NewsGroupList();
			using (MailMessage mail = new MailMessage())
			{
				// Assigning the article lines as HeaderSource lets MailMessage parse From,
				// Newsgroups and Subject. The message is disposed at the end of the using block
				// and only the group list is kept.
				mail.HeaderSource = article;

				if (StringUtils.IsEmpty(mail.From.FullAddress))
				{
					RaiseNntpError(command, "Required header missing {From:}", 441);
				}
				if ((mail.NewsGroups == null) || (mail.NewsGroups.Length == 0))
				{
					RaiseNntpError(command, "Required header missing {Newsgroups:}", 441);
				}
				if (StringUtils.IsEmpty(mail.Subject))
				{
					RaiseNntpError(command, "Required header missing {Subject:}", 441);
				}
				if (!HasArticleBody(article))
				{
					RaiseNntpError(command, "no body found", 441);
				}

				foreach (string groupName in mail.NewsGroups)
				{
					// Every listed group must exist and allow posting for this user; one unknown
					// or forbidden group rejects the whole article.
					NewsGroupItem group = Groups.FindGroup(groupName);
					if (group == null)
					{
						RaiseNntpError(command, "no such news group", 441);
					}
					CheckGroupAvailable(connection, command, group, NntpAccessPermission.Post);
					result.Add(group);
				}
			}
			return result;
		}

		NewsGroupList ValidateIHaveArticle(NntpCommandConnection connection, string command, StringCollectionEx article)
		{
			if (article.Count == 0)
			{
				RaiseNntpError(command, "article rejected - do not try again (NULL Item)", 437);
			}

			NewsGroupList result = new NewsGroupList();
			using (MailMessage mail = new MailMessage())
			{
				mail.HeaderSource = article;

				// The Message-ID header must equal the ID announced in the IHAVE command, compared
				// exactly, including case.
				if (StringUtils.IsEmpty(mail.MessageID) || (mail.MessageID != connection.MessageID))
				{
					RaiseNntpError(command, "article rejected - do not try again later (No msgid in headers)", 437);
				}
				if ((mail.NewsGroups == null) || (mail.NewsGroups.Length == 0))
				{
					RaiseNntpError(command, "article rejected - do not try again later (No newsgroups match)", 437);
				}
				if (!HasArticleBody(article))
				{
					RaiseNntpError(command, "article rejected - do not try again later (Item body is empty)", 437);
				}
				// Age is the rounded number of days between now and the Date header, rejected when
				// it reaches TooOldDays. With the default 35, an article dated 34.6 days ago
				// rounds to 35 and is refused, while one from 34.4 days ago rounds to 34 and is
				// kept.
				if (Convert.ToInt32(Math.Round(DateTime.Now.Subtract(mail.Date).TotalDays)) >= TooOldDays)
				{
					RaiseNntpError(command, "article rejected - do not try again later (Message is too old)", 437);
				}

				foreach (string groupName in mail.NewsGroups)
				{
					NewsGroupItem group = Groups.FindGroup(groupName);
					if (group == null)
					{
						RaiseNntpError(command, "article rejected - do not try again later (No newsgroups match)", 437);
					}
					// Transfer needs the IHave permission on each group, not Post.
					CheckGroupAvailable(connection, command, group, NntpAccessPermission.IHave);
					result.Add(group);
				}
			}
			return result;
		}

		string GetMessageID(IList article)
		{
			// Parses the article lines as header fields with the same settings as
			// CollectArticleHeaders. An article without a Message-ID header is expected to give an
			// empty value, which HandlePostArticle tests.
			MailHeaderFieldList headers = new MailHeaderFieldList("iso-8859-1", EncodeMethod.None, 76);
			headers.Parse(0, article);
			return headers.GetFieldValue("Message-ID");
		}

		void GetCapabilities(NntpCommandConnection connection, StringCollectionEx list)
		{
			// STARTTLS is offered only when TLS is configured and not yet active on this
			// connection.
			if ((UseTls != ServerTlsMode.None) && !connection.IsTls)
			{
				list.Add("STARTTLS");
			}
			// READER is listed only on connections without TLS and only when some group grants
			// Read. IHAVE is listed when some group grants IHave.
			if (!connection.IsTls && GetAllowedPermission(NntpAccessPermission.Read))
			{
				list.Add("READER");
			}

			if (GetAllowedPermission(NntpAccessPermission.IHave))
			{
				list.Add("IHAVE");
			}

			// The configured Capabilities lines are appended after the computed ones, each as
			// given.
			if (Capabilities != null)
			{
				foreach (string line in Capabilities)
				{
					list.Add(line);
				}
			}
		}

		bool GetAllowedPermission(NntpAccessPermission required)
		{
			// True when at least one configured group has any bit of the required permission. With
			// no groups it is false for every permission.
			foreach (NewsGroupItem group in Groups)
			{
				if ((group.Permissions & required) > 0)
				{
					return true;
				}
			}

			return false;
		}

		string GetHostName()
		{
			// An empty HostName falls back to the local host name. It is used in the greeting and
			// in generated message IDs.
			if (StringUtils.IsEmpty(HostName))
			{
				return HostResolver.GetLocalHost();
			}

			return HostName;
		}

		bool HasArticleBody(StringCollectionEx article)
		{
			// First loop finds the first empty line, which ends the header block. Second loop
			// looks for any non-empty line after it. ["Subject: x", "", "", "body"] gives true;
			// ["Subject: x", ""] gives false, and so does an article with no empty line.
			int pos = 0;
			for (; pos < article.Count; pos++)
			{
				if (StringUtils.IsEmpty(article[pos]))
				{
					break;
				}
			}
			for (; pos < article.Count; pos++)
			{
				if (!StringUtils.IsEmpty(article[pos]))
				{
					return true;
				}
			}
			return false;
		}

		bool HasGroupPermissions(NewsGroupItem group, NntpAccessPermission required)
		{
			// A bitwise test, so it is true when any bit of required is set in the group's
			// permissions.
			return (group.Permissions & required) > 0;
		}

		bool HasUserGroupAccess(NntpCommandConnection connection, NewsGroupItem group)
		{
			bool result = false;
			// Anonymous connections may use only groups without a user list.
			if (StringUtils.IsEmpty(connection.UserName))
			{
				result = (group.Users == null) || (group.Users.Length == 0);				
			}
			else if (connection.IsAuthorized)
			{
				result = false;
				if (group.Users != null)
				{
					foreach (string user in group.Users)
					{
						result = String.Compare(user, connection.UserName, CaseInsensitive, CultureInfo.InvariantCulture) == 0;
						if (result)
						{
							break;
						}
					}
				}
			}
			return result;
		}

		bool IsGroupMatches(NntpCommandConnection connection, NewsGroupItem group, DateTime date, bool gmt, string distributions)
		{
			bool result;
			if (gmt)
			{
				// With GMT set, the query time is treated as UTC and converted to local time
				// before comparing with the group's CreatedOn.
				result = group.CreatedOn >= date.ToLocalTime();
			}
			else
			{
				result = group.CreatedOn >= date;
			}
			// Distributions are a comma-separated list, matched case-insensitively as substrings
			// of the group name. For example, "comp,sci" matches "comp.lang.c", because "COMP"
			// occurs in "COMP.LANG.C".
			if (result && (!StringUtils.IsEmpty(distributions)))
			{
				result = false;
				foreach (string dist in StringUtils.ExtractWords(distributions, ','))
				{
					result = (StringUtils.UpperCase(group.Name).IndexOf(StringUtils.UpperCase(dist)) > -1);
					if (result)
					{
						break;
					}
				}
			}
			return result;
		}

		bool IsGroupAvailable(NntpCommandConnection connection, NewsGroupItem group, NntpAccessPermission required)
		{
			// The built-in permission and user checks give only a default. CanAccessGroup receives
			// it as Allow and may change it in either direction. This form filters lists without
			// throwing.
			bool result = HasGroupPermissions(group, required);
			if (result)
			{
				result = HasUserGroupAccess(connection, group);
			}
			NntpCanAccessGroupEventArgs e = new NntpCanAccessGroupEventArgs(connection, group, required, result);
			OnCanAccessGroup(e);
			return e.Allow;
		}

		void CheckGroupAvailable(NntpCommandConnection connection, string command, NewsGroupItem group, NntpAccessPermission required)
		{
			// The throwing form used for a single group: 502 when the group lacks the permission
			// and 480 when the user may not use it. CanAccessGroup is then raised with Allow true,
			// so a subscriber can only narrow access here, never widen it.
			if (!HasGroupPermissions(group, required))
			{
				RaiseNntpError(command, "no permission", 502);
			}

			if (!HasUserGroupAccess(connection, group))
			{
				RaiseNntpError(command, "no permission", 480);
			}

			NntpCanAccessGroupEventArgs e = new NntpCanAccessGroupEventArgs(connection, group, required, true);
			OnCanAccessGroup(e);
			if (!e.Allow)
			{
				RaiseNntpError(command, "no permission", 502);
			}
		}

		void CheckAuthorized(NntpCommandConnection connection, string command, bool isAuthorized)
		{
			// When a Guard is set, it gets the final word on the login result and receives the
			// user name, peer address and this server's port.
			if (Guard != null)
			{
				isAuthorized = Guard.Login(connection.UserName, isAuthorized, connection.PeerIP, this.Port);
			}
			if (!isAuthorized)
			{
				// A failed login resets the connection parameters before throwing 502.
				connection.InitParams();
				RaiseNntpError(command, "Authentication error", 502);
			}
		}

		void CheckTlsMode(NntpCommandConnection connection, string command)
		{
			if (this.UseTls == ServerTlsMode.ExplicitRequire && !connection.IsTls)
			{
				RaiseNntpError(command, "Encryption or stronger authentication required", 483);
			}
		}

		static void RaiseNntpError(string command, string message, int code)
		{
			// Always throws. The message text begins with the code, such as "501 command syntax
			// error", and the code is also stored as a separate value on the exception.
			throw new NntpServerError(command, string.Format("{0} {1}", code, message), code);
		}

		bool DoAuthenticate(NntpCommandConnection connection, string userName, string password)
		{
			// The account may come from the CreateUserAccount event or the UserAccounts list, and
			// may be null for an unknown user.
			UserAccountItem account = GetUserAccount(connection, userName);
			NntpAuthenticateEventArgs e = new NntpAuthenticateEventArgs(connection, account, userName, password);
			OnAuthenticate(e);
			// Unless a subscriber set Handled, an existing account checks the password itself.
			// Otherwise the IsAuthorized value left on the event args decides.
			if (!e.Handled && (e.Account != null))
			{
				return e.Account.Authenticate(password);
			}
			return e.IsAuthorized;
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="GetUserAccount"]/*'/>
		protected UserAccountItem GetUserAccount(NntpCommandConnection connection, string userName)
		{
			// A CreateUserAccount subscriber can supply an account for this user, which takes
			// precedence. Only when none is supplied is UserAccounts searched by name.
			NntpCreateUserAccountEventArgs e = new NntpCreateUserAccountEventArgs(connection, userName);
			OnCreateUserAccount(e);
			if (e.Account != null)
			{
				return e.Account;
			}
			return UserAccounts.AccountByUserName(userName);
		}
		
		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnConnectionAccepted"]/*'/>
		protected internal override void OnConnectionAccepted(ConnectionAcceptedEventArgs e)
		{
			// If a base ConnectionAccepted subscriber marked the connection handled, no greeting
			// is sent.
			base.OnConnectionAccepted(e);
			if (e.Handled)
			{
				return;
			}

			// The greeting is "<code> <host> <ServerName>, <text>". For example, when any group
			// grants Post it reads "200 host Clever Internet Suite NNTP service, Posting allowed".
			bool allowPost = GetAllowedPermission(NntpAccessPermission.Post);
			int index = allowPost ? 1 : 0;
			SendResponse((CommandConnection)e.Connection, string.Empty, "{0} {1} {2}, {3}", 
				postingStatus[index], GetHostName(), ServerName, postingStatusMsg[index]);
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="CreateDefaultConnection"]/*'/>
		protected override UserConnection CreateDefaultConnection()
		{
			return new NntpCommandConnection();
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="GetCommands"]/*'/>
		protected override void GetCommands()
		{
			// Each registration maps a command verb to its handler. Verbs not listed here reach
			// GetNullCommand and receive 500.
			Commands.Add(new NntpCommandInfo("AUTHINFO", new NntpCommandHandler(this.HandleAUTHINFO)));
			Commands.Add(new NntpCommandInfo("MODE", new NntpCommandHandler(this.HandleMODE)));
			Commands.Add(new NntpCommandInfo("QUIT", new NntpCommandHandler(this.HandleQUIT)));
			Commands.Add(new NntpCommandInfo("LIST", new NntpCommandHandler(this.HandleLIST)));
			Commands.Add(new NntpCommandInfo("NEWGROUPS", new NntpCommandHandler(this.HandleNEWGROUPS)));
			Commands.Add(new NntpCommandInfo("GROUP", new NntpCommandHandler(this.HandleGROUP)));
			Commands.Add(new NntpCommandInfo("NEWNEWS", new NntpCommandHandler(this.HandleNEWNEWS)));
			Commands.Add(new NntpCommandInfo("LISTGROUP", new NntpCommandHandler(this.HandleLISTGROUP)));
			Commands.Add(new NntpCommandInfo("STAT", new NntpCommandHandler(this.HandleSTAT)));
			Commands.Add(new NntpCommandInfo("LAST", new NntpCommandHandler(this.HandleLAST)));
			Commands.Add(new NntpCommandInfo("NEXT", new NntpCommandHandler(this.HandleNEXT)));
			Commands.Add(new NntpCommandInfo("ARTICLE", new NntpCommandHandler(this.HandleARTICLE)));
			Commands.Add(new NntpCommandInfo("BODY", new NntpCommandHandler(this.HandleBODY)));
			Commands.Add(new NntpCommandInfo("HEAD", new NntpCommandHandler(this.HandleHEAD)));
			Commands.Add(new NntpCommandInfo("POST", new NntpCommandHandler(this.HandlePOST)));
			Commands.Add(new NntpCommandInfo("IHAVE", new NntpCommandHandler(this.HandleIHAVE)));
			Commands.Add(new NntpCommandInfo("SLAVE", new NntpCommandHandler(this.HandleSLAVE)));
			Commands.Add(new NntpCommandInfo("HELP", new NntpCommandHandler(this.HandleHELP)));
			Commands.Add(new NntpCommandInfo("DATE", new NntpCommandHandler(this.HandleDATE)));
			Commands.Add(new NntpCommandInfo("CAPABILITIES", new NntpCommandHandler(this.HandleCAPABILITIES)));
			Commands.Add(new NntpCommandInfo("STARTTLS", new NntpCommandHandler(this.HandleSTARTTLS)));
			Commands.Add(new NntpCommandInfo("XHDR", new NntpCommandHandler(this.HandleXHDR)));
			Commands.Add(new NntpCommandInfo("XOVER", new NntpCommandHandler(this.HandleXOVER)));
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="GetNullCommand"]/*'/>
		protected override TcpCommandInfo GetNullCommand(TcpCommandParams parameters)
		{
			// Wraps an unknown verb in a handler that always throws 500, keeping the client's
			// command text for the error.
			return new NntpCommandInfo(parameters.Command, new NntpCommandHandler(this.HandleNullCommand));
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnStarted"]/*'/>
		protected override void OnStarted(EventArgs e)
		{
			CheckDemo();
			base.OnStarted(e);
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="ProcessUnhandledError"]/*'/>
		protected override void ProcessUnhandledError(CommandConnection connection, TcpCommandParams parameters, Exception ex)
		{
			// Errors that reach this override get a 503 reply instead of closing the connection.
			SendResponse(connection, parameters.Command, "503 program fault - command not performed");
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="GenMessageID"]/*'/>
		protected virtual string GenMessageID()
		{
			// Message IDs are built from GetHostName, so a set HostName appears in generated IDs.
			return MailUtils.GenerateMessageID(GetHostName());
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnCreateUserAccount"]/*'/>
		protected virtual void OnCreateUserAccount(NntpCreateUserAccountEventArgs e)
		{
			// Each On* method reads the current handler for its key from Events and calls it
			// synchronously. Subscribers change the event args in place and the calling handler
			// reads them afterwards.
			NntpCreateUserAccountEventHandler handler = (NntpCreateUserAccountEventHandler)Events[createUserAccount];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnAuthenticate"]/*'/>
		protected virtual void OnAuthenticate(NntpAuthenticateEventArgs e)
		{
			NntpAuthenticateEventHandler handler = (NntpAuthenticateEventHandler)Events[authenticate];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnListCommand"]/*'/>
		protected virtual void OnListCommand(NntpListCommandEventArgs e)
		{
			NntpListCommandEventHandler handler = (NntpListCommandEventHandler)Events[listCommand];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnGetGroupInfo"]/*'/>
		protected virtual void OnGetGroupInfo(NntpGetGroupInfoEventArgs e)
		{
			NntpGetGroupInfoEventHandler handler = (NntpGetGroupInfoEventHandler)Events[getGroupInfo];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnCanAccessGroup"]/*'/>
		protected virtual void OnCanAccessGroup(NntpCanAccessGroupEventArgs e)
		{
			NntpCanAccessGroupEventHandler handler = (NntpCanAccessGroupEventHandler)Events[canAccessGroup];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnGetArticles"]/*'/>
		protected virtual void OnGetArticles(NntpGetArticlesEventArgs e)
		{
			NntpGetArticlesEventHandler handler = (NntpGetArticlesEventHandler)Events[getArticles];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnGetArticleSource"]/*'/>
		protected virtual void OnGetArticleSource(NntpGetArticleSourceEventArgs e)
		{
			NntpGetArticleSourceEventHandler handler = (NntpGetArticleSourceEventHandler)Events[getArticleSource];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnArticleReceived"]/*'/>
		protected virtual void OnArticleReceived(NntpArticleReceivedEventArgs e)
		{
			NntpArticleReceivedEventHandler handler = (NntpArticleReceivedEventHandler)Events[articleReceived];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="OnCanAcceptArticle"]/*'/>
		protected virtual void OnCanAcceptArticle(NntpCanAcceptArticleEventArgs e)
		{
			NntpCanAcceptArticleEventHandler handler = (NntpCanAcceptArticleEventHandler)Events[canAcceptArticle];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="CreateUserAccount"]/*'/>
		public event NntpCreateUserAccountEventHandler CreateUserAccount
		{
			// Custom add and remove store handlers in the Events list under the static key, the
			// same key OnCreateUserAccount reads.
			add
			{
				Events.AddHandler(createUserAccount, value);
			}
			remove
			{
				Events.RemoveHandler(createUserAccount, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="Authenticate"]/*'/>
		public event NntpAuthenticateEventHandler Authenticate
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

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="ListCommand"]/*'/>
		public event NntpListCommandEventHandler ListCommand
		{
			add
			{
				Events.AddHandler(listCommand, value);
			}
			remove
			{
				Events.RemoveHandler(listCommand, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="GetGroupInfo"]/*'/>
		public event NntpGetGroupInfoEventHandler GetGroupInfo
		{
			add
			{
				Events.AddHandler(getGroupInfo, value);
			}
			remove
			{
				Events.RemoveHandler(getGroupInfo, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="CanAccessGroup"]/*'/>
		public event NntpCanAccessGroupEventHandler CanAccessGroup
		{
			add
			{
				Events.AddHandler(canAccessGroup, value);
			}
			remove
			{
				Events.RemoveHandler(canAccessGroup, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="GetArticles"]/*'/>
		public event NntpGetArticlesEventHandler GetArticles
		{
			add
			{
				Events.AddHandler(getArticles, value);
			}
			remove
			{
				Events.RemoveHandler(getArticles, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="GetArticleSource"]/*'/>
		public event NntpGetArticleSourceEventHandler GetArticleSource
		{
			add
			{
				Events.AddHandler(getArticleSource, value);
			}
			remove
			{
				Events.RemoveHandler(getArticleSource, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="ArticleReceived"]/*'/>
		public event NntpArticleReceivedEventHandler ArticleReceived
		{
			add
			{
				Events.AddHandler(articleReceived, value);
			}
			remove
			{
				Events.RemoveHandler(articleReceived, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/event[@name="CanAcceptArticle"]/*'/>
		public event NntpCanAcceptArticleEventHandler CanAcceptArticle
		{
			add
			{
				Events.AddHandler(canAcceptArticle, value);
			}
			remove
			{
				Events.RemoveHandler(canAcceptArticle, value);
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/method[@name="Init"]/*'/>
		protected void Init()
		{
			// UserAccounts must be created before the CaseInsensitive property is used, because
			// that property reads and writes it. Each value set here matches the DefaultValue
			// attribute on its property.
			UserAccounts = new UserAccountList();
			UserAccounts.CaseInsensitive = true;
			Groups = new NewsGroupList();
			// Goes through the hiding Port and ServerName properties, so the values end up in the
			// base server.
			Port = 119;
			ServerName = DefaultServerName;
			HostName = "";
			Subscriptions = null;
			TooOldDays = 35;
			FillDefaultHelpText();
			FillDefaultOverviewFormat();
			FillDefaultCapabilities();
		}

		private void FillDefaultHelpText()
		{
			// Default help text sent by HELP, one command per entry. It can be replaced with the
			// HelpText property.
			HelpText = new string[]
				{
					"AUTHINFO user Name|pass Password", 
					"ARTICLE [MessageID|Number]", 
					"BODY [MessageID|Number]", 
					"CAPABILITIES", 
					"DATE", 
					"GROUP newsgroup", 
					"HEAD [MessageID|Number]", 
					"HELP", 
					"IHAVE", 
					"LAST", 
					"LIST [active|active.times|subscriptions]", 
					"LISTGROUP newsgroup", 
					"MODE STREAM", 
					"MODE READER", 
					"NEWGROUPS yymmdd hhmmss [GMT] [<distributions>]", 
					"NEWNEWS newsgroups yymmdd hhmmss [GMT] [<distributions>]", 
					"NEXT", 
					"POST", 
					"SLAVE", 
					"STARTTLS", 
					"STAT [MessageID|Number]", 
					"XHDR header [range|MessageID]", 
					"XOVER [range]"
				};
		}

		private void FillDefaultOverviewFormat()
		{
			// Default XOVER field order. Every entry except the last sends only the value;
			// "Xref:full" sends "Xref: " in front of the value.
			OverviewFormat = new string[]
				{
					"Subject:", 
					"From:", 
					"Date:", 
					"Message-ID:", 
					"References:", 
					"Bytes:", 
					"Lines:", 
					"Xref:full" 
				};
		}

		private void FillDefaultCapabilities()
		{
			// Extra lines appended to the CAPABILITIES reply after the computed STARTTLS, READER
			// and IHAVE entries.
			Capabilities = new string[] {"LIST ACTIVE NEWSGROUPS OVERVIEW.FMT"};
		}

		internal static bool IsDemo = false;

		private void CheckDemo()
		{
		}

		void TimerCallback(object state)
		{
			isTimerExpired = true;
			if (timer != null) 
			{
				timer.Dispose();
			}
		}

		/// <include file='XMLdoc/NntpServer.xml' path='NntpServer/class[@name="NntpServer"]/constructor[@name="NntpServer$"]/*'/>
		public NntpServer()
		{
			// Picks a System.Windows.Forms assembly version from the runtime major version, then
			// reads SystemInformation.UserInteractive by reflection. The static property is read
			// with a null target and no arguments.
			string version = (Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";
            System.Reflection.Assembly systemAssembly = System.Reflection.Assembly.Load("System.Windows.Forms, Version=" + version + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			isUnderUI = (bool)systemAssembly.GetType("System.Windows.Forms.SystemInformation").InvokeMember("UserInteractive", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty,
				null, null, null);
			if (!isUnderUI) 
			{
				// Only in a non-interactive process, a timer fires after 1800000 ms. Its callback
				// sets isTimerExpired and disposes the timer, so the repeat period never takes
				// effect.
				timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.TimerCallback), null, 1800000, 1800000);
			}
			isTimerExpired = false;
			// Init runs last and fills in every property default, so a new server is ready to
			// configure.
			Init();
		}
	}
}
