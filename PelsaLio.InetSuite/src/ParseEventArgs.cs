using System;

namespace PelsaLio.InetSuite
{
	/// <summary>Arguments of the BeforeParseTag and AfterParseTag events</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseTagEventArgs : EventArgs
	{
		/// <summary>
		/// Set once in the constructor and exposed read-only, so handlers can inspect the tag but
		/// cannot swap it.
		/// </summary>
		HtmlTag tag;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseTagEventArgs"></see> class.</summary>
		/// <param name="tag">Parsed html tag</param>
		public ParseTagEventArgs(HtmlTag tag)
		{
			this.tag = tag;
		}
		
		/// <summary>Parsed html tag.</summary>
		public HtmlTag Tag
		{
			get
			{
				return tag;
			}
		}
	}

	/// <summary>Arguments of the AfterParseForm event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseFormEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the form that was just parsed. The constructor does not check for null.
		/// </summary>
		HtmlForm form;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseFormEventArgs"></see> class.</summary>
		/// <param name="form">Parsed form</param>
		public ParseFormEventArgs(HtmlForm form)
		{
			this.form = form;
		}

		/// <summary>Parsed form</summary>
		public HtmlForm Form
		{
			get
			{
				return form;
			}
		}
	}

	/// <summary>Arguments of the AfterParseMetaTag event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseMetaTagEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the meta tag after its attributes were parsed, so MetaName, Content and HttpEquiv
		/// can be read from the handler.
		/// </summary>
		HtmlMetaTag metaTag;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseMetaTagEventArgs"></see> class.</summary>
		/// <param name="metaTag">Parsed meta tag</param>
		public ParseMetaTagEventArgs(HtmlMetaTag metaTag)
		{
			this.metaTag = metaTag;
		}
		
		/// <summary>Parsed meta tag</summary>
		public HtmlMetaTag MetaTag
		{
			get
			{
				return metaTag;
			}
		}
	}

	/// <summary>Arguments of the AfterParseLink event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseLinkEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the link after its contents were parsed, so Href, Target and LinkText can be read
		/// from the handler.
		/// </summary>
		HtmlLink link;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseLinkEventArgs"></see> class.</summary>
		/// <param name="link">Parsed link</param>
		public ParseLinkEventArgs(HtmlLink link)
		{
			this.link = link;
		}

		/// <summary>Parsed link</summary>
		public HtmlLink Link
		{
			get
			{
				return link;
			}
		}
	}
	/// <summary>Arguments of the AfterParseFrame event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseFrameEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the frame after its attributes were parsed, so Src can be read from the handler.
		/// </summary>
		HtmlFrame frame;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseFrameEventArgs"></see> class.</summary>
		/// <param name="frame">Parsed frame</param>
		public ParseFrameEventArgs(HtmlFrame frame)
		{
			this.frame = frame;
		}
		
		/// <summary>Parsed frame</summary>
		public HtmlFrame Frame
		{
			get
			{
				return frame;
			}
		}
	}

	/// <summary>Arguments of the AfterParseImage event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseImageEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the image after its attributes were parsed, so Src, Alt, Height and Width can be
		/// read from the handler.
		/// </summary>
		HtmlImage image;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseImageEventArgs"></see> class.</summary>
		/// <param name="image">Parsed image</param>
		public ParseImageEventArgs(HtmlImage image)
		{
			this.image = image;
		}

		/// <summary>Parsed image</summary>
		public HtmlImage Image
		{
			get
			{
				return image;
			}
		}
	}

	/// <summary>Arguments of the AfterParseAttribute event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseAttributeEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the owning tag along with the attribute, so one handler can tell attributes of
		/// different tags apart.
		/// </summary>
		HtmlTag tag;
		HtmlAttribute attribute;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseAttributeEventArgs"></see> class.</summary>
		/// <param name="tag">Parent html tag</param>
		/// <param name="attribute">Parsed attribute</param>
		public ParseAttributeEventArgs(HtmlTag tag, HtmlAttribute attribute)
		{
			this.tag = tag;
			this.attribute = attribute;
		}

		/// <summary>Parent html tag</summary>
		public HtmlTag Tag
		{
			get
			{
				return tag;
			}
		}

		/// <summary>Parsed attribute</summary>
		public HtmlAttribute Attribute
		{
			get
			{
				return attribute;
			}
		}
	}

	/// <summary>Arguments of the AfterParseFormControl event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseFormControlEventArgs : EventArgs
	{
		/// <summary>
		/// Pairs a form control with its form. Control is typed as HtmlTag because controls come in
		/// several tag types.
		/// </summary>
		HtmlForm form;
		HtmlTag control;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseFormControlEventArgs"></see> class.</summary>
		/// <param name="form">Parent form</param>
		/// <param name="control">Parsed form control</param>
		public ParseFormControlEventArgs(HtmlForm form, HtmlTag control)
		{
			this.form = form;
			this.control = control;
		}
		
		/// <summary>Parent form</summary>
		public HtmlForm Form
		{
			get
			{
				return form;
			}
		}

		/// <summary>Parsed form control</summary>
		public HtmlTag Control
		{
			get
			{
				return control;
			}
		}
	}

	/// <summary>Arguments of the AfterParseTable event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseTableEventArgs : EventArgs
	{
		/// <summary>
		/// Raised with the table once its own tag has been parsed. The constructor does not check
		/// for null.
		/// </summary>
		HtmlTable table;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseTableEventArgs"></see> class.</summary>
		/// <param name="table">Parsed html table</param>
		public ParseTableEventArgs(HtmlTable table)
		{
			this.table = table;
		}
		
		/// <summary>Parsed html table</summary>
		public HtmlTable Table
		{
			get
			{
				return table;
			}
		}
	}

	/// <summary>Arguments of the AfterParseTableRow event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseTableRowEventArgs : EventArgs
	{
		/// <summary>
		/// The table is the one on top of the parser's table stack when the event is raised, not
		/// necessarily the outermost table.
		/// </summary>
		HtmlTable table;
		HtmlTableRow row;
		
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseTableRowEventArgs"></see> class.</summary>
		/// <param name="table">Parsed parent table</param>
		/// <param name="row">Parsed table row</param>
		public ParseTableRowEventArgs(HtmlTable table, HtmlTableRow row)
		{
			this.table = table;
			this.row = row;
		}
		
		/// <summary>Parsed parent table</summary>
		public HtmlTable Table
		{
			get
			{
				return table;
			}
		}

		/// <summary>Parsed table row</summary>
		public HtmlTableRow Row
		{
			get
			{
				return row;
			}
		}
	}

	/// <summary>Arguments of the AfterParseTableCell event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseTableCellEventArgs : EventArgs
	{
		/// <summary>
		/// Table and row are the innermost open table and its last row at the moment the cell
		/// finished. Cell always belongs to that row's Cells.
		/// </summary>
		HtmlTable table;
		HtmlTableRow row;
		HtmlTableCell cell;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseTableCellEventArgs"></see> class.</summary>
		/// <param name="table">Parsed parent table</param>
		/// <param name="row">Parsed parent row</param>
		/// <param name="cell">Parsed table cell</param>
		public ParseTableCellEventArgs(HtmlTable table, HtmlTableRow row, HtmlTableCell cell)
		{
			this.table = table;
			this.row = row;
			this.cell = cell;
		}

		/// <summary>Parsed parent table</summary>
		public HtmlTable Table
		{
			get
			{
				return table;
			}
		}

		/// <summary>Parsed parent row</summary>
		public HtmlTableRow Row
		{
			get
			{
				return row;
			}
		}

		/// <summary>Parsed table cell</summary>
		public HtmlTableCell Cell
		{
			get
			{
				return cell;
			}
		}
	}

	/// <summary>Arguments of the AfterParseTableCellTag event</summary> 
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class ParseTableCellTagEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the full path from table to row to cell to tag, so a handler can place a tag
		/// inside nested tables without walking the tree.
		/// </summary>
		HtmlTable table;
		HtmlTableRow row;
		HtmlTableCell cell;
		HtmlTag tag;

		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.ParseTableCellTagEventArgs"></see> class.</summary>
		/// <param name="table">Parsed parent table</param>
		/// <param name="row">Parsed parent row</param>
		/// <param name="cell">Parsed parent cell</param>
		/// <param name="tag">Parsed tag</param>
		public ParseTableCellTagEventArgs(HtmlTable table, HtmlTableRow row, HtmlTableCell cell, HtmlTag tag)
		{
			// Values are stored as given. Any of them may be null if the caller passes null.
			this.table = table;
			this.row = row;
			this.cell = cell;
			this.tag = tag;
		}

		/// <summary>Parsed parent table</summary>
		public HtmlTable Table
		{
			get
			{
				return table;
			}
		}

		/// <summary>Parsed parent row</summary>
		public HtmlTableRow Row
		{
			get
			{
				return row;
			}
		}

		/// <summary>Parsed parent table cell</summary>
		public HtmlTableCell Cell
		{
			get
			{
				return cell;
			}
		}
		
		/// <summary>Parsed tag contained in table cell</summary>
		public HtmlTag Tag
		{
			get
			{
				return tag;
			}
		}
	}
}
