using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Reflection;
using System.Threading;

namespace PelsaLio.InetSuite {
	/// <summary>
	/// The main HTML processing component. This component finds all blocks within the HTML document.
	/// </summary>
	[ToolboxBitmap(typeof(HtmlParser), "Resources.HtmlParser.bmp")]
	public class HtmlParser: Component {

		/// <summary>
		/// Each object is a key into Component.Events and is matched by identity, so every event
		/// needs its own instance.
		/// </summary>
		private static readonly Object parseAttribute = new Object();
		private static readonly Object parseTag = new Object();
		private static readonly Object parseForm = new Object();
		private static readonly Object parseFormControl = new Object();
		private static readonly Object parseLink = new Object();
		private static readonly Object parseImage = new Object();
		private static readonly Object parseFrame = new Object();
		private static readonly Object parseTable = new Object();
		private static readonly Object parseTableRow = new Object();
		private static readonly Object parseTableCell = new Object();
		private static readonly Object parseTableCellTag = new Object();
		private static readonly Object parseMetaTag = new Object();

		//variables
		private HtmlTagList tags;

		private HtmlFormList forms;

		private HtmlLinkList links;

		private HtmlImageList images;

		private HtmlFrameList frames;

		private HtmlTableList tables;

		private HtmlMetaTagList metaTags;

		private String keywords;

		private String description;

		private String author;

		private String title;

		private ParseMethod parseMethod;

		private Boolean includeClosingTags;

		// special tags (tags without closing tag)
		private Hashtable nonClosingTags;

		internal Stack tableStack;

		internal HtmlLink currentLink;

		private HtmlTitleStatus titleStatus;

		//demo stuff
		internal static Boolean IsDemo = false;

		private System.Threading.Timer timer;

		private bool isTimerExpired = false;

		private bool isUnderUI = false;

		/// <summary>
		/// Creates a new instance of the <b>HtmlParser</b> class.
		/// </summary>
		public HtmlParser(): base() {

			string version = (Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";
			string sUI = String.Format(
				"System.Windows.Forms, Version={0}, Culture=neutral, PublicKeyToken=b77a5c561934e089", version);
			string sSystemInformation = "System.Windows.Forms.SystemInformation";
			const string sUserInteractive = "UserInteractive";

			// Windows Forms is loaded by name at run time, so the component reads UserInteractive
			// without a compile-time reference. Assembly.Load throws if the assembly cannot be
			// found.
			Assembly ui = Assembly.Load(sUI);
			isUnderUI = (Boolean)ui.GetType(sSystemInformation).
				InvokeMember(sUserInteractive, BindingFlags.Public 
				| BindingFlags.Static | BindingFlags.GetProperty, null, null, null);

			if (!isUnderUI) {
				const int period = 30 * 60 * 1000; //30 min
				timer = new System.Threading.Timer(new TimerCallback(TimerCallback), null, period, period);
			}

			isTimerExpired = false;
			this.Init();
		}

		private void Init() {

			this.tags = new HtmlTagList();
			this.forms = new HtmlFormList();
			this.links = new HtmlLinkList();
			this.images = new HtmlImageList();
			this.frames = new HtmlFrameList();
			this.tables = new HtmlTableList();
			this.metaTags = new HtmlMetaTagList();
			this.tableStack = new Stack();
			this.nonClosingTags = new Hashtable();
			this.GetNonClosingTags(this.nonClosingTags);
			// This must stay equal to the DefaultValue attribute on ParseMethod, or the designer
			// serializes the default value.
			this.parseMethod = ParseMethod.TagsOnly;
			this.includeClosingTags = false;
		}

		private HtmlAttribute CreateAttribute(HtmlTag tag, String name, String theValue, int innerTextPos) {
			HtmlAttribute theAttribute = new HtmlAttribute(name, theValue, tag, innerTextPos);
			tag.Attributes.AddAttribute(theAttribute);
			this.OnParseAttribute(new ParseAttributeEventArgs(tag, theAttribute));
			return theAttribute;
		}

		/// <summary>
		/// Fills the list of lexems whose content is skipped while parsing.
		/// </summary>
		protected virtual void GetSkipLexems(TagLexemChecker skipLexems) {
			skipLexems.AddLexem("<!--", "-->");
		}

		private bool NeedParseTags() {
			return ((this.ParseMethod == ParseMethod.All) || (this.ParseMethod == ParseMethod.TagsOnly));
		}

		private bool NeedParseText() {

			// Text is collected inside a title and inside a link even under TagsOnly, so Title and
			// link text are filled in every mode.
			return ((this.titleStatus == HtmlTitleStatus.EnterTitle)
				|| ((this.ParseMethod == ParseMethod.All) || (this.ParseMethod == ParseMethod.TextOnly))
				|| (currentLink != null));
		}

		private bool AddTableCellTag(HtmlTag tag) {
			// A tag goes into a cell only when the innermost open table already has a last row
			// that has a last cell.
			bool isStarted = ((this.tableStack.Count != 0)
				&& (((HtmlTable)this.tableStack.Peek()).Rows.Last != null)
				&& ((HtmlTableRow)((HtmlTable)this.tableStack.Peek()).Rows.Last).Cells.Last != null);

			if (isStarted) {
				((HtmlTableCell)((HtmlTableRow)((HtmlTable)this.tableStack.Peek()).Rows.Last).Cells.Last).Tags.Add(tag);
			}

			return isStarted;
		}

		private bool IsNonClosingTag(String tagName) {

			int tagNameLength = tagName.Length;
			// An empty lexem counts as non-closing, so it is never pushed.
			if (0 == tagNameLength) {
				return true;
			}

			// The tag name is the leading run of ordinary characters. For "img src=x" the loop
			// stops at the space with 6 characters left, giving Substring(0, 3) = "img".
			int pos;
			for (pos = 0;
				((tagNameLength > 0) && (GetTypeFromSymbol(tagName[pos]) == SymbolType.DontCare));
				pos++, tagNameLength--);

			String newTagName = tagName.Substring(0, tagName.Length - tagNameLength);
			newTagName = newTagName.ToLower(CultureInfo.InvariantCulture);

			return this.nonClosingTags.ContainsKey(newTagName);
		}

		private String RemoveBadChars(String text) {
			return text.Replace("\r", "").Replace("\n", "").Replace("\t", "");
		}

		/// <summary>
		/// Only quotes, '=', and space, tab, CR and LF are special. Every other character,
		/// including '&lt;' and '/', counts as part of a name or value.
		/// </summary>
		private SymbolType GetTypeFromSymbol(char key) {
			switch (key) {
			case '\'':
			case '"':
				return SymbolType.Quote;
			case '=':
				return SymbolType.Delimiter;
			case ' ':
			case '\t':
			case '\n':
			case '\r':
				return SymbolType.WhiteSpace;
			default:
				return SymbolType.DontCare;
			}
		}

		private void ProcessValue(char key, ref String theValue, ref Boolean isValue) {

			// The first character after the flag is cleared replaces the old buffer, so a previous
			// name or value never leaks into the next one.
			if (!isValue) {
				isValue = true;
				theValue = String.Empty;
			}

			theValue = theValue + key.ToString();
		}

		private void InternalParseTag(HtmlTag tag, String lexem, int lexemPos) {

			HtmlTable theTable = (this.tableStack.Count > 0) ? (HtmlTable)this.tableStack.Peek() : null;
			// The table is captured before the tag's own hooks run. The row and cell are read
			// again when the cell-tag event fires.
			bool addedToTableCell = (tag.CanAddTableCellTag()
				&& (theTable != null)
				&& (theTable.Rows.Last != null)
				&& ((HtmlTableRow)theTable.Rows.Last).Cells.Last != null);

			if (tag.CanAddTableCellTag()) {
				this.AddTableCellTag(tag);
			}

			tag.BeforeParseTag();
			this.DoParseTag(tag, lexem, lexemPos);

			OnParseTag(new ParseTagEventArgs(tag));

			tag.AfterParseTag();

			if (addedToTableCell) {
				OnParseTableCellTag(new ParseTableCellTagEventArgs(theTable,
					(HtmlTableRow)theTable.Rows.Last, (HtmlTableCell)((HtmlTableRow)theTable.Rows.Last).Cells.Last, tag));
			}
		}

		private void ExtractMetaTags() {

			HtmlTag tag = this.Tags.TagByName("title");
			// The title is taken only when the tag right after the first "title" tag is text.
			// Otherwise it keeps the empty string that Clear set.
			if ((tag != null) && (tag.NextTag != null) && tag.NextTag.IsText) {
				this.title = tag.NextTag.Text;
			}

			tag = this.MetaTags.TagByAttributeName("meta", "name", "author");
			// A missing meta tag sets this to null. If Parse returned early on empty input, it
			// stays at the empty string from Clear.
			this.author = (tag != null) ? tag.Attributes.AttributeValue("content") : null;

			tag = this.MetaTags.TagByAttributeName("meta", "name", "description");
			this.description = (tag != null) ? tag.Attributes.AttributeValue("content") : null;

			tag = this.MetaTags.TagByAttributeName("meta", "name", "keywords");
			this.keywords = (tag != null) ? tag.Attributes.AttributeValue("content") : null;
		}

		private void ProcessTitleStatus(String name) {

			String tmpName = name.ToLower(CultureInfo.InvariantCulture);

			// The title is tracked only after "head" has been seen. A title with no preceding head
			// yields no title text unless ParseMethod already collects text.
			if ((this.titleStatus == HtmlTitleStatus.None) && tmpName.Equals("head")) {
				this.titleStatus = HtmlTitleStatus.EnterHead;
			} else if ((this.titleStatus == HtmlTitleStatus.EnterHead) && tmpName.Equals("title")) {
				this.titleStatus = HtmlTitleStatus.EnterTitle;
			} else if ((this.titleStatus == HtmlTitleStatus.EnterTitle) && tmpName.Equals("title")) {
				this.titleStatus = HtmlTitleStatus.TitleParsed;
			}
		}

		/// <summary>
		/// Adds the tag to the controls of the nearest enclosing form.
		/// </summary>
		protected internal void AddToControls(HtmlTag tag, HtmlTag owner) {
			// This walks up the owner chain to the nearest form. If there is no form above the
			// tag, it is added nowhere and no event fires.
			if (owner is HtmlForm) {
				((HtmlForm)owner).Controls.Add(tag);
				OnParseFormControl(new ParseFormControlEventArgs((HtmlForm)owner, tag));
			} else if (owner != null) {
				this.AddToControls(tag, owner.Owner);
			}
		}

		/// <summary>
		/// Clears all HTML lists and properties.
		/// </summary>
		public void Clear() {
			this.tags.Clear();
			this.forms.Clear();
			this.links.Clear();
			this.images.Clear();
			this.tables.Clear();
			this.frames.Clear();
			this.metaTags.Clear();
			this.title = String.Empty;
			this.author = String.Empty;
			this.description = String.Empty;
			this.keywords = String.Empty;
		}

		/// <summary>
		/// Parses the HTML document.
		/// </summary>
		public void Parse(String html) {

			CheckDemo();

			this.Clear();
			// Null is treated as empty input. Clear has already run, so an empty call still wipes
			// the previous results.
			int length = (html == null)? 0: html.Length;
			if (length == 0) {
				return;
			}
			long counter = -1;
			int charCounter = 0;
			int lexemPos = 0;
			bool insideTag = false;
			bool insideClosingTag = false;
			bool insideAttributes = false;
			String lexem = "";
			String theText = "";

			titleStatus = HtmlTitleStatus.None;
			currentLink = null;

			Stack theStack = new Stack();
			TagLexemChecker skipLexems = new TagLexemChecker();
			GetSkipLexems(skipLexems);

			while (length > 0) {
				// counter starts at -1 and is incremented before use, so the first index read is
				// 0. length counts the characters still left to read.
				counter++;
				// Each character is lowercased before it reaches the skip checker, so skip lexems
				// match case-insensitively, and lexems added in GetSkipLexems must be lowercase or
				// they never match. The checker keeps its state across calls, one character at a
				// time.
				TagLexemChecker.CheckLexemResult theResult = skipLexems.CheckLexems(html[(int)counter].ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture)[0]);

				//if text is a comment skip it
				if (theResult == TagLexemChecker.CheckLexemResult.EnterTag) {

					// EnterTag arrives on the last character of a start lexem. For "<!--" the '<'
					// has already reset lexem, so appending this character gives "!--". While
					// insideClosingTag is true, the switch below is skipped, so nothing inside the
					// skipped block becomes tags or text.
					if (!insideClosingTag) {

						lexem = lexem + html[(int)counter].ToString();
						insideClosingTag = true;

						// The skipped block becomes a tag whatever ParseMethod is. It is never
						// pushed, so it never owns later tags.
						HtmlTag newTag = this.CreateTag(lexem,
							((theStack.Count > 0) ? (HtmlTag)theStack.Peek() : null),
							(int)counter - charCounter,
							lexemPos - charCounter + 2);

						insideTag = false;
						insideAttributes = false;

					}
				} else if (theResult == TagLexemChecker.CheckLexemResult.LeaveTag) {

					// The character that completes the end lexem still goes through the switch
					// below. Because insideTag was cleared at EnterTag, the closing '>' is ignored
					// there.
					insideClosingTag = false;

					//generate event ParseClosingTag
					if (this.IncludeClosingTags) {

						HtmlTag theOwner = null;
						if (theStack.Count > 0) {
							theOwner = ((HtmlTag)theStack.Peek()).Owner;
						}

						HtmlTag newTag = this.CreateTagByName(lexem, String.Empty, theOwner,
							(int)(counter) - charCounter - skipLexems.EndLexems(skipLexems.CheckedLexem).lexem.Length + 1);

						newTag.isClosingTag = true;

						OnParseTag(new ParseTagEventArgs(newTag));
					}
				}

				if (!insideClosingTag) {

					//looking for tag chars
					switch (html[(int)counter]) {
					case '<':
						if (!insideTag) {
							lexem = "";
							lexemPos = (int)counter;
							insideTag = true;
							// Pending text is flushed at the start of each tag. Its position is
							// its first character: "abc" before a '<' at 10 gives 10 - 3 = 7.
							if (this.NeedParseText() && (theText.Length > 0)) {
								this.CreateText(theText,
									(theStack.Count > 0) ? (HtmlTag)theStack.Peek() : null,
									(int)(counter) - charCounter - theText.Length);
								theText = String.Empty;
							}
						}
						break;

					case '>':
						if (insideTag) {

							// insideAttributes is set only by the '/' right after '<', so this
							// branch handles closing tags such as "</td>".
							if (insideAttributes) {

								HtmlTag theOwner = null;

								//if this is closing tag, remove it from the stack

								if (theStack.Count > 0) {
									theOwner = ((HtmlTag)theStack.Peek()).Owner;

									// The stack is popped only when its top has the same name,
									// ignoring case. A closing tag that does not match the
									// innermost open tag leaves both stacks unchanged.
									if (((HtmlTag)theStack.Peek()).Name.ToLower(CultureInfo.InvariantCulture) == lexem.ToLower(CultureInfo.InvariantCulture)) {
										theStack.Pop();

										// tableStack is popped only together with a matching
										// "table" entry on the tag stack.
										if (tableStack.Count > 0 && lexem.ToLower(CultureInfo.InvariantCulture).Equals("table")) {
											this.tableStack.Pop();
										}
									}
								}

								// Any "</a>" ends link tracking, even when it did not match the
								// stack top.
								if (lexem.ToLower(CultureInfo.InvariantCulture).Equals("a")) {
									currentLink = null;
								}

								if (this.IncludeClosingTags) {
									HtmlTag newTag = this.CreateTagByName(lexem, String.Empty, theOwner,
										(int)(counter) - charCounter - lexem.Length - 2);

									newTag.isClosingTag = true;

									OnParseTag(new ParseTagEventArgs(newTag));
								}

							} else {

								if (this.NeedParseTags()) {

									// innerTextPos is the index of '>' here. CreateTag adds 1, so
									// the tag records the first character after it.
									HtmlTag newTag = this.CreateTag(lexem,
										((theStack.Count > 0) ? (HtmlTag)theStack.Peek() : null),
										(int)counter - charCounter,
										lexemPos - charCounter + 2);

									//if this is a short tag or it belongs to non closing tag, do not put it to the stack,
									//thus it will not be used as a parent in any actions
									if (html[(int)counter - 1].Equals('/') || IsNonClosingTag(lexem)) {
										
										// A self-closed or non-closing "a" has no content, so link
										// tracking ends at once.
										if ((newTag != null) && (newTag.Name.ToLower(CultureInfo.InvariantCulture).Equals("a"))) {
											currentLink = null;
										}
										
									} else if (newTag != null) {
										theStack.Push(newTag);
									}
								}
							}

							// This runs for opening and closing tags alike. The closing "</title>"
							// has lexem "title", which moves the state from EnterTitle to
							// TitleParsed.
							this.ProcessTitleStatus(lexem);

							insideTag = false;
							insideAttributes = false;
							lexem = String.Empty;
							// lexemPos is reset to the '>' so that a later text offset never
							// refers to the previous tag.
							lexemPos = (int)counter;

						}

						break;
					case '/':
						if (insideTag) {
							// A '/' right after '<' marks a closing tag and is left out of lexem.
							// A '/' right before '>' is also dropped, and the '>' branch detects
							// it through html[counter - 1]. Any other '/' stays in lexem. The
							// length check keeps counter + 1 inside the string.
							if (html[(int)counter - 1].Equals('<')) {
								//closing tag
								insideAttributes = true;
							} else if ((length - 1 > 0) && !html[(int)counter + 1].Equals('>')) {
								lexem = lexem + html[(int)counter].ToString();
							}
						} else if (NeedParseText()) {
							theText = theText + html[(int)counter].ToString();
						}
						break;
					default:
						if (insideTag) {
							lexem = lexem + html[(int)counter].ToString();
						} else if (NeedParseText()) {
							theText = theText + html[(int)counter].ToString();
						}
						break;
					}
				}

				length--;
			}

			// Text after the last '>' is never turned into a text tag. Metadata is read only after
			// every tag has been linked.
			this.ExtractMetaTags();
		}

		/// <summary>
		/// Parses HTML document which is presented with a list of strings. This method is equvivalent for Parse(String html).
		/// </summary>
		/// <param name="html">A list of html strings.</param>
		public void Parse(IList html) {
			this.Parse(StringUtils.GetStringsAsString(html));
		}

		/// <summary>
		/// Creates the new instance of the HtmlTag class. Override this method to create
		/// your own tags.
		/// </summary>
		/// <returns>Returns a new created instance of the HtmlTag class (or its descendant).</returns>
		protected virtual HtmlTag CreateText(String text, HtmlTag owner, int innerTextPos) {
			HtmlTag theTag = new HtmlTag(String.Empty, text, owner, this);
			this.AddTag(theTag);

			if (this.currentLink != null) {
				this.currentLink.Tags.Add(theTag);
			}

			theTag.innerTextPos = innerTextPos;

			bool addedToTableCell = this.AddTableCellTag(theTag);

			// isText is set before the event so that handlers can tell text from tags.
			theTag.isText = true;
			OnParseTag(new ParseTagEventArgs(theTag));

			if (addedToTableCell) {
				HtmlTable theTable = (HtmlTable)this.tableStack.Peek();
				OnParseTableCellTag(new ParseTableCellTagEventArgs(theTable,
					(HtmlTableRow)theTable.Rows.Last, (HtmlTableCell)((HtmlTableRow)theTable.Rows.Last).Cells.Last, theTag));
			}

			return theTag;
		}

		/// <summary>
		/// Creates the new instance of the HtmlTag class. Override this method to create
		/// your own tags.
		/// </summary>
		/// <returns>Returns a new created instance of the HtmlTag class (or its descendant).</returns>
		protected virtual HtmlTag CreateTag(String lexem, HtmlTag owner, int innerTextPos, int attribPos) {

			// get tag name
			int tagNameLength = lexem.Length;
			// An empty lexem, as in "<>", yields null. The callers check for null before they push
			// or read the tag.
			if (0 == tagNameLength) {
				return null;
			}

			int pos = 0;
			while ((tagNameLength > 0) && (GetTypeFromSymbol(lexem[pos]) == SymbolType.DontCare)) {
				pos++;
				tagNameLength--;
				attribPos++;
			}

			String tagName = lexem.Substring(0, lexem.Length - tagNameLength);
			// The attribute string keeps its leading whitespace. The tag text is the whole lexem
			// with CR, LF and tab removed.
			String attribString = lexem.Substring(lexem.Length - tagNameLength, tagNameLength);


			HtmlTag theTag = this.CreateTagByName(tagName, this.RemoveBadChars(lexem), owner, innerTextPos + 1);
			if (this.currentLink != null) {
				this.currentLink.Tags.Add(theTag);
			}
			this.InternalParseTag(theTag, attribString, attribPos);

			return theTag;
		}

		/// <summary>
		/// Fills the NonClosingTags hash table.
		/// </summary>
		protected virtual void GetNonClosingTags(Hashtable tags) {
			tags.Add("br", null);
			tags.Add("input", null);
			// Tags listed here never become owners of the tags that follow them. Keys must be
			// lowercase, because lookups are lowercased. Hashtable.Add throws on a duplicate key,
			// so overrides must not add these names again.
			tags.Add("select", null);
			tags.Add("textarea", null);
			tags.Add("frame", null);
			tags.Add("iframe", null);
			tags.Add("img", null);
			tags.Add("!doctype", null);
			tags.Add("link", null);
		}

		/// <summary>
		/// Creates the new instance of the HtmlTag class. Override this method to create
		/// your own tags.
		/// </summary>
		/// <returns>Returns a new created instance of the HtmlTag class (or its descendant).</returns>
		protected virtual HtmlTag CreateTagByName(String name, String text, HtmlTag owner, int innerTextPos) {

			String tmpName = name.ToLower(CultureInfo.InvariantCulture);
			HtmlTag newTag;

			if (tmpName.Equals("form")) {
				newTag = new HtmlForm(name, text, owner, this);
			} else if (tmpName.Equals("a")) {
				newTag = new HtmlLink(name, text, owner, this);
			} else if (tmpName.Equals("frame") || tmpName.Equals("iframe")) {
				newTag = new HtmlFrame(name, text, owner, this);
			} else if (tmpName.Equals("img")) {
				newTag = new HtmlImage(name, text, owner, this);
			} else if (tmpName.Equals("table")) {
				newTag = new HtmlTable(name, text, owner, this);
			} else if (tmpName.Equals("tr")) {
				newTag = new HtmlTableRow(name, text, owner, this);
			} else if (tmpName.Equals("td") || tmpName.Equals("th")) {
				newTag = new HtmlTableCell(name, text, owner, this);
			} else if (tmpName.Equals("meta")) {
				newTag = new HtmlMetaTag(name, text, owner, this);
			} else {
				newTag = new HtmlTag(name, text, owner, this);
			}

			this.AddTag(newTag);
			newTag.innerTextPos = innerTextPos;

			return newTag;
		}

		/// <summary>
		/// Parses the current tag.
		/// </summary>
		protected virtual void DoParseTag(HtmlTag tag, String lexem, int lexemPos) {

			// A "!DOCTYPE" declaration gets no attributes. The name is compared in upper case.
			if (tag.Name.ToUpper(CultureInfo.InvariantCulture).Equals("!DOCTYPE")) {
				//this is not valid tag, let's skip it
				return;
			}
			int tagLength = lexem.Length;

			if (0 == tagLength) {
				return;
			}

			int pos = 0;
			int equalPos = 0;
			int innerPos = 0;
			bool nameVisited = false;
			bool valueVisited = false;
			bool insideValue = false;
			bool nameVisitedNoValueYet = false;
			bool addAttributeOnWhiteSpace = false;
			char quoteChar = (char)0;
			String theName = "";
			String theValue = "";

			while (tagLength > 0) {

				// This is a small state machine. A name collects unquoted characters, '=' makes
				// the name wait for a value, and a quote opens a value that only the same quote
				// closes. Whitespace after an unquoted value ends that value.
				switch (GetTypeFromSymbol(lexem[pos])) {
				case SymbolType.WhiteSpace:

					if (insideValue) {

						//if the value starts from whitespaces, we must save the innerPos
						if (!valueVisited) {
							innerPos = pos;
						}

						this.ProcessValue(lexem[pos], ref theValue, ref valueVisited);
					} else if (valueVisited) {
						this.CreateAttribute(tag, theName, theValue, lexemPos + innerPos - equalPos - 1);
						nameVisited = false;
						nameVisitedNoValueYet = false;
						valueVisited = false;
						insideValue = false;
					} else if (nameVisited) {
						// A name followed by whitespace becomes a valueless attribute once another
						// name character arrives. An '=' or a quote cancels that.
						addAttributeOnWhiteSpace = true;
					}

					break;

				case SymbolType.DontCare:
					if (addAttributeOnWhiteSpace) {
						this.CreateAttribute(tag, theName, String.Empty, 0);
						nameVisited = false;
						nameVisitedNoValueYet = false;
						valueVisited = false;
						insideValue = false;
						this.ProcessValue(lexem[pos], ref theName, ref nameVisited);
					} else if (nameVisitedNoValueYet) {
						//just save the innerPos
						if (!valueVisited) {
							innerPos = pos;
						}

						this.ProcessValue(lexem[pos], ref theValue, ref valueVisited);
					} else if (valueVisited) {
						this.CreateAttribute(tag, theName, theValue, lexemPos + innerPos - equalPos - 1);
						nameVisited = false;
						nameVisitedNoValueYet = false;
						valueVisited = false;
						insideValue = false;
						this.ProcessValue(lexem[pos], ref theName, ref nameVisited);
					} else {
						this.ProcessValue(lexem[pos], ref theName, ref nameVisited);
					}

					addAttributeOnWhiteSpace = false;
					break;

				case SymbolType.Delimiter:
					if (insideValue) {
						//just save the innerPos
						if (!valueVisited) {
							innerPos = pos;
						}

						this.ProcessValue(lexem[pos], ref theValue, ref valueVisited);
					} else if (valueVisited) {
						// Once an unquoted value has started, '=' belongs to the value. For
						// example, a=b=c gives the value "b=c".
						this.ProcessValue(lexem[pos], ref theValue, ref valueVisited);
					} else {
						// An '=' with no name before it leaves nameVisitedNoValueYet false, so no
						// value is collected.
						nameVisitedNoValueYet = nameVisited;
						nameVisited = false;
						valueVisited = false;
					}
					addAttributeOnWhiteSpace = false;
					break;

				case SymbolType.Quote:
					if (nameVisitedNoValueYet) {
						if (insideValue) {
							//if this is a different quote char, just save it, not save inner pos
							if (!quoteChar.Equals(lexem[pos])) {
								//just save the innerPos
								if (!valueVisited) {
									innerPos = pos;
								}

								this.ProcessValue(lexem[pos], ref theValue, ref valueVisited);
							} else {
								//if there is no valueVisited, we have such value as ""
								if (!valueVisited) {
									// An empty quoted value creates its attribute at once, with
									// position 0.
									this.CreateAttribute(tag, theName, String.Empty, 0);
								}
								// valueVisited stays true after the closing quote. The attribute
								// is created at the next whitespace, the next name character, or
								// the end of the lexem.
								insideValue = false;
								nameVisitedNoValueYet = false;
							}
						} else {
							quoteChar = lexem[pos];
							insideValue = true;
						}
					} else {
						// A quote that does not follow '=' discards any partly read name.
						nameVisited = false;
						nameVisitedNoValueYet = false;
						valueVisited = false;
						insideValue = false;
					}
					addAttributeOnWhiteSpace = false;
					break;
				}

				pos++;
				tagLength--;
			}

			// Whatever is still pending at the end of the lexem is added: a value, or a bare name
			// with an empty value and position 0.
			if (valueVisited) {
				this.CreateAttribute(tag, theName, theValue, lexemPos + innerPos - equalPos - 1);
			} else if (nameVisited) {
				this.CreateAttribute(tag, theName, String.Empty, 0);
			}
		}

		/// <summary>
		/// Adds the created instance of the HtmlTag to the tag list.
		/// </summary>
		protected void AddTag(HtmlTag tag) {
			if (this.tags.Count > 0) {
				// Each tag is linked to the one before it, so Tags forms a chain in document
				// order. ExtractMetaTags relies on that chain for the title.
				this.tags[this.tags.Count - 1].nextTag = tag;
			}
			this.tags.Add(tag);
		}

		/// <summary>
		/// Fires the ParseTag event.
		/// </summary>
		protected internal virtual void OnParseTag(ParseTagEventArgs e) {
			// The handler is null when nothing is subscribed.
			ParseTagEventHandler handler = (ParseTagEventHandler)this.Events[parseTag];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseAttribute event.
		/// </summary>
		protected internal virtual void OnParseAttribute(ParseAttributeEventArgs e) {
			ParseAttributeEventHandler handler = (ParseAttributeEventHandler)this.Events[parseAttribute];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseForm event.
		/// </summary>
		protected internal virtual void OnParseForm(ParseFormEventArgs e) {
			ParseFormEventHandler handler = (ParseFormEventHandler)this.Events[parseForm];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseLink event.
		/// </summary>
		protected internal virtual void OnParseLink(ParseLinkEventArgs e) {
			ParseLinkEventHandler handler = (ParseLinkEventHandler)this.Events[parseLink];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseFrame event.
		/// </summary>
		protected internal virtual void OnParseFrame(ParseFrameEventArgs e) {
			ParseFrameEventHandler handler = (ParseFrameEventHandler)this.Events[parseFrame];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseImage event.
		/// </summary>
		protected internal virtual void OnParseImage(ParseImageEventArgs e) {
			ParseImageEventHandler handler = (ParseImageEventHandler)this.Events[parseImage];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the ParseFormControl event.
		/// </summary>
		protected internal virtual void OnParseFormControl(ParseFormControlEventArgs e) {
			ParseFormControlEventHandler handler = (ParseFormControlEventHandler)this.Events[parseFormControl];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the OnParseTable event.
		/// </summary>
		protected internal virtual void OnParseTable(ParseTableEventArgs e) {
			ParseTableEventHandler handler = (ParseTableEventHandler)this.Events[parseTable];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the OnParseTableRow event.
		/// </summary>
		protected internal virtual void OnParseTableRow(ParseTableRowEventArgs e) {
			ParseTableRowEventHandler handler = (ParseTableRowEventHandler)this.Events[parseTableRow];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the OnParseTableCell event.
		/// </summary>
		protected internal virtual void OnParseTableCell(ParseTableCellEventArgs e) {
			ParseTableCellEventHandler handler = (ParseTableCellEventHandler)this.Events[parseTableCell];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the OnParseTableCellTag event.
		/// </summary>
		protected internal virtual void OnParseTableCellTag(ParseTableCellTagEventArgs e) {
			ParseTableCellTagEventHandler handler = (ParseTableCellTagEventHandler)this.Events[parseTableCellTag];

			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Fires the OnParseMetaTag event.
		/// </summary>
		protected internal virtual void OnParseMetaTag(ParseMetaTagEventArgs e) {
			ParseMetaTagEventHandler handler = (ParseMetaTagEventHandler)this.Events[parseMetaTag];

			if (handler != null) {
				handler(this, e);
			}
		}

		private void CheckDemo() {
		}



		private void TimerCallback(object state) {
			isTimerExpired = true;
			if (timer != null) {
				timer.Dispose();
			}
		}
		
		/// <summary>
		/// Gets the collection of HTML tags within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlTagList Tags {
			get {
				return this.tags;
			}
		}

		/// <summary>
		/// Gets the collection of HTML forms within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlFormList Forms {
			get {
				return this.forms;
			}
		}

		/// <summary>
		/// Gets the collection of HTML links within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlLinkList Links {
			get {
				return this.links;
			}
		}

		/// <summary>
		/// Gets the collection of HTML images within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlImageList Images {
			get {
				return this.images;
			}
		}

		/// <summary>
		/// Gets the collection of HTML tables within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlTableList Tables {
			get {
				return this.tables;
			}
		}

		/// <summary>
		/// Gets the collection of IFrames within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlFrameList Frames {
			get {
				return this.frames;
			}
		}

		/// <summary>
		/// Gets the collection of META tags within a parsed document.
		/// </summary>
		[Browsable(false)]
		public HtmlMetaTagList MetaTags {
			get {
				return this.metaTags;
			}
		}

		/// <summary>
		/// Gets the title of the document.
		/// </summary>
		/// <returns>Returns the title of the document.</returns>
		[Browsable(false)]
		public String Title {
			get {
				return this.title;
			}
		}

		/// <summary>
		/// Gets the document author.
		/// </summary>
		/// <returns>Returns the document author.</returns>
		[Browsable(false)]
		public String Author {
			get {
				return this.author;
			}
		}

		/// <summary>
		/// Gets the document description.
		/// </summary>
		/// <returns>Returns the document description.</returns>
		[Browsable(false)]
		public String Description {
			get {
				return this.description;
			}
		}

		/// <summary>
		/// Gets the document keywords.
		/// </summary>
		/// <returns>Returns the document keywords.</returns>
		[Browsable(false)]
		public String Keywords {
			get {
				return this.keywords;
			}
		}

		/// <summary>
		/// Gets or sets the parsing method, which will be used for parsing
		/// the html document.
		/// </summary>
		[Description("Gets or sets the parsing method, which will be used for parsing the html document")]
		[DefaultValue(ParseMethod.TagsOnly)]
		public ParseMethod ParseMethod {
			get {
				return this.parseMethod;
			}
			set {
				this.parseMethod = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether a closing parsing event should be fired.
		/// </summary>
		[DefaultValue(false)]
		public Boolean IncludeClosingTags {
			get {
				return this.includeClosingTags;
			}
			set {
				this.includeClosingTags = value;
			}
		}

		/// <summary>
		/// Fires when a current tag element has been parsed.
		/// </summary>
		[Description("Occurs when the current tag element has been parsed")]
		public event ParseTagEventHandler ParseTag {
			add {
				this.Events.AddHandler(parseTag, value);
			}
			remove {
				this.Events.RemoveHandler(parseTag, value);
			}
		}

		/// <summary>
		/// Fires when a current attribute in a tag element has been parsed.
		/// </summary>
		[Description("Occurs when the current element attribute has been parsed")]
		public event ParseAttributeEventHandler ParseAttribute {
			add {
				this.Events.AddHandler(parseAttribute, value);
			}
			remove {
				this.Events.RemoveHandler(parseAttribute, value);
			}
		}

		/// <summary>
		/// Fires when a current form element has been parsed.
		/// </summary>
		[Description("Occurs when the current form element has been parsed")]
		public event ParseFormEventHandler ParseForm {
			add {
				this.Events.AddHandler(parseForm, value);
			}
			remove {
				this.Events.RemoveHandler(parseForm, value);
			}
		}

		/// <summary>
		/// Fires when a current link element has been parsed.
		/// </summary>
		[Description("Occurs when the current link element has been parsed")]
		public event ParseLinkEventHandler ParseLink {
			add {
				this.Events.AddHandler(parseLink, value);
			}
			remove {
				this.Events.RemoveHandler(parseLink, value);
			}
		}

		/// <summary>
		/// Fires when a current IFrame element has been parsed.
		/// </summary>
		[Description("Occurs when the current frame element has been parsed")]
		public event ParseFrameEventHandler ParseFrame {
			add {
				this.Events.AddHandler(parseFrame, value);
			}
			remove {
				this.Events.RemoveHandler(parseFrame, value);
			}
		}

		/// <summary>
		/// Fires when a current image element has been parsed.
		/// </summary>
		[Description("Occurs when the current image element has been parsed")]
		public event ParseImageEventHandler ParseImage {
			add {
				this.Events.AddHandler(parseImage, value);
			}
			remove {
				this.Events.RemoveHandler(parseImage, value);
			}
		}

		/// <summary>
		/// Fires when a current form control element has been parsed.
		/// </summary>
		[Description("Occurs when the current form control has been parsed")]
		public event ParseFormControlEventHandler ParseFormControl {
			add {
				this.Events.AddHandler(parseFormControl, value);
			}
			remove {
				this.Events.RemoveHandler(parseFormControl, value);
			}
		}

		/// <summary>
		/// Fires when a current table element has been parsed.
		/// </summary>
		public event ParseTableEventHandler ParseTable {
			add {
				this.Events.AddHandler(parseTable, value);
			}
			remove {
				this.Events.RemoveHandler(parseTable, value);
			}
		}

		/// <summary>
		/// Fires when a current table row element has been parsed.
		/// </summary>
		public event ParseTableRowEventHandler ParseTableRow {
			add {
				this.Events.AddHandler(parseTableRow, value);
			}
			remove {
				this.Events.RemoveHandler(parseTableRow, value);
			}
		}

		/// <summary>
		/// Fires when a current table cell element has been parsed.
		/// </summary>
		public event ParseTableCellEventHandler ParseTableCell {
			add {
				this.Events.AddHandler(parseTableCell, value);
			}
			remove {
				this.Events.RemoveHandler(parseTableCell, value);
			}
		}

		/// <summary>
		/// Fires when a current table cell tag element has been parsed.
		/// </summary>
		public event ParseTableCellTagEventHandler ParseTableCellTag {
			add {
				this.Events.AddHandler(parseTableCellTag, value);
			}
			remove {
				this.Events.RemoveHandler(parseTableCellTag, value);
			}
		}

		/// <summary>
		/// Fires when a current meta tag element has been parsed.
		/// </summary>
		public event ParseMetaTagEventHandler ParseMetaTag {
			add {
				this.Events.AddHandler(parseMetaTag, value);
			}
			remove {
				this.Events.RemoveHandler(parseMetaTag, value);
			}
		}
	}
}
