using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The header of a message being signed. A field name that is asked for again gets the next
	/// instance of that field, from the bottom of the header up (RFC 6376, 5.4.2).
	/// </summary>
	public class DkimHeaderFieldList : HeaderFieldList
	{
		private readonly Dictionary<string, int> usedFields = new Dictionary<string, int>();

		public void ResetFieldIndex()
		{
			this.usedFields.Clear();
		}

		/// <summary>
		/// The index of the next unused instance of the field, or -1.
		/// </summary>
		public int NextFieldIndex(string name)
		{
			string theName = StringUtils.LowerCase(StringUtils.Trim(name));
			int used;
			this.usedFields.TryGetValue(theName, out used);
			int found = 0;
			for (int i = FieldList.Count - 1; i >= 0; i--)
			{
				if (FieldList[i].Name.Trim() == theName)
				{
					if (found == used)
					{
						this.usedFields[theName] = used + 1;
						return i;
					}
					found++;
				}
			}
			return -1;
		}
	}
}
