using System;
using System.Collections;
using System.Globalization;

namespace PelsaLio.InetSuite
{
	/// <summary>Represents a collection of parsed tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTagList : ICollection
	{
		/// <summary>
		/// Backing store for the tags, kept in the order they were added. Lookups scan it front to
		/// back, so the first match in document order wins.
		/// </summary>
		ArrayList list;

		/// <summary>
		/// Maps startFrom to the index where a search begins. The index is that of startFrom
		/// itself, so the search includes startFrom. Passing the tag a previous search returned
		/// finds that same tag again if it still matches.
		/// </summary>
		int GetStartFromIndex(HtmlTag startFrom)
		{
			// A null startFrom, or one that is not in this list, falls back to 0, which means the
			// whole list is searched from the start.
			if (startFrom != null)
			{
				int startIndex = list.IndexOf(startFrom);
				if (startIndex > -1)
				{
					return startIndex;
				} 		
				else 
				{
					return 0;
				}
			} 
			else 
			{
				return 0;
			}
		}

		/// <summary>Adds a tag to the collection.</summary>
		/// <param name="item"></param>
		protected internal void Add(HtmlTag item)
		{
			// Duplicates are not rejected. The same tag added twice is listed twice, and IndexOf
			// reports only the first position.
			list.Add(item);
		}

		/// <summary>Clears the collection.</summary>
		protected internal void Clear()
		{
			list.Clear();
		}

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlTagList"></see> class.</summary>
		public HtmlTagList()
		{
			list = new ArrayList();
		}

		/// <summary>Searches for the specified element and returns the first occurrence within the range of elements in the collection that extends from the first element to the end of the collection.</summary>
		/// <param name="name">element name to search for.</param>
		/// <returns>The element with the specified element name, if found; otherwise, null.</returns>
		public HtmlTag TagByName(string name)
		{
			return TagByName(name, null);
		}

		/// <summary>Searches for the specified element and returns the first occurrence within the range of elements in the collection that extends from the specified element to the end of the collection.</summary>
		/// <param name="name">element name to search for.</param>
		/// <param name="startFrom">element to start the search from.</param>
		/// <returns>The element with the specified element name, if found; otherwise, null.</returns>
		public HtmlTag TagByName(string name, HtmlTag startFrom)
		{
			// Matching ignores case under the invariant culture, so "FORM" and "form" are equal
			// whatever the current culture is. A null name throws here, before any element is
			// examined.
			string tagName = name.ToLower(CultureInfo.InvariantCulture);
			for (int i = GetStartFromIndex(startFrom); i < list.Count; i++)
			{
				HtmlTag tag = (HtmlTag)list[i];
				// Each stored name is lowered on every comparison. A tag whose Name is null would
				// throw here.
				if (tag.Name.ToLower(CultureInfo.InvariantCulture).Equals(tagName))
				{
					return tag;
				}
			}
			// Null is returned both for no match and for an empty list.
			return null;
		}

		/// <summary>Searches for the specified element and returns the first occurrence within the range of elements in the collection that have the specified name, attribute name and attribute value</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="attributeValue">Value for the specified attribute.</param>
		/// <returns>The element with the specified name, attribute name and attribute value, if found; otherwise, null.</returns>
		public HtmlTag TagByAttributeName(string name, string attributeName, string attributeValue) 
		{
			return TagByAttributeName(name, attributeName, attributeValue, null);
		}

		/// <summary>Searches for the specified element and returns the first occurrence within the range of elements in the collection that extends from the specified element to the end of the collection.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="attributeValue">Value for the specified attribute.</param>
		/// <param name="startFrom">HtmlTag to start the search from.</param>
		/// <returns>The element with the specified element name, attribute name and attribute value, if found; otherwise, null.</returns>
		public HtmlTag TagByAttributeName(string name, string attributeName, string attributeValue, HtmlTag startFrom) 
		{
			// Tag name and attribute value are compared without regard to case. A null
			// attributeValue throws here.
			string tagName = name.ToLower(CultureInfo.InvariantCulture);
			// The value is lowered once, outside the loop, and each candidate value is lowered for
			// comparison. "POST" therefore matches a stored "post".
			string aValue = attributeValue.ToLower(CultureInfo.InvariantCulture);
			for (int i = GetStartFromIndex(startFrom); i < list.Count; i++)
			{
				HtmlTag tag = (HtmlTag)list[i];
				if (tag.Name.ToLower(CultureInfo.InvariantCulture).Equals(tagName))
				{
					// attributeName is passed through unchanged. How its case is matched is up to
					// AttributeByName.
					HtmlAttribute attr = tag.Attributes.AttributeByName(attributeName);
					// A tag with the right name but without the attribute is skipped rather than
					// treated as a match on an empty value.
					if ((attr != null) && attr.Value.ToLower(CultureInfo.InvariantCulture).Equals(aValue))
					{
						return tag;
					}
				}
			}
			return null;
		}

		/// <summary>Returns the zero based index of the specified element in the collection.</summary>
		/// <param name="tag">An element to be searched for.</param>
		/// <returns>The index of the specified tag, if it is found in the collection; otherwise, -1.</returns>
		public int IndexOf(HtmlTag tag)
		{
			return list.IndexOf(tag);
		}

		/// <summary>Gets the first element in the collection.</summary>
		public HtmlTag First
		{
			get
			{
				// Returns null on an empty list instead of throwing, unlike the indexer.
				if (Count > 0)
				{
					return this[0];
				} 			
				else 
				{
					return null;
				}
			}
		}

		/// <summary>Gets the last element in the collection.</summary>
		public HtmlTag Last
		{
			get 
			{
				// Count - 1 is valid only when Count > 0. The guard keeps an empty list from
				// producing index -1.
				if (Count > 0)
				{
					return this[Count - 1];
				} 			
				else 
				{
					return null;
				}
			}
		}

		/// <summary>Enables to read the elements in this Collection, if the index is valid.</summary>
		public HtmlTag this[int index]
		{
			get
			{
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the
				// ArrayList.
				return (HtmlTag)list[index];
			}
		}

		/// <summary>Returns an enumerator that can iterate through the elements of the collection.</summary>
		/// <returns>An IEnumerator for the collection</returns>
		public IEnumerator GetEnumerator() 
		{
			return list.GetEnumerator();
		}

		/// <summary>Returns the number of elements contained in the collection.</summary>
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>Returns a flag indicating whether the collection is synchronized.</summary>
		public bool IsSynchronized
		{
			get
			{
				// This reports the state of the inner ArrayList. Add and Clear take no lock
				// themselves.
				return list.IsSynchronized;
			}
		}

		/// <summary>Returns an object that can be used to synchronize access to the collection.</summary>
		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		/// <summary>Copies elements of the collection to the supplied array.</summary>
		/// <param name="array">The array to which the collection elements will be copied.</param>
		/// <param name="index">Starting index</param>
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}
	}

	/// <summary>Represents a &lt;FORM&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlForm : HtmlTag
	{
		/// <summary>
		/// Filled outside this class. It starts empty for every form.
		/// </summary>
		HtmlTagList controls;
	
		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			// The base step runs first, then the form is listed. The form is therefore in
			// Parser.Forms before its contents are parsed, and nested tags can find it there.
			base.BeforeParseTag();

			Parser.Forms.Add(this);
		}

		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();

			// The event is raised only after base.AfterParseTag, so handlers see the form with its
			// parsing completed.
			Parser.OnParseForm(new ParseFormEventArgs(this));
		}
	
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlForm"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlForm(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
			controls = new HtmlTagList();
		}
	
		/// <summary>Gets controls list</summary>
		public HtmlTagList Controls
		{
			get
			{
				return controls;
			}
		}

		/// <summary>Gets the form name.</summary>
		/// <value>Name of the form.</value>
		public string FormName
		{   
			get
			{
				// Attribute lookups return whatever AttributeValue gives for a missing attribute.
				// No default is applied here.
				return Attributes.AttributeValue("name");
			}
		}
		
		/// <summary>Gets the form action string.</summary>
		/// <value>Returns the text of the action attribute, if any.</value>
		public string Action
		{   
			get
			{
				return Attributes.AttributeValue("action");
			}
		}
		
		/// <summary>Gets the form encoding type string.</summary>
		/// <value>Returns the text of the enctype attribute, if any.</value>
		public string EncType
		{   
			get
			{
				return Attributes.AttributeValue("enctype");
			}
		}
		
		/// <summary>Gets the form method string.</summary>
		/// <value>Returns the text of the method attribute, if any.</value>
		public string Method
		{   
			get
			{
				return Attributes.AttributeValue("method");
			}
		}
	}
	
	/// <summary>Represents a collection of parsed &lt;FORM&gt; tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlFormList : HtmlTagList
	{
		/// <summary>Searches for the specified tag and returns the first occurrence within the range of elements in the form collection that extends from the first element to the end of the form collection.</summary>
		/// <param name="name">Name of the form.</param>
		/// <returns>The element with the specified form name, if found; otherwise, null.</returns>
		public HtmlForm FormByName(string name) 
		{
			return FormByName(name, null);
		}

		/// <summary>Searches for the specified tag and returns the first occurrence within the range of elements in the collection that extends from the specified element to the end of the collection.</summary>
		/// <param name="name">Name of the form.</param>
		/// <param name="startFrom">element to start the search from.</param>
		/// <returns>The element with the specified form name, if found; otherwise, null.</returns>
		public HtmlForm FormByName(string name, HtmlTag startFrom) 
		{
			// Only tags named "form" whose name attribute equals the given name, ignoring case,
			// are matched. A null name throws inside TagByAttributeName.
			HtmlTag tag = TagByAttributeName("form", "name", name, startFrom);
			if (tag != null)
			{
				// The cast assumes every "form" tag in this list is an HtmlForm. Any other tag
				// type with that name would raise InvalidCastException.
				return (HtmlForm)tag;
			} 
			else 
			{
				return null;
			}
		}
		
		/// <summary>Enables to read the forms in this Collection, if the index is valid.</summary>
		public new HtmlForm this[int index]
		{
			get
			{
				// Hides the base indexer. A non-HtmlForm entry throws InvalidCastException, and
				// code holding an HtmlTagList reference gets the base version.
				return (HtmlForm)base[index];
			}
		}
	}

	/// <summary>Represents a &lt;META&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlMetaTag : HtmlTag
	{
		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();
	
			// Listed during BeforeParseTag, so the tag is in Parser.MetaTags even before its
			// parse-completed event is raised.
			Parser.MetaTags.Add(this);		
		}
		
		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();	
			
			Parser.OnParseMetaTag(new ParseMetaTagEventArgs(this));
		}
	
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlMetaTag"></see>.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlMetaTag(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
		}
	
		/// <summary>Gets the meta name attribute.</summary>
		public string MetaName
		{   
			get
			{
				return Attributes.AttributeValue("name");
			}
		}
		
		/// <summary>Gets the meta content attribute.</summary>
		public string Content
		{   
			get
			{
				return Attributes.AttributeValue("content");
			}
		}
		
		/// <summary>Gets the http-equiv attribute.</summary>
		public string HttpEquiv
		{   
			get
			{
				return Attributes.AttributeValue("http-equiv");
			}
		}
	}
	
	/// <summary>Represents a collection of parsed &lt;META&gt; tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlMetaTagList : HtmlTagList
	{
		/// <summary>Enables to read the tags in this Collection, if the index is valid.</summary>
		public new HtmlMetaTag this[int index]
		{
			get
			{
				// Casts like the other typed indexers. A foreign tag type in the list throws
				// InvalidCastException.
				return (HtmlMetaTag)base[index];
			}
		}
	}
	
	/// <summary>Represents a parsed &lt;A&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlLink : HtmlTag
	{
		/// <summary>
		/// Tags between the opening and closing A tags. It starts empty and is filled outside this
		/// class.
		/// </summary>
		HtmlTagList tags;
		
		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();

			// The link is listed first and only then made current. Both happen after the base
			// step, so the link is registered before any of its contents are parsed.
			Parser.Links.Add(this);

			// Marks this link as the parser's current one. It stays current until the parser
			// changes it.
			Parser.currentLink = this;
		}

		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();

			Parser.OnParseLink(new ParseLinkEventArgs(this));
		}
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlLink"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlLink(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
			tags = new HtmlTagList();
		}
		
		/// <summary>Gets the link's href attribute value.</summary>
		public string Href
		{
			get
			{
				return Attributes.AttributeValue("href");
			}
		}

		/// <summary>Gets the link's target attribute value.</summary>
		public string Target
		{
			get
			{
				return Attributes.AttributeValue("target");
			}
		}

		/// <summary>Gets a collection of tags contained between an opening &lt;A&gt; and a closing &lt;&#47;A&gt; tags</summary>
		public HtmlTagList Tags
		{
			get
			{
				return this.tags;
			}
		}

		/// <summary>Gets a text contained between an opening &lt;A&gt; and a closing &lt;&#47;A&gt; tags</summary>
		public string LinkText
		{
			get
			{
				// Starts from an empty string, so a link with no text children yields "" rather
				// than null.
				string result = string.Empty;

				foreach (HtmlTag tag in tags)
				{
					// Only text children contribute. Text inside nested non-text tags is reached
					// only if those text tags are themselves in this list.
					if (tag.IsText)
					{
						// The pieces are joined with no separator. "Click" and "here" become
						// "Clickhere" unless the source text itself carries the spaces.
						result += tag.Text;
					}
				}

				// Only leading and trailing whitespace is removed. Whitespace between pieces is
				// kept as it was.
				return result.Trim();
			}
		}
	}
	
	/// <summary>Represents a collection of links</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlLinkList : HtmlTagList
	{
		/// <summary>Enables to read the links in this Collection, if the index is valid.</summary>
		public new HtmlLink this[int index]
		{
			get
			{
				return (HtmlLink)base[index];
			}
		}
	}

	/// <summary>Represents &lt;FRAME&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlFrame : HtmlTag
	{
		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();

			// Listed before its attributes are fully processed. The event below follows once
			// parsing of the tag is finished.
			Parser.Frames.Add(this);
		}
	
		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();
	
			Parser.OnParseFrame(new ParseFrameEventArgs(this));
		}
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlFrame"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlFrame(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
		}

		/// <summary>Gets the url of the embedded frame.</summary>
		public string Src
		{
			get
			{
				return Attributes.AttributeValue("src");
			}
		}
	}
	
	/// <summary>Represents a collection of parsed &lt;FRAME&gt; tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlFrameList : HtmlTagList
	{
	   /// <summary>Enables to read the frames in this Collection, if the index is valid.</summary>
		public new HtmlFrame this[int index]
		{
			get
			{
				return (HtmlFrame)base[index];
			}
		}
	}

	/// <summary>Represents an &lt;IMG&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlImage : HtmlTag
	{
		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();

			// Listed on entry, so Parser.Images keeps images in the order their opening tags
			// appear.
			Parser.Images.Add(this);
		}
		
		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();
			
			Parser.OnParseImage(new ParseImageEventArgs(this));
		}
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlImage"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlImage(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
		}
		
		/// <summary>Gets the URL of the associated image.</summary>
		public string Src
		{
			get
			{
				return Attributes.AttributeValue("src");
			}
		}
		
		/// <summary>Gets the string to display if the image source cannot be found.</summary>
		public string Alt
		{
			get
			{
				return Attributes.AttributeValue("alt");
			}
		}
		
		/// <summary>Gets the height of the associated image.</summary>
		public int Height
		{
			get
			{
				// A missing or non-numeric height yields 0, so 0 also stands for "not given".
				return StringUtils.StrToIntDef(Attributes.AttributeValue("height"), 0);
			}
		}
		
		/// <summary>Gets the width of the associated image.</summary>
		public int Width
		{
			get
			{
				// Same default as Height: 0 whenever the width cannot be read as an integer.
				return StringUtils.StrToIntDef(Attributes.AttributeValue("width"), 0);
			}
		}
	}
	
	/// <summary>Represents a collection of parsed &lt;IMG&gt; tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlImageList : HtmlTagList
	{
		/// <summary>Enables to read the images in this Collection, if the index is valid.</summary>
		public new HtmlImage this[int index]
		{
			get
			{
				return (HtmlImage)base[index];
			}
		}
	}

	/// <summary>Represents a parsed table cell tag</summary>	
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTableCell	: HtmlTag
	{
		/// <summary>
		/// Tags between the cell's opening and closing tags. It starts empty.
		/// </summary>
		HtmlTagList tags;

		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();
			
			// The innermost open table is the top of tableStack. An empty stack means this cell is
			// outside any table.
			HtmlTable table = Parser.tableStack.Count > 0 ? (HtmlTable)Parser.tableStack.Peek(): null;
			// The cell is attached to the last row added to that table. If there is no open table,
			// or the table has no row yet, the cell joins no row.
			if (table != null && table.Rows.Last != null)
			{
				((HtmlTableRow)table.Rows.Last).Cells.Add(this);
			}
		}

		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();

			HtmlTable table = Parser.tableStack.Count > 0 ? (HtmlTable)Parser.tableStack.Peek(): null;
			if (table != null && table.Rows.Last != null)
			{
				// The event is raised only under the same conditions as attachment, so a cell that
				// joined no row raises no cell event.
				Parser.OnParseTableCell(new ParseTableCellEventArgs(table, (HtmlTableRow)table.Rows.Last, this));
			}
		}
	
		/// <inheritdoc />
		protected internal override bool CanAddTableCellTag()
		{
			// A cell reports that a table-cell tag cannot be added to it.
			return false;
		}

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlTableCell"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlTableCell(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
			tags = new HtmlTagList();
		}
		
		/// <summary>Gets the colspan attribute value.</summary>
		public int ColSpan
		{   
			get
			{
				// Missing or unparsable colspan gives 0, not the HTML default of 1. Callers must
				// treat 0 as "not specified".
				return StringUtils.StrToIntDef(Attributes.AttributeValue("colspan"), 0);
			}
		}
		
		/// <summary>Gets the rowspan attribute value.</summary>
		public int RowSpan
		{
			get
			{
				// Same rule as ColSpan: 0 means the attribute was absent or not an integer.
				return StringUtils.StrToIntDef(Attributes.AttributeValue("rowspan"), 0);
			}
		}
		
		/// <summary>Gets the width attribute value.</summary>
		public int Width
		{
			get
			{
				return StringUtils.StrToIntDef(Attributes.AttributeValue("width"), 0);
			}
		}
		
		/// <summary>Gets the height attribute value.</summary>
		public int Height
		{
			get
			{
				return StringUtils.StrToIntDef(Attributes.AttributeValue("height"), 0);
			}
		}
		
		/// <summary>Gets a collection of tags contained between an opening &lt;TD&gt; and a closing &lt;&#47;TD&gt; tags</summary>
		public HtmlTagList Tags
		{
			get
			{
				return this.tags;
			}
		}
	}
	
	/// <summary>Represents a collection of parsed table cells</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTableCellList : HtmlTagList
	{
		/// <summary>Enables to read the table cells in this Collection, if the index is valid.</summary>
		public new HtmlTableCell this[int index]
		{
			get
			{
				return (HtmlTableCell)base[index];
			}
		}
	}
	
	/// <summary>Represents a parsed table row tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTableRow : HtmlTag
	{
		HtmlTableCellList cells;

		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();

			// Rows attach to the innermost open table only. A row outside any table joins nothing.
			HtmlTable table = Parser.tableStack.Count > 0 ? (HtmlTable)Parser.tableStack.Peek(): null;
			if (table != null)
			{
				table.Rows.Add(this);
			}
		}
	
		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();
			
			HtmlTable table = Parser.tableStack.Count > 0 ? (HtmlTable)Parser.tableStack.Peek(): null;
			if (table != null)
			{
				// The row event is raised only when there is a table to report as the parent.
				Parser.OnParseTableRow(new ParseTableRowEventArgs(table, this));
			}
		}
	
		/// <inheritdoc />
		protected internal override bool CanAddTableCellTag()
		{
			// A row reports that a table-cell tag cannot be added to it.
			return false;
		}
	
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlTableRow"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlTableRow(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
			cells = new HtmlTableCellList();
		}

		/// <summary>Get a collection of table cells (&lt;TD&gt; and &lt;TH&gt; tags), contained in this row</summary>
		public HtmlTableCellList Cells
		{
			get
			{
				return this.cells;
			}
		}
	}
	
	/// <summary>Represents a collection of parsed table rows</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTableRowList : HtmlTagList
	{
		/// <summary>Enables to read the table rows in this Collection, if the index is valid.</summary>
		public new HtmlTableRow this[int index]
		{
			get
			{
				return (HtmlTableRow)base[index];
			}
		}
	}

	/// <summary>Represents a parsed &lt;TABLE&gt; tag</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTable : HtmlTag
	{
		HtmlTableRowList rows;

		/// <inheritdoc />
		protected internal override void BeforeParseTag()
		{
			base.BeforeParseTag();

			// Every table goes into the flat Parser.Tables list in document order, nested tables
			// included.
			Parser.Tables.Add(this);
			// The table is pushed after being listed. Rows and cells parsed from here on look it
			// up with Peek, so they attach to the innermost table.
			Parser.tableStack.Push(this);
		}

		/// <inheritdoc />
		protected internal override void AfterParseTag()
		{
			base.AfterParseTag();
			
			Parser.OnParseTable(new ParseTableEventArgs(this));
		}
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.HtmlTable"></see> class.</summary>
		/// <param name="name">Name of the tag.</param>
		/// <param name="text">Unparsed tag text.</param>
		/// <param name="owner">Parent tag.</param>
		/// <param name="parser">HtmlParser, if any.</param>
		public HtmlTable(string name, string text, HtmlTag owner, HtmlParser parser) : base(name, text, owner, parser)
		{
			rows = new HtmlTableRowList();
		}
		
		/// <summary>Gets the border width.</summary>
		public int Border
		{   
			get
			{
				// Absent or non-numeric border gives 0, the same value as an explicit border="0".
				return StringUtils.StrToIntDef(Attributes.AttributeValue("border"), 0);
			}
	   }

		/// <summary>Gets width of the table lines.</summary>
		public int CellSpacing
		{
			get
			{
				return StringUtils.StrToIntDef(Attributes.AttributeValue("cellspacing"), 0);
			}
		}
		
		/// <summary>Gets space between the cells border and its containing.</summary>
		public int CellPadding
		{	
			get
			{
				return StringUtils.StrToIntDef(Attributes.AttributeValue("cellpadding"), 0);
			}
		}
		
		/// <summary>Gets the width of the table.</summary>
		public int Width
		{	
			get
			{
				// A percentage such as "100%" is not a plain integer. Whether it parses is up to
				// StrToIntDef, and if it does not, the result is 0.
				return StringUtils.StrToIntDef(Attributes.AttributeValue("width"), 0);
			}
		}
		
		/// <summary>Gets the height of the table.</summary>
		public int Height
		{	
			get
			{
				return StringUtils.StrToIntDef(Attributes.AttributeValue("height"), 0);
			}
		}

		/// <summary>Get a collection of table rows (&lt;TR&gt; tags), contained in this table</summary>
		public HtmlTableRowList Rows
		{
			get
			{
				return this.rows;
			}
		}
	}
	
	/// <summary>Represents a collection of parsed &lt;TABLE&gt; tags</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class HtmlTableList : HtmlTagList
	{
		/// <summary>Enables to read the tables in this Collection, if the index is valid.</summary>
		public new HtmlTable this[int index]
		{
			get
			{
				return (HtmlTable)base[index];
			}
		}
	}
}
