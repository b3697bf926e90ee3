namespace PelsaLio.InetSuite
{

    /// <summary>
    /// <p>HTML tag represents a single HTML tag.</p>
    /// </summary>
    public class HtmlTag
    {

		private HtmlAttributeList attributes;
		private HtmlTag owner;
		private string name;
		internal bool isText;
		private string tagSource;
		private HtmlParser parser;
		internal HtmlTag nextTag;
		internal bool isClosingTag;
		internal int innerTextPos;

		/// <summary>
		/// Actions to performed before a tag is parsed.
		/// </summary>
		protected internal virtual void BeforeParseTag()
		{
		}

		/// <summary>
		/// Actions to performed after a tag is parsed.
		/// </summary>
		protected internal virtual void AfterParseTag()
		{
			// Input, select and textarea tags are registered with the parser as controls, with
			// their owner.
			string lowName = StringUtils.LowerCase(Name);
			if (lowName.Equals("input") || lowName.Equals("select") || lowName.Equals("textarea"))
			{
				Parser.AddToControls(this, Owner);
			}
		}

		/// <summary>
		/// Determines if a TR Tag can have a TD child.
		/// </summary>
		protected internal virtual bool CanAddTableCellTag()
		{
			return true;
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="name">A name of the tag.</param>
		/// <param name="tagSource">A source of the tag</param>
		/// <param name="owner">An owner of the tag.</param>
		/// <param name="parser"><code>HtmlParser</code> which contains this tag.</param>
		public HtmlTag(string name, string tagSource, HtmlTag owner, HtmlParser parser)
		{
			this.attributes = new HtmlAttributeList();
			this.name = name;
			this.tagSource = tagSource;
			this.owner = owner;
			this.parser = parser;
			this.isText = false;
			this.nextTag = null;
			this.isClosingTag = false;
			this.innerTextPos = 0;
		}

		/// <summary>
		/// Gets an object which contains this tag.
		/// </summary>
		/// <value>An instance of an object based on <code>HtmlTag</code> class.</value>
        public HtmlTag Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// Gets the name of the tag.
		/// </summary>
        public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// A flag to determine if this object is a text chunk.
		/// </summary>
        public bool IsText
		{
			get { return this.isText; }
		}

		/// <summary>
		/// Gets the tag source.
		/// </summary>
        public string TagSource
		{
			get { return this.tagSource; }
		}

		///<summary>
		/// Gets the text of this tag.
		/// </summary>
		public string Text
		{
			get
			{
				if (IsText)
				{
					return TagSource;
				}
				else
				{
					HtmlTag tag = NextTag;
					if (tag != null)
					{
						// A tag's text is the following text chunk, used only when that chunk's
						// owner is not this tag's owner.
						if (tag.IsText && tag.Owner != Owner)
						{
							return tag.Text;
						}
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets an object that contains this tag.
		/// </summary>
        public HtmlParser Parser
		{
			get { return this.parser; }
		}

		/// <summary>
		/// Gets the next tag after this one.
		/// </summary>
        public HtmlTag NextTag
		{
			get { return this.nextTag; }
		}

		/// <summary>
		/// Gets a value indicating whether this tag is a closing one.
		/// </summary>
		public bool IsClosingTag
		{
			get { return this.isClosingTag; }
		}

		/// <summary>
		/// Gets a position within the HTML text where this tag begins.
		/// </summary>
		public int InnerTextPos
		{
			get { return this.innerTextPos; }
		}

		/// <summary>
		/// Gets a collection of properties of this HTML tag.
		/// </summary>
		public HtmlAttributeList Attributes
		{
			get
			{
				return this.attributes;
			}
		}

	}
}
