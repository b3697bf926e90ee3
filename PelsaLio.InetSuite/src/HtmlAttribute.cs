namespace PelsaLio.InetSuite
{

    /// <summary>
    /// Represents an attribute of a HTML tag.
    /// </summary>
    public class HtmlAttribute
	{
        
		private string name;
		private string theValue;
		private HtmlTag owner;
		private int innerTextPos;

		public HtmlAttribute(string name, string theValue, HtmlTag owner, int innerTextPos)
		{
			this.name = name;
			this.theValue = theValue;
			this.owner = owner;
			this.innerTextPos = innerTextPos;
		}

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
        public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Gets the value of the property.
		/// </summary>
        public string Value
		{
			get
			{
				return this.theValue;
			}
		}

		/// <summary>
		/// Gets the HTML tag that this property belongs to.
		/// </summary>
		public HtmlTag Owner
		{
			get
			{
				return this.owner;
			}
		}

/// <summary>
		/// Gets the position within the HTML text where the property begins.
		/// </summary>
        public int InnerTextPos
		{
			get
			{
				return this.innerTextPos;
			}
		}

	}
}
