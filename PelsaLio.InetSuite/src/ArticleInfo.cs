using System;

namespace PelsaLio.InetSuite
{

	/// <summary>
	/// Represents the information about the article
	/// </summary>
	public class ArticleInfo
	{

		private Int32 articleNo;
		private String subject;
		private EmailAddressItem from;
		private DateTime date;
		private String messageID;
		private String[] references;
		private Int64 size;
		private Int32 lines;
		private String allHeaders;

		public ArticleInfo()
		{
			// From is created once and reset in place, so a caller holding From sees later Parse
			// and Clear changes.
			from = new EmailAddressItem();
			Clear();
		}

		/// <summary>
		/// Expects one tab-separated overview line: number, subject, from, date, message-id,
		/// references, bytes, lines. Fields past the eighth are not parsed.
		/// </summary>
		public virtual void Parse(String source)
		{
			String[] items = StringUtils.GetStringArray(source, '\t');
			// A line with fewer than eight fields resets every property. AllHeaders is still set
			// below, so the raw line stays readable.
			if ((items != null ? items.Length : 0) >= 8)
			{
				// Non-numeric counts become 0 rather than throwing.
				articleNo = StringUtils.StrToIntDef(items[0].Trim(), 0);
				subject = MailHeaderFieldList.DecodeField(items[1].Trim(), "iso-8859-1");
				from.FullAddress = MailHeaderFieldList.DecodeEmail(items[2].Trim(), "iso-8859-1");
				date = DateUtils.MimeTimeToDateTime(MailHeaderFieldList.DecodeField(items[3].Trim(), "iso-8859-1"));
				messageID = items[4].Trim();
				// References are space-separated message ids.
				references = StringUtils.GetStringArray(items[5].Trim(), ' ');
				size = StringUtils.StrToInt64Def(items[6].Trim(), 0);
				lines = StringUtils.StrToIntDef(items[7].Trim(), 0);
			}
			else
			{
				Clear();
			}
			// Assigned after Clear so that even a rejected line is kept.
			allHeaders = source;
		}


		public virtual void Clear()
		{
			articleNo = 0;
			subject = String.Empty;
			from.Clear();
			// After Clear, Date holds the current time, not a sentinel.
			date = DateTime.Now;
			messageID = String.Empty;
			references = null;
			size = 0;
			lines = 0;
			allHeaders = String.Empty;
		}

		/// <summary>
		/// The article number that is used in a <see cref="Nntp.SelectArticle">Nntp.SelectArticle</see> command
		/// for the current newsgroup.
		/// </summary>
		public Int32 ArticleNo {
			get {
				return articleNo;
			}
		}

		/// <summary>
		/// The subject of the article
		/// </summary>
		public String Subject {
			get {
				return this.subject;
			}
		}

		/// <summary>
		/// The email address that the article came from.
		/// </summary>
		public EmailAddressItem From {
			get {
				return from;
			}
		}

		/// <summary>
		/// The date that the article was posted.
		/// </summary>
		public DateTime Date {
			get {
				return date;
			}
		}

		/// <summary>
		/// The message identification code for this article
		/// </summary>
		public String MessageID {
			get {
				return this.messageID;
			}
		}

		/// <summary>
		/// The array of the messages that this article is a reply to
		/// </summary>
		public String[] References {
			get {
				return references;
			}
		}

		/// <summary>
		/// The approximate size of the article in bytes
		/// </summary>
		public Int64 Size {
			get {
				return size;
			}
		}

		/// <summary>
		/// The count of lines in the article body
		/// </summary>
		public Int32 Lines {
			get {
				return lines;
			}
		}

		/// <summary>
		/// all headers from response
		/// </summary>
		public String AllHeaders {
			get {
				return allHeaders;
			}
		}
	}
}
