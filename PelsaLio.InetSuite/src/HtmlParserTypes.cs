namespace PelsaLio.InetSuite
{
	/// <summary>
	/// What the HTML parser collects: tags, text, or both.
	/// </summary>
	public enum ParseMethod
	{
		All,
		TagsOnly,
		TextOnly
	}

	/// <summary>
	/// Class of a character while a tag is split into its name and attributes.
	/// </summary>
	internal enum SymbolType
	{
		DontCare,
		Quote,
		Delimiter,
		WhiteSpace
	}

	/// <summary>
	/// Where the parser stands on its way to the page title.
	/// </summary>
	internal enum HtmlTitleStatus
	{
		None,
		EnterHead,
		EnterTitle,
		TitleParsed
	}

	public delegate void ParseTagEventHandler(object sender, ParseTagEventArgs e);
	public delegate void ParseAttributeEventHandler(object sender, ParseAttributeEventArgs e);
	public delegate void ParseFormEventHandler(object sender, ParseFormEventArgs e);
	public delegate void ParseLinkEventHandler(object sender, ParseLinkEventArgs e);
	public delegate void ParseFrameEventHandler(object sender, ParseFrameEventArgs e);
	public delegate void ParseImageEventHandler(object sender, ParseImageEventArgs e);
	public delegate void ParseFormControlEventHandler(object sender, ParseFormControlEventArgs e);
	public delegate void ParseTableEventHandler(object sender, ParseTableEventArgs e);
	public delegate void ParseTableRowEventHandler(object sender, ParseTableRowEventArgs e);
	public delegate void ParseTableCellEventHandler(object sender, ParseTableCellEventArgs e);
	public delegate void ParseTableCellTagEventHandler(object sender, ParseTableCellTagEventArgs e);
	public delegate void ParseMetaTagEventHandler(object sender, ParseMetaTagEventArgs e);
}
