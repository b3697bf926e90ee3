using System;

namespace PelsaLio.InetSuite
{

	/// <summary>
	/// Represents a header field.
	/// </summary>
	public class HeaderField
	{

		/// <summary>
		/// The name is expected in lower case, as Parse stores it, and the index is the line of the
		/// source where the field starts.
		/// </summary>
		public HeaderField(string name, int index)
		{
			this.Name = name;
			this.Index = index;
		}

		/// <summary>
		/// Gets the name of the field.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the index of the field in the source.
		/// </summary>
		public int Index
		{
			get;
			private set;
		}
	}
}
