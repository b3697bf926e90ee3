using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A user account of a server: the name, the password it checks and a display name.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class UserAccountItem
	{
		public UserAccountItem()
		{
			this.UserName = string.Empty;
			this.Password = string.Empty;
			this.DisplayName = string.Empty;
		}

		public UserAccountItem(string userName, string password) : this(userName, password, string.Empty)
		{
		}

		public UserAccountItem(string userName, string password, string displayName)
		{
			this.UserName = userName;
			this.Password = password;
			this.DisplayName = displayName;
		}

		/// <summary>
		/// The password check is case-sensitive.
		/// </summary>
		public virtual bool Authenticate(string password)
		{
			return string.Equals(this.Password, password, StringComparison.Ordinal);
		}

		[DefaultValue("")]
		public string UserName { get; set; }

		[DefaultValue("")]
		public string Password { get; set; }

		[DefaultValue("")]
		public string DisplayName { get; set; }
	}

	/// <summary>
	/// The accounts of a server; user names are compared as CaseInsensitive says.
	/// </summary>
	public class UserAccountList : CollectionBase
	{
		public UserAccountItem this[int index]
		{
			get { return (UserAccountItem)this.InnerList[index]; }
		}

		public int Add(UserAccountItem item)
		{
			return this.InnerList.Add(item);
		}

		public UserAccountItem AccountByUserName(string userName)
		{
			foreach (UserAccountItem item in this.InnerList)
			{
				if (string.Compare(userName, item.UserName, this.CaseInsensitive, CultureInfo.InvariantCulture) == 0)
				{
					return item;
				}
			}
			return null;
		}

		[DefaultValue(false)]
		public bool CaseInsensitive { get; set; }
	}
}
