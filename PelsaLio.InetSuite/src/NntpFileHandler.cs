/*
 * Stores newsgroup articles as files under RootDir by handling four events of an attached
 * NntpServer: group info, article listing, article retrieval and article receipt. Each group has a
 * subdirectory, created on first use. A file name holds the article number and message ID, so
 * listings are rebuilt from names alone, and Counter holds the last number handed out.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;

namespace PelsaLio.InetSuite
{

	/// <summary>
	/// A component, that implements the storage of incoming articles in the specified directory on the local file system.
	/// </summary>
	[ToolboxBitmap(typeof(NntpFileHandler), "Resources.NntpFileHandler.bmp")] 
	public class NntpFileHandler : Component
	{

		/// <summary>
		/// Bounds the extra numbers DoArticleReceived tries after the first; the loop makes up to
		/// MaxTryCount + 1 attempts before throwing.
		/// </summary>
		public static Int32 MaxTryCount = 1000;

		private NntpServer server;
		private String rootDir;
		private Int32 counter;

		private String GetGroupPath(String groupName)
		{
			String path = FileUtils.AddTrailingBackSlash(this.RootDir);
			if (!StringUtils.IsEmpty(groupName))
			{
				// Example: "comp.lang.c" becomes folder comp_lang_c; an empty name leaves the root
				// directory itself.
				path += groupName.Replace('.', '_');
			}

			lock(this)
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}

			return path;
		}

		private NntpArticleItem CreateArticleItem(String fileName)
		{
			// A valid name splits at the underscore into exactly two parts; Base64 text holds no
			// underscore, so names from GenerateArticleName qualify and any other shape yields
			// null.
			String[] parts = StringUtils.ExtractWords(Path.GetFileNameWithoutExtension(fileName), new Char[]{'_'});
			if (parts.Length != 2)
			{
				return null;
			}

			Int32 articleNo = StringUtils.StrToIntDef(parts[0], 0);
			// Undoes the '-' for '/' swap before Base64 decoding, mirroring GenerateArticleName.
			String messageID = Encoder.Decode(parts[1].Replace('-', '/'), EncodeMethod.Base64);

			if (articleNo < 1 || StringUtils.IsEmpty(messageID))
			{
				return null;
			}

			return new NntpArticleItem(articleNo, messageID);
		}

		private void CollectArticles(NntpArticleList articles, String path, DateTime date, Boolean gmt)
		{
			String[] files = Directory.GetFileSystemEntries(path, "*.MSG");
			foreach (String file in files)
			{
				FileInfo info = new FileInfo(file);
				DateTime time = (gmt ? info.LastWriteTimeUtc : info.LastWriteTime);
				// Compares the file's last write time with date, in UTC when gmt is set;
				// DateTime.MinValue admits every file.
				if (time >= date)
				{
					NntpArticleItem item = CreateArticleItem(file);
					if (item != null)
					{
						articles.Add(item);
					}
				}
			}
		}

		private String GenerateArticleName(Int32 articleNo, String messageID)
		{
			// Seven-digit zero padding makes name order follow number order up to 9999999;
			// example: article 42 gives a name starting 0000042_, then the Base64 ID with '/' as
			// '-', then .MSG.
			return articleNo.ToString("0000000") + "_" + Encoder.EncodeToString(messageID, EncodeMethod.Base64).Replace('/', '-') + ".MSG";
		}

		private void DoGetGroupInfo(Object sender, NntpGetGroupInfoEventArgs e)
		{
			String groupDir = GetGroupPath(e.Group.Name);
			NntpArticleList articles = new NntpArticleList();
			CollectArticles(articles, groupDir, DateTime.MinValue, false);
			e.ArticleCount = articles.Count;
			e.FirstArticle = 0;
			e.LastArticle = 0;
			// The range comes from the first and last items in listing order; an empty group
			// reports zero for both.
			if (articles.Count > 0)
			{
				e.FirstArticle = articles[0].ArticleNo;
				e.LastArticle = articles[articles.Count - 1].ArticleNo;
			}
		}

		private void DoGetArticles(Object sender, NntpGetArticlesEventArgs e)
		{
			String groupDir = GetGroupPath(e.Group.Name);
			CollectArticles(e.Articles, groupDir, e.Date, e.GMT);
		}

		private void DoGetArticleSource(Object sender, NntpGetArticleSourceEventArgs e)
		{
			String groupDir = GetGroupPath(e.Group.Name);
			NntpArticleList articles = new NntpArticleList();
			CollectArticles(articles, groupDir, DateTime.MinValue, false);

			NntpArticleItem item = null;
			// An article number above zero takes precedence over the message ID; with neither,
			// item stays null and Success is false.
			if (e.ArticleNo > 0)
			{
				item = articles.FindArticle(e.ArticleNo);
			}
			else if (!StringUtils.IsEmpty(e.MessageID))
			{
				item = articles.FindArticle(e.MessageID);
			}

			if (item == null)
			{
				e.Success = false;
				return;
			}

			e.ArticleNo = item.ArticleNo;
			e.MessageID = item.MessageID;

			String path = FileUtils.AddTrailingBackSlash(groupDir) + GenerateArticleName(e.ArticleNo, e.MessageID);

			using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				e.ArticleSource.LoadFromStream(stream, String.Empty);
			}
			e.Success = true;
		}

		private void DoArticleReceived(Object sender, NntpArticleReceivedEventArgs e)
		{
			String dir = FileUtils.AddTrailingBackSlash(GetGroupPath(e.Group.Name));

			// The lock serialises counter increments and file creation across concurrent receipts
			// on this handler.
			lock (this) {
				Int32 tryCount = 0;
				do {
					// Counter grows on every attempt, so failed tries use up numbers; example:
					// Counter 5 with number 6 taken saves as 7 and leaves Counter at 7.
					counter++;
					String filePath = dir + GenerateArticleName(counter, e.MessageID);
					try
					{
						// A number is free only if no file with that seven-digit prefix exists,
						// whatever its ID; CreateNew still throws IOException if the file appears
						// meanwhile, and the loop moves on.
						if (!File.Exists(filePath) && Directory.GetFiles(dir, counter.ToString("0000000") + "_*.MSG").Length == 0)
						{
							using (Stream stream = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
							{
								e.ArticleSource.SaveToStream(stream, String.Empty);
								e.Success = true;
								return;
							}
						}
					}
					catch (IOException)
					{
					}
					tryCount++;
				}
				while (tryCount <= NntpFileHandler.MaxTryCount);
				throw new Exception("Cannot save new message");
			}
		}

		[DefaultValue(null)]
		public NntpServer Server
		{
			get
			{
				return server;
			}
			set
			{
				// Handlers leave the old server before the new one is stored and wired, so they
				// never stay subscribed to both.
				CleanEventHandlers();
				this.server = value;
				InitEventHandlers();
			}
		}

		[DefaultValue("")]
		public String RootDir
		{
			get
			{
				return rootDir;
			}
			set
			{
				lock(this)
				{
					rootDir = value;
				}
			}
		}

		[DefaultValue(0)]
		public Int32 Counter
		{
			get
			{
				return counter;
			}
			set
			{
				lock (this)
				{
					counter = value;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only explicit disposal unsubscribes from the server.
				CleanEventHandlers();
			}
			base.Dispose(disposing);
		}

		protected virtual void CleanEventHandlers()
		{
			if (server != null)
			{
				server.GetGroupInfo -= new NntpGetGroupInfoEventHandler(DoGetGroupInfo);
				server.GetArticles -= new NntpGetArticlesEventHandler(DoGetArticles);
				server.GetArticleSource -= new NntpGetArticleSourceEventHandler(DoGetArticleSource);
				server.ArticleReceived -= new NntpArticleReceivedEventHandler(DoArticleReceived);
			}
		}

		protected virtual void InitEventHandlers()
		{
			if (server != null)
			{
				server.GetGroupInfo += new NntpGetGroupInfoEventHandler(DoGetGroupInfo);
				server.GetArticles += new NntpGetArticlesEventHandler(DoGetArticles);
				server.GetArticleSource += new NntpGetArticleSourceEventHandler(DoGetArticleSource);
				server.ArticleReceived += new NntpArticleReceivedEventHandler(DoArticleReceived);
			}
		}

		public NntpFileHandler()
		{
			rootDir = "";
			counter = 0;
		}
	}
}
