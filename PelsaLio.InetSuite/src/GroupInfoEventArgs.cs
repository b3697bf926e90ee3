/*
 * Hands a NewsGroupInfo to handlers; Nntp.ParseGroups reuses one instance, overwriting it for each
 * group line.
 */
using System;

namespace PelsaLio.InetSuite
{

	public class GroupInfoEventArgs : EventArgs
	{

		private NewsGroupInfo groupInfo;

		public GroupInfoEventArgs(NewsGroupInfo groupInfo)
		{
			this.groupInfo = groupInfo;
		}

		public NewsGroupInfo GroupInfo
		{
			get
			{
				return groupInfo;
			}
		}
	}
}
