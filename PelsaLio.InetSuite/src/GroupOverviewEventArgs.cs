/*
 * Hands an ArticleInfo to GroupOverviewing handlers; Nntp.ParseOverview reparses one shared
 * instance for every overview line.
 */
using System;

namespace PelsaLio.InetSuite
{

	public class GroupOverviewEventArgs : EventArgs
	{

		private ArticleInfo articleInfo;

		public GroupOverviewEventArgs(ArticleInfo articleInfo)
		{
			this.articleInfo = articleInfo;
		}
	
		public ArticleInfo ArticleInfo
		{
			get
			{
				return articleInfo;
			}
		}
	}
}
