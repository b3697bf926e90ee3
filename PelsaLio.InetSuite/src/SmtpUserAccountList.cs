using System.Globalization;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents the collection of SmtpUserAccountItem objects.
	/// </summary>
	public class SmtpUserAccountList : UserAccountList
	{
		/// <summary>
		/// Represents the SmtpUserAccountItem located at the specified index in the collection. In C#, this property is the indexer for the SmtpUserAccountList class. 
		/// </summary>
		/// <param name="index">The zero-based index of the SmtpUserAccountItem to retrieve or assign a value to.</param>
		/// <value>Zero-based index of the SmtpUserAccountItem object to be retrieved from the collection.</value>
		/// <returns>The SmtpUserAccountItem object instance located at the specified index in the collection.</returns>
		public new SmtpUserAccountItem this[int index]
		{
			get
			{
				// The cast throws InvalidCastException if the base list holds an item that is not
				// an SmtpUserAccountItem.
				return (SmtpUserAccountItem) base[index];
			}
		}

		/// <summary>
		/// Gets the SmtpUserAccountItem object by the given email address.
		/// </summary>
		/// <param name="email">The email address of the account to get.</param>
		/// <returns>The SmtpUserAccountItem object if found, otherwise null.</returns>
		public SmtpUserAccountItem AccountByEmail(string email)
		{
			// The foreach cast throws if any stored item is not an SmtpUserAccountItem. The scan
			// is linear and returns the first match, so a duplicate email returns the earliest
			// account.
			foreach (SmtpUserAccountItem account in InnerList)
			{
				// Compares using the invariant culture with the list's case-insensitivity flag.
				// Two null strings compare as equal, so a null email can match an account whose
				// Email is null.
				if (string.Compare(email, account.Email, this.CaseInsensitive, CultureInfo.InvariantCulture) == 0)
				{
					return account;
				}
			}
			return null;
		}

	}
}
