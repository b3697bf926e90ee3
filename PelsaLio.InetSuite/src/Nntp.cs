using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Reflection;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the NNTP (Network News Transfer Protocol) client to access newsgroup messages.
	/// </summary>
	/// <remarks>
	/// This object controls the Nntp session, it facilitates reading and posting newsgroup messages.
	/// </remarks>
	[ToolboxBitmap(typeof(Nntp), "Resources.Nntp.bmp")]
    public class Nntp : TcpCommandClient
    {

		/// <summary>
		/// Not a server code. GetResponseCode returns it once the awaited number of lines has
		/// arrived, so Check can wait on a fixed count of pipelined replies.
		/// </summary>
		public const Int32 NNTP_RESPONSELINESNEEDED = 10;

        private NntpModeType modeType;
		private Boolean canPost;
		private Boolean canStream;
		private NewsGroupInfo currentGroup;
		private Int32 responseLinesNeeded;
		private String newsAgent;

        private System.Threading.Timer timer;
        private Boolean isTimerExpired;
		private Boolean isUnderUI;

		private String ExtractWordFromResponse(Int32 wordNo)
		{
			// Word 0 is the status code. For "223 10110 <id>" word 2 is the message id; a shorter
			// reply yields an empty string.
			String[] words = StringUtils.ExtractWords(Response.ToString(), new Char[]{' ', '\t'});
			if (words.Length > wordNo)
			{
				return words[wordNo];
			}
			else
			{
				return String.Empty;
			}
		}

		private void ParseGroups(IList list, Boolean details)
		{
			// One instance is reused for every line, so GetGroupInfo handlers must copy values
			// rather than keep the object.
			NewsGroupInfo info = new NewsGroupInfo();
			foreach (String item in this.Response)
			{
				String[] words = StringUtils.ExtractWords(item, new Char[]{' ', '\t'});
				// LIST lines read "name last first flag", so word 1 is the highest article number
				// and word 2 the lowest.
				info.GroupName = (words.Length > 0 ? words[0] : String.Empty);
				info.LastArticle = (words.Length > 1 ? StringUtils.StrToIntDef(words[1], 0) : 0);
				info.FirstArticle = (words.Length > 2 ? StringUtils.StrToIntDef(words[2], 0) : 0);
				// Only "Y", in either case, allows posting; a missing flag counts as not allowed.
				info.AllowPost = (words.Length > 3 ? (StringUtils.UpperCase(words[3]).Trim() == "Y") : false);
				this.OnGetGroupInfo(new GroupInfoEventArgs(info));
				// With details, the raw server line is returned; otherwise only the name is.
				if (details)
				{
					list.Add(item);
				}
				else
				{
					list.Add(info.GroupName);
				}
			}
		}

		private void ParseOverview()
		{
			// Reused for every line, so GroupOverviewing handlers see the same object overwritten.
			ArticleInfo info = new ArticleInfo();
			foreach (String item in Response)
			{
				info.Parse(item);
				this.OnGroupOverviewing(new GroupOverviewEventArgs(info));
			}
		}

        private String[] InternalGet()
        {
            WaitMultipleLines(0);
            return Response.ToArray();
        }

		private void AddNewsReaderLine(IList article)
		{
			// Adds an X-Newsreader field with NewsAgent unless the article's header already has
			// one.
			MailHeaderFieldList headers = new MailHeaderFieldList("iso-8859-1", EncodeMethod.None, 76);
			headers.Parse(0, article);
			headers.AddFieldIfNotExist("X-Newsreader", this.NewsAgent);
		}
		
		/// <summary>
		/// fires after the client reads the newsgroup info.
		/// </summary>
		protected virtual void OnGetGroupInfo(GroupInfoEventArgs e)
		{
			GroupInfoEventHandler eh = (GroupInfoEventHandler)Events[getGroupInfo];
			if (eh != null)
			{
				eh(this, e);
			}
		}

		private static readonly object getGroupInfo = new object();
 
		/// <summary>
		/// fires after the client reads overview info from the newsgroup headers.
		/// </summary>
		protected virtual void OnGroupOverviewing(GroupOverviewEventArgs e)
		{
			GroupOverviewEventHandler eh = (GroupOverviewEventHandler)Events[groupOverviewing];
			if (eh != null)
			{
				eh(this, e);
			}
		}

		private static readonly object groupOverviewing = new object();

		protected override int GetDefaultPort()
		{
			return 119;
		}

		protected override int GetResponseCode(System.String response)
		{
			// The base class decides first; this method only interprets replies the base left at
			// 0.
			int responseCode = base.GetResponseCode(response);
			if (responseCode != 0)
			{
				return responseCode;
			}

			// While Check is waiting, a line yields no code until Response holds the expected
			// count. Status prefixes are not parsed then, because CHECK replies carry individual
			// codes.
			if (responseLinesNeeded > 0)
			{
				if (responseLinesNeeded == Response.Count)
				{
					responseCode = NNTP_RESPONSELINESNEEDED;
				}
			}
			else if (response.Length > 2)
			{
				// The first three characters form the code, for example "211 1234 3000 4234
				// misc.test" gives 211. A non-numeric prefix gives 0.
				responseCode = StringUtils.StrToIntDef(response.Substring(0, 3), 0);
			}
			else
			{
				// A lone "." terminates a multi-line reply and is reported as code 1. Other short
				// lines give 0.
				if (response == ".")
				{
					responseCode = 1;
				}
			}

			return responseCode;
		}

		protected override void OpenSession()
		{
            CheckDemo();
			// The greeting is 200 when posting is allowed and 201 when it is not.
			WaitResponse(new Int32[]{200, 201});
			canPost = (LastResponseCode == 200);
			canStream = false;
			// TLS is negotiated before MODE, so the mode commands and everything after them go
			// over the secured channel.
			ExplicitStartTls();
			switch (ModeType) {
				case NntpModeType.Reader:
					SendNntpCommand("MODE READER", new Int32[]{200, 201});
					// The MODE READER reply can differ from the greeting, so posting permission is
					// taken from it again.
					canPost = (LastResponseCode == 200);
					break;
				case NntpModeType.Stream:
					try {
						// A server refusing streaming does not end the session; CanStream just
						// stays false.
						SendNntpCommand("MODE STREAM", new Int32[]{203});
						canStream = true;
					} catch (SocketError) {
					}
					break;
			}
		}

		protected override void CloseSession()
		{
			// QUIT is sent silently, so closing proceeds even if the server does not answer 205.
			SendSilentCommand("QUIT", new Int32[]{205});
		}
		
		private void CheckDemo()
        {
		}

        private void TimerCallback(Object state)
        {
            this.isTimerExpired = true;
            if (timer != null)
            {
                timer.Dispose();
            }
        }
		
		#region Public Methods

		public Nntp()
			: base()
		{
			String ver = Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			Assembly asm = Assembly.Load("System.Windows.Forms, Version=" + ver + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			Type type = asm.GetType("System.Windows.Forms.SystemInformation");

			this.isUnderUI = (Boolean) type.InvokeMember("UserInteractive", 
				BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Static,
				null, null, null);
			if (!this.isUnderUI)
			{
				this.timer = new System.Threading.Timer(new
					System.Threading.TimerCallback(TimerCallback), null, 30 * 60 * 1000, 30 * 60 * 1000);
			}
			this.isTimerExpired = false;

			currentGroup = new NewsGroupInfo();
			modeType = NntpModeType.Default;
			canPost = false;
			canStream = false;
			responseLinesNeeded = 0;
			newsAgent = "Internet Suite";
		}

		public override void StartTls()
		{
			// The server must accept with 382 before the base class starts the handshake.
			SendCommandSync("STARTTLS", new Int32[]{382});
			base.StartTls();
		}

		public void Authenticate()
		{
			// 281 means the user name alone was enough; 381 asks for the password.
			SendCommandSync("AUTHINFO USER {0}", new Int32[]{281, 381}, new Object[]{UserName});
			if (LastResponseCode == 381)
			{
				SendCommandSync("AUTHINFO PASS {0}", new Int32[]{281}, new Object[]{Password});
			}
		}

		public void SendNntpCommand(String command, Int32[] okResponses)
		{
			try {
				SendCommandSync(command, okResponses);
			} catch (SocketError) {
				// On 480 or 450, if either credential is set, the client authenticates and retries
				// once. A second failure propagates. Any other failure is rethrown with its
				// original stack.
				if ((LastResponseCode == 480 || LastResponseCode == 450) && (!StringUtils.IsEmpty(UserName) || !StringUtils.IsEmpty(Password)))
				{
						Authenticate();
						SendCommandSync(command, okResponses);
				} else {
					throw;
				}
			}
		}

		public void SendNntpCommand(String command, Int32[] okResponses, Object[] args)
		{
			// The command is a composite format string, so literal braces in it must be doubled.
			SendNntpCommand(String.Format(command, args), okResponses);
		}

		/// <summary>
		/// Gets the list of groups that are available to the client on the current server.
		/// </summary>
		/// <remarks>
		/// The list of the groups in NewsGroupInfo.GroupName is created if Details parameter is false. When Details is true, the list of the groups
		/// contains all info that were returned by the server (the name of the group, the minimum and maximum article id of the group and
		/// the availability of posting articles to the group).
		/// </remarks>
		public String[] GetGroups()
		{
			return GetGroups(false);
		}

		/// <summary>
		/// Gets the list of groups that are available to the client on the current server.
		/// </summary>
		/// <param name="details">Whether the retrieved list of groups must contain full info about them</param>
		/// <remarks>
		/// The list of the groups in NewsGroupInfo.GroupName is created if Details parameter is false. When Details is true, the list of the groups
		/// contains all info that were returned by the server (the name of the group, the minimum and maximum article id of the group and
		/// the availability of posting articles to the group).
		/// </remarks>
		public String[] GetGroups(Boolean details)
		{
			StringCollectionEx groups = new StringCollectionEx();
			// LIST must answer 215 before the group lines are awaited.
			SendNntpCommand("LIST", new Int32[]{215});
			WaitMultipleLines(0);
			ParseGroups(groups, details);
			return groups.ToArray();
		}

		/// <summary>
		/// Gets the list of groups that are created after the specified date.
		/// </summary>
		/// <param name="date">the lower limit date of created groups</param>
		/// <param name="GMT">flag indicating whether this date is GMT</param>
        /// <remarks>
        /// This method requests all the groups that are created after the specified date.
        /// </remarks>
		public String[] GetNewGroups(DateTime date, Boolean GMT)
		{
			return GetNewGroups(date, GMT, String.Empty, false);
		}

		/// <summary>
		/// Gets the list of groups that are created after the specified date.
		/// </summary>
		/// <param name="date">the lower limit date of created groups</param>
		/// <param name="GMT">flag indicating whether this date is GMT</param>
		/// <param name="distributions">the list of distributions that may be returned</param>
		/// <param name="details">flag indicating whether the full info must be retrieved about new groups</param>
        /// <remarks>
        /// This method requests all the groups that are created after the specified date.
        /// If you provide one or many distributions, the returned list of groups will contain only those groups that belong to some of the listed distributions. 
        /// The <i>details</i> parameter lets you specify if the retrieved list must be parsed to build the full info about new groups. The list of the groups
        /// in <see cref="NewsGroupInfo.GroupName">NewsGroupInfo.GroupName</see> is created if <i>details</i> is false. In the other case
        /// full info about new groups must be parsed from the result.
        /// </remarks>
		public String[] GetNewGroups(DateTime date, Boolean GMT, String distributions, Boolean details)
		{
			StringCollectionEx groups = new StringCollectionEx();
			// NntpUtils.BuildNntpQuery formats the date, the GMT flag and the distributions into
			// the NEWGROUPS arguments.
			SendNntpCommand("NEWGROUPS {0}", new Int32[]{231}, new Object[]{NntpUtils.BuildNntpQuery(date, GMT, distributions)});
			WaitMultipleLines(0);
			ParseGroups(groups, details);
			return groups.ToArray();
		}

		public String[] GetNewArticles(String newsGroup, DateTime date, Boolean GMT)
		{
			return GetNewArticles(newsGroup, date, GMT, String.Empty);
		}

		/// <summary>
		/// Gets the list of articles that have been posted to a list of newsgroups after the date
		/// </summary>
		/// <param name="newsGroup">
		/// the group or groups to search. Groups must be split by ',' char. The wildcard '*' symbol
		/// may be used as the last char to find all groups started with string before that char.
		/// </param>
		/// <param name="date">
		/// the lower limit date for the search.
		/// </param>
		/// <param name="GMT">
		/// whether the date is GMT based.
		/// </param>
		/// <param name="distributions">
		/// list of the distributions to include in the search. Distributions must be split by ',' char.
		/// </param>
        /// <remarks>
        /// This method requests all the articles that have been posted to a newsgroup after the specified date. 
        /// If you provide the distributions, only those posted articles will be included in the search that have been posted to listed distributions.
        /// The distribution indicates what part of the Usenet system a message should circulate through.
        /// If you provide many distributions, the message will appear in all of them.
        /// </remarks>
		public String[] GetNewArticles(String newsGroup, DateTime date, Boolean GMT, String distributions)
		{
			SendNntpCommand("NEWNEWS {0} {1}", new Int32[]{230}, new Object[]{newsGroup, NntpUtils.BuildNntpQuery(date, GMT, distributions)});
			WaitMultipleLines(0);
			// Returns the raw message-id lines unparsed.
			return Response.ToArray();
		}

		/// <summary>
		/// Selects the specified newsgroup to make the curent newsgroup.
		/// </summary>
		/// <remarks>
		/// All information about specified newsgroup will be reported to the <see cref="CurrentGroup">CurrentGroup</see> property.
		/// </remarks>
		/// <param name="name">the name of the group to be selected</param>
		public void SelectGroup(String name)
		{
			SendNntpCommand("GROUP {0}", new Int32[]{211}, new Object[]{name});
			// The reply reads "211 count first last name". Missing or non-numeric words leave 0 or
			// an empty name.
			String[] result = StringUtils.ExtractWords(this.Response.ToString(), new Char[]{' ', '\t'});
			currentGroup.ArticleCount = (result.Length > 1 ? StringUtils.StrToIntDef(result[1], 0) : 0);
			currentGroup.FirstArticle = (result.Length > 2 ? StringUtils.StrToIntDef(result[2], 0) : 0);
			currentGroup.LastArticle = (result.Length > 3 ? StringUtils.StrToIntDef(result[3], 0) : 0);
			currentGroup.GroupName = (result.Length > 4 ? result[4] : String.Empty);
			// The flag is session-wide from CanPost, not a per-group value.
			currentGroup.AllowPost = CanPost;
		}

		/// <summary>
		/// Selects the specified articleNo to make the curent article.
		/// </summary>
        /// <remarks>
        /// This method selects the specified <i>articleNo</i> to be made the current article. 
        /// It does nothing but moving the current article pointer. Use other methods to 
        /// really retrieve article info from the server.
        /// </remarks>
		/// <param name="articleNo">the number of the article to be selected</param>
		/// <returns>the message id of the selected article</returns>
		public String SelectArticle(Int32 articleNo)
		{
			SendNntpCommand("STAT {0}", new Int32[]{223}, new Object[]{articleNo});
			// The reply reads "223 number <message-id>", so word 2 is the id.
			return ExtractWordFromResponse(2);
		}

		/// <summary>
		/// Selects the previous article of the current newsgroup to make the current article.
		/// </summary>
        /// <remarks>
        /// This method selects the previous article of the current newsgroup to be made the current article.
        /// It does nothing but moving the current article pointer. Use other methods to
        /// really retrieve article info from the server.
        /// </remarks>
		/// <returns>the message id of the selected article</returns>
		public String Prev()
		{
			SendNntpCommand("LAST", new Int32[]{223});
			return ExtractWordFromResponse(2);
		}

		/// <summary>
		/// Selects the next article of the current newsgroup to make the current article.
		/// </summary>
        /// <remarks>
        /// This method selects the next article of the current newsgroup to be made the current article.
        /// It does nothing but moving the current article pointer. Use other methods to
        /// really retrieve article info from the server.
        /// </remarks>
		/// <returns>the message id of the selected article</returns>
		public String Next()
		{
			SendNntpCommand("NEXT", new Int32[]{223});
			return ExtractWordFromResponse(2);
		}

		/// <summary>
		/// Posts the article to the current server.
		/// </summary>
		/// <param name="article">the article to be posted</param>
		/// <remarks>
		/// This method puts the specified article for posting to the current newsgroup.
		/// </remarks>
		public void PostArticle(IList article)
		{
			// The header line is added before POST is sent, so the server receives it in the body.
			AddNewsReaderLine(article);
			SendNntpCommand("POST", new Int32[]{340});
			// The server must answer 340 before the article is sent. The article ends with a "."
			// line, and 240 confirms acceptance.
			SendMultipleLines(article, ".");
			WaitResponse(new Int32[]{240});
		}

		/// <summary>
		/// Posts the article to the current server.
		/// </summary>
		/// <param name="article">the article to be posted</param>
		/// <remarks>
		/// This method puts the specified article for posting to the current newsgroup.
		/// </remarks>
		public void PostArticle(MailMessage article)
		{
			PostArticle(article.MessageSource);
		}

		/// <summary>
		/// Posts the reply to the article from the specified newsgroup.
		/// </summary>
		/// <param name="article">the article to be posted, the message source will be modified</param>
		/// <param name="reference">the value to be set to NNTP proctocol Reference header</param>
		/// <param name="newsGroup">the value to be set to NNTP protocol Newsgroup header</param>
		public void PostArticle(MailMessage article, string reference, string newsGroup)
		{
			// The MailMessage is modified in place. Existing references are kept, and one already
			// present is not added twice.
			if (!StringUtils.IsEmpty(reference))
			{
				StringCollectionEx newRefs = new StringCollectionEx();
				if (article.References != null)
				{
					newRefs.AddRange(article.References);
				}
				if (newRefs.IndexOf(reference) < 0)
				{
					newRefs.Add(reference);
					article.References = newRefs.ToArray();
				}
			}

			// The group is appended to the existing Newsgroups list, and a duplicate is skipped.
			if (!StringUtils.IsEmpty(newsGroup))
			{
				StringCollectionEx newGroups = new StringCollectionEx();
				if (article.NewsGroups != null)
				{
					newGroups.AddRange(article.NewsGroups);
				}
				if (newGroups.IndexOf(newsGroup) < 0)
				{
					newGroups.Add(newsGroup);
					article.NewsGroups = newGroups.ToArray();
				}
			}

			PostArticle(article);
		}

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <returns>the retrieved article</returns>
		/// <remarks>
		/// This method retreves the current article.
		/// </remarks>
		public String[] GetArticle()
		{
            SendNntpCommand("ARTICLE", new Int32[] { 220 });
            return InternalGet();
        }

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <param name="articleNo">the sequence number of the article to be retreived</param>
		/// <returns>the retrieved article</returns>
		/// <remarks>
		/// This method retrieves the article specified by the article number <i>articleNo</i> and makes it the current article.
		/// </remarks>
		public String[] GetArticle(Int32 articleNo)
		{
            SendNntpCommand("ARTICLE {0}", new Int32[] { 220 }, new Object[] { articleNo });
            return InternalGet();
        }

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <param name="messageID">the unique identifier of the article to be retrieved</param>
		/// <returns>the retrieved article</returns>
		/// <remarks>
		/// This method retrieves the article specified by the message identifier <i>messageID</i>, and makes it the current article.
		/// </remarks>
		public String[] GetArticle(String messageID)
		{
            // The message id passes through NntpUtils.GetNormMessageID before it is sent.
            SendNntpCommand("ARTICLE {0}", new Int32[] { 220 }, new Object[] { NntpUtils.GetNormMessageID(messageID) });
            return InternalGet();
		}

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <param name="article">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retreves the current article and updates the MailMessage.
		/// </remarks>
		public void GetArticle(MailMessage article)
		{
            // Replaces the whole message source with the retrieved lines.
            article.MessageSource = (IList) GetArticle();
		}

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <param name="articleNo">the sequence number of the article to be retreived</param>
		/// <param name="article">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retrieves the article specified by the article number <i>articleNo</i> and makes it the current article.
		/// </remarks>
		public void GetArticle(Int32 articleNo, MailMessage article)
		{
            article.MessageSource = (IList)GetArticle(articleNo);
        }

		/// <summary>
		/// Gets the article from the server.
		/// </summary>
		/// <param name="messageID">the unique identifier of the article to be retrieved</param>
		/// <param name="article">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retrieves the article specified by the message identifier <i>messageID</i>, and makes it the current article.
		/// </remarks>
		public void GetArticle(String messageID, MailMessage article)
		{
            article.MessageSource = (IList)GetArticle(messageID);
        }

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <returns>the retrieved article header</returns>
		/// <remarks>
		/// This method retreves the current article's header.
		/// </remarks>
		public String[] GetHeader()
		{
            SendNntpCommand("HEAD", new Int32[] { 221 });
            return InternalGet();

		}

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <param name="articleNo">the sequence number of the article to be retreived</param>
		/// <returns>the retrieved article header</returns>
		/// <remarks>
		/// This method retrieves the article header specified by the article number <i>articleNo</i> and makes it the current article.
		/// </remarks>
		public String[] GetHeader(Int32 articleNo)
		{
            SendNntpCommand("HEAD {0}", new Int32[] { 221 }, new Object[] { articleNo });
            return InternalGet();
		}

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <param name="messageID">the unique identifier of the article to be retrieved</param>
		/// <returns>the retrieved article header</returns>
		/// <remarks>
		/// This method retrieves the article header specified by the message identifier <i>messageID</i>, and makes it the current article.
		/// </remarks>
		public String[] GetHeader(String messageID)
		{
            SendNntpCommand("HEAD {0}", new Int32[] { 221 }, new Object[] { NntpUtils.GetNormMessageID(messageID) });
            return InternalGet();
		}

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <param name="header">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retreves the current article's header, and updates the MailMessage.
		/// </remarks>
		public void GetHeader(MailMessage header)
		{
            // Only the header source is replaced; the body of the MailMessage is not set here.
            header.HeaderSource = (IList)GetHeader();
        }

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <param name="articleNo">the sequence number of the article to be retreived</param>
		/// <param name="header">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retrieves the article header specified by the article number <i>articleNo</i> and makes it the current article.
		/// </remarks>
		public void GetHeader(Int32 articleNo, MailMessage header)
		{
            header.HeaderSource = (IList)GetHeader(articleNo);
        }

		/// <summary>
		/// Gets the article header from the server.
		/// </summary>
		/// <param name="messageID">the unique identifier of the article to be retrieved</param>
		/// <param name="header">the MailMessage to be updated</param>
		/// <remarks>
		/// This method retrieves the article header specified by the message identifier <i>messageID</i>, and makes it the current article.
		/// </remarks>
		public void GetHeader(String messageID, MailMessage header)
		{
            header.HeaderSource = (IList)GetHeader(messageID);
        }

		/// <summary>
		/// Gets the article body from the server.
		/// </summary>
		/// <returns>the retrieved article body string</returns>
		/// <remarks>
		/// This method retreves the current article's body.
		/// </remarks>
		public String[] GetBody()
		{
            SendNntpCommand("BODY", new Int32[] { 222 });
            return InternalGet();
		}

		/// <summary>
		/// Gets the article body from the server.
		/// </summary>
		/// <param name="articleNo">the sequence number of the article to be retreived</param>
		/// <returns>the retrieved article body string</returns>
		/// <remarks>
		/// This method retrieves the article body specified by the article number <i>articleNo</i> and makes it the current article.
		/// </remarks>
		public String[] GetBody(Int32 articleNo)
		{
            SendNntpCommand("BODY {0}", new Int32[] { 222 }, new Object[] { articleNo });
            return InternalGet();
		}

		/// <summary>
		/// Gets the article body from the server.
		/// </summary>
		/// <param name="messageID">the unique identifier of the article to be retrieved</param>
		/// <returns>the retrieved article body string</returns>
		/// <remarks>
		/// This method retrieves the article body specified by the message identifier <i>messageID</i>, and makes it the current article.
		/// </remarks>
		public String[] GetBody(String messageID)
		{
            SendNntpCommand("BODY {0}", new Int32[] { 222 }, new Object[] { NntpUtils.GetNormMessageID(messageID) });
            return InternalGet();
		}

		/// <summary>
		/// Using the IHAVE command, you can offer an article to a news server.
		/// </summary>
		/// <param name="messageID">the message ID of the article to be posted.</param>
		/// <param name="article">the article to be posted.</param>
		/// <remarks>
		/// This method puts the specified article for posting to the current NNTP server. If this command is permitted,
		/// the server responds with a success message and sends the article into its normal NNTP feed pathways.
		/// </remarks>
		public void IHave(String messageID, IList article)
		{
			AddNewsReaderLine(article);
			// The server must answer 335 to accept the offer before the article is sent. 235
			// confirms the transfer.
			SendNntpCommand("IHAVE {0}", new Int32[]{335}, new Object[]{NntpUtils.GetNormMessageID(messageID)});
			SendMultipleLines(article, ".");
			WaitResponse(new Int32[]{235});
		}

		/// <summary>
		/// Using the IHAVE command, you can offer an article to a news server.
		/// </summary>
		/// <param name="messageID">the message ID of the article to be posted.</param>
		/// <param name="article">the article to be posted.</param>
		/// <remarks>
		/// This method puts the specified article for posting to the current NNTP server. If this command is permitted,
		/// the server responds with a success message and sends the article into its normal NNTP feed pathways.
		/// </remarks>
		public void IHave(String messageID, MailMessage article)
		{
			IHave(messageID, article.MessageSource);
		}

		/// <summary>
		/// Using the CHECK command, you can ask a peer whether it's already received specfied article or not.
		/// This enables a feeder to ascertain what a feedee already has before proceeding to send articles
		/// via IHAVE or TAKETHIS.
		/// </summary>
		/// <param name="messageIds">the array of message ids to check.</param>
		/// <returns>
		/// The server respond with codes 200 (Ok to send), 400 (Knows that you don't want the host to have the
		/// article. You should not try to send it), 435 (Doesn't know about the specfied articleId and would like to
		/// get this article), 436 (Doens't know, would like to get this article but has been configured not to
		/// accept matching articles at this time. Try again later).
		/// </returns>
        /// <remarks>Not supported by some popular public news hosts.</remarks>
		public String[] Check(String[] messageIds)
		{
			// Returns null, not an empty array, when there is nothing to check.
			if (messageIds == null || messageIds.Length == 0)
			{
				return null;
			}

			// Cleared before sending, so the count awaited below covers only replies to these
			// CHECK commands.
			Response.Clear();
			foreach (String msgId in messageIds)
			{
				// All commands are sent before any reply is read. One reply line is then expected
				// per id.
				SendCommand("CHECK " + NntpUtils.GetNormMessageID(msgId));
			}

			// Reset in finally so that later commands parse status codes normally, even if waiting
			// throws.
			responseLinesNeeded = messageIds.Length;
			try
			{
				WaitResponse(new Int32[]{NNTP_RESPONSELINESNEEDED});
			}
			finally
			{
				responseLinesNeeded = 0;
			}

			return Response.ToArray();
		}

		/// <summary>
		/// The TAKETHIS command is identical to IHAVE.
		/// </summary>
		/// <param name="messageID">the message ID of the article to be posted.</param>
		/// <param name="article">the article to be posted.</param>
		public void TakeThis(String messageID, IList article)
		{
			AddNewsReaderLine(article);
			// Sent without waiting for an intermediate reply, as streaming requires. Because it
			// bypasses SendNntpCommand, it gets no authentication retry.
			SendCommand("TAKETHIS " + NntpUtils.GetNormMessageID(messageID));
			SendMultipleLines(article, ".");
			WaitResponse(new Int32[]{239});
		}

		/// <summary>
		/// The TAKETHIS command is identical to IHAVE.
		/// </summary>
		/// <param name="messageID">the message ID of the article to be posted.</param>
		/// <param name="article">the article to be posted.</param>
		public void TakeThis(String messageID, MailMessage article)
		{
			TakeThis(messageID, article.MessageSource);
		}

		public String[] GetHeaderValue(String headerName, String parameters)
		{
			// Replies are expected with 221 and returned as raw lines.
			SendNntpCommand("XHDR {0} {1}", new int[]{221}, new Object[]{headerName, parameters});
			WaitMultipleLines(0);
			return Response.ToArray();
		}

		public String[] GetOverviewFormat()
		{
			SendNntpCommand("LIST OVERVIEW.FMT", new Int32[]{215});
			WaitMultipleLines(0);
			return Response.ToArray();
		}

		public void GroupOverview(String range)
		{
			string command = "XOVER";
			// Without a range, XOVER is sent bare.
			if (!StringUtils.IsEmpty(range))
			{
				command = command + " " + range;
			}

			SendNntpCommand(command, new Int32[]{224});
			WaitMultipleLines(0);
			ParseOverview();
		}

		public void GroupOverview(Int32 articleNo)
		{
			GroupOverview(articleNo.ToString());
		}

		public void GroupOverview(Int32 firstArticle, Int32 lastArticle)
		{
			// A non-positive bound leaves that side open: (10, 0) gives "10-", (0, 20) gives
			// "-20", (10, 20) gives "10-20" and (0, 0) gives "-".
			string range = "-";
			if (firstArticle > 0)
			{
				range = firstArticle.ToString() + range;
			}
			if (lastArticle > 0)
			{
				range = range + lastArticle.ToString();
			}
			GroupOverview(range);
		}

		public void GroupOverview()
		{
			GroupOverview(0, 0);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Whether the client can issue the <see cref="Nntp.PostArticle">Nntp.PostArticle</see> command.
		/// </summary>
		/// <remarks>
		/// If this property contains False, the <see cref="Nntp.PostArticle">Nntp.PostArticle</see> command cannot be issued.
		/// </remarks>
		[Browsable(false)]
		public Boolean CanPost
		{
			get
			{
				return canPost;
			}
		}

		/// <summary>
		/// Whether the NNTP Stream mode is activated
		/// </summary>
		/// <remarks>
		/// If this property contains False, the Stream commands cannot be issued.
		/// </remarks>
		[Browsable(false)]
		public Boolean CanStream
		{
			get
			{
				return canStream;
			}
		}

		/// <summary>
		/// Contains the current group info.
		/// </summary>
		[Browsable(false)]
		public NewsGroupInfo CurrentGroup
		{
			get
			{
				return currentGroup;
			}
		}

		/// <summary>
		/// Gets or sets the type of the NNTP session.
		/// </summary>
		/// <remarks>
		/// Different commands sets are available when this property contains 'Reader' value rather than
		/// 'Stream' value.
		/// </remarks>
		[DefaultValue(NntpModeType.Default)]
		public NntpModeType ModeType
		{
			get
			{
				return modeType;
			}
			set
			{
				// ModeType is read only in OpenSession, so a change takes effect on the next
				// connection.
				if (modeType != value) {
					modeType = value;
                    OnChanged(new PropertyChangedEventArgs("ModeType"));
                }
			}
		}

		/// <summary>
		/// Its value is the X-Newsreader field added to posted and offered articles.
		/// </summary>
		[DefaultValue("Internet Suite")]
		public String NewsAgent
		{
			get
			{
				return newsAgent;
			}
			set
			{
				if (newsAgent != value)
				{
					newsAgent = value;
					OnChanged(new PropertyChangedEventArgs("NewsAgent"));
				}
			}
		}

		/// <summary>
		/// Replaces the <see cref="Component.Port">Port</see> property
		/// of the base class to hide it from the designer design-time support infrastructure.
		/// </summary>
		[DefaultValue(119)]
		public new Int32 Port
		{
			get
			{
				return base.Port;
			}
			set
			{
				// This hides the base property only to supply the designer default; the value
				// still lives in the base. The default matches GetDefaultPort.
				base.Port = value;
			}
		}

		#endregion

		#region Public Events

        /// <summary>
        /// Occurs when this Nntp component read the newsgroup info.
        /// </summary>
        /// <remarks>
        /// Use this event to access all newsgroup info parameters that were retrieved from the server.
        /// </remarks>
        public event GroupInfoEventHandler GetGroupInfo
        {
            add
            {
                // Handlers are kept in the component's Events list, keyed by the static object
                // that OnGetGroupInfo reads.
                Events.AddHandler(getGroupInfo, value);
            }
            remove
            {
                Events.RemoveHandler(getGroupInfo, value);
            }
        }

        /// <summary>
        /// Occurs when this Nntp component read the newsgroup header info.
        /// </summary>
        /// <remarks>
        /// This event fires each time the client reads the header info of an article. Use this event to 
        /// access the information about the article those header was retrieved.
        /// Use <i>GroupOverview</i> to
        /// begin the retrieving of the overview information for the current group.
        /// </remarks>
        public event GroupOverviewEventHandler GroupOverviewing
        {
            add
            {
                Events.AddHandler(groupOverviewing, value);
            }
            remove
            {
                Events.RemoveHandler(groupOverviewing, value);
            }
        }

		#endregion

		#region "Demo Test"
		internal static Boolean IsDemo = false;
		#endregion
	}
}
