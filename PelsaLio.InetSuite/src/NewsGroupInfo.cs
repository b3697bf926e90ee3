using System;

namespace PelsaLio.InetSuite
{

	/// <summary>
	/// Represents the newsgroup info
	/// </summary>
	public class NewsGroupInfo
	{

		private Int32 lastArticle;
		private Int32 firstArticle;
		private Int32 articleCount;
		private String groupName;
		private Boolean allowPost;
	
		/// <summary>
		/// The defaults describe an empty group. The numeric fields stay 0 when a server reply
		/// lacks them or they do not parse.
		/// </summary>
		public NewsGroupInfo()
		{
			lastArticle = 0;
			firstArticle = 0;
			articleCount = 0;
			groupName = String.Empty;
			// Posting is allowed by default, but ParseGroups sets it false when a LIST line has no
			// flag field.
			allowPost = true;
		}
	
		/// <summary>
		/// The identification number of the last article in the group [1..NNNNN]
		/// </summary>
		public Int32 LastArticle {
			get {
				return lastArticle;
			}
			set {
				lastArticle = value;
			}
		}

		/// <summary>
		/// The identification number of the first article in the group [1..NNNNN]
		/// </summary>
		public Int32 FirstArticle {
			get {
				return firstArticle;
			}
			set {
				firstArticle = value;
			}
		}

		/// <summary>
		/// The count of articles in the group
		/// </summary>
		public Int32 ArticleCount {
			get {
				return articleCount;
			}
			set {
				articleCount = value;
			}
		}

		/// <summary>
		/// The name of the group
		/// </summary>
		public String GroupName {
			get {
				return groupName;
			}
			set {
				groupName = value;
			}
		}

		/// <summary>
		/// Bolean indicating whether the user is allowed to post the articles to this newsgroup
		/// </summary>
		/// <remarks>
		/// Posting prohibited gives a different response code to "200" when a 
		/// connection is first established with this server. Use CanPost to 
		/// determine if the user can issue the <see cref="Nntp.PostArticle">Nntp.PostArticle</see> command.
		/// </remarks>
		public Boolean AllowPost {
			get {
				return allowPost;
			}
			set {
				allowPost = value;
			}
		}

	}

}
