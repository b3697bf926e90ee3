using System;
using System.Collections;
using System.Globalization;

namespace PelsaLio.InetSuite
{

    /// <summary>
    /// <p>Represents a list of attributes of a HTML tag.</p>
    /// </summary>
    public class HtmlAttributeList : ICollection
	{

		private ArrayList list;

		/// <summary>
		/// The only way to add entries; it allows duplicate names, and AttributeByName returns the
		/// first match.
		/// </summary>
		internal void AddAttribute(HtmlAttribute attribute)
		{
			this.list.Add(attribute);
		}

        /// <summary>
        /// <p>Class constructor. Initializes all fields with default values.</p>
        /// </summary>
        public HtmlAttributeList()
        {
			this.list = new ArrayList();
		}

		/// <summary>
		/// Provides indexed access to HTML tag properties.
		/// </summary>
        public HtmlAttribute this[int index]
		{
			get
			{
				return (HtmlAttribute)this.list[index];
			}
		}

        /// <summary>
        /// <p>Locates a property in this list by its name.</p>
        /// </summary>
        /// <param name="name">The name of the property to locates.</param>
        /// <returns>An instance of the <code>HtmlAttribute</code> class.</returns>
        public HtmlAttribute AttributeByName(string name)
		{
			// The lookup ignores case, using the invariant culture. A null name throws.
			string LowerName = name.ToLower(CultureInfo.InvariantCulture);
			foreach (HtmlAttribute attr in this.list)
			{
				if (attr.Name.ToLower(CultureInfo.InvariantCulture).Equals(LowerName))
				{
					return attr;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the value of the specified property.
		/// </summary>
		public string AttributeValue(string name)
		{
			HtmlAttribute attr = AttributeByName(name);
			// A missing attribute gives an empty string, the same as an attribute whose value is
			// empty.
			return attr != null ? attr.Value : string.Empty;
		}

		#region ICollection Members

        /// <summary>
        /// <p>Gets an instance of an object to enumerate items in this collection.</p>
        /// </summary>
        /// <returns>The <code>IEnumerator</code> object.</returns>
        public IEnumerator GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

        /// <summary>
        /// <p>Gets the number of items in this tags collection.</p>
        /// </summary>
        /// <value>The <code>Int32</code> value that contains the number of tags in the collection.</value>
        public int Count
		{
			get
			{
				return this.list.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this collection is thread synchronized.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return ((ICollection)this.list).IsSynchronized;
			}
		}

		/// <summary>
		/// Gets an object that may be used for synchronizing access to this collection.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return ((ICollection)this.list).SyncRoot;
			}
		}

		/// <summary>
		/// Copies the collection objects to the specified array.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			this.list.CopyTo(array, index);
		}

		#endregion
	}
}
