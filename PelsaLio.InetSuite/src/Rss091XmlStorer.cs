/*
 * Writes RSS 0.91 channel data into an XmlNode tree, one child element per field, mostly through
 * XmlUtils.AddNodeValue. VisitChannel writes the scalar channel fields first. It then creates
 * image and textInput elements only for parts that are not empty, and hands each new element and
 * this storer to that part's Save. VisitItems does the same with one item element per list entry.
 * Descriptions go through the virtual AddTextValue so subclasses can change how text is written,
 * and the encoding passed to the constructor is exposed read-only for them through Encoding.
 */
using System.Text;
using System.Xml;

namespace PelsaLio.InetSuite
{
	public class Rss091XmlStorer : RssXmlPersister
	{
		/// <summary>
		/// Set once in the constructor and never reassigned here; only read through Encoding.
		/// </summary>
		RssTextEncoding encoding;

		public Rss091XmlStorer(RssTextEncoding encoding)
		{
			this.encoding = encoding;
		}

		/// <summary>
		/// Hook for description text; this version writes plain text the same way as the other
		/// fields, and Rss20XmlStorer overrides it.
		/// </summary>
		public virtual void AddTextValue(XmlNode root, string name, string value)
		{
			XmlUtils.AddNodeValue(root, name, value);
		}

		#region RssPersister members

		/// <summary>
		/// Root is the item element made by VisitItems, so children come out as title, link,
		/// description.
		/// </summary>
		public override void VisitItem(RssItem item, XmlNode root)
		{
			XmlUtils.AddNodeValue(root, "title", item.Title);
			XmlUtils.AddNodeValue(root, "link", item.Link);
			AddTextValue(root, "description", item.Description);
		}

		public override void VisitItems(RssItemList itemList, XmlNode root)
		{
			// Each entry gets its own new element, appended in list order before Save runs, so the
			// output keeps the list's order; an empty list adds nothing.
			foreach (RssItem item in itemList)
			{
				// CreateElement lives on XmlDocument, so root must belong to a document; an
				// XmlDocument passed as root has a null OwnerDocument.
				XmlNode itemNode = root.OwnerDocument.CreateElement("item");
				root.AppendChild(itemNode);
				item.Save(this, itemNode);
			}
		}

		public override void VisitCloud(RssCloud cloud, XmlNode root)
		{
			//NOP
		}

		public override void VisitImage(RssImage image, XmlNode root)
		{
			XmlUtils.AddNodeValue(root, "url", image.Url);
			XmlUtils.AddNodeValue(root, "title", image.Title);
			XmlUtils.AddNodeValue(root, "link", image.Link);
			// Width and height are ints and pass through the inherited IntToRssValue before being
			// written as text.
			XmlUtils.AddNodeValue(root, "width", IntToRssValue(image.Width));
			XmlUtils.AddNodeValue(root, "height", IntToRssValue(image.Height));
			XmlUtils.AddNodeValue(root, "description", image.Description);
		}


		public override void VisitTextInput(RssTextInput textInput, XmlNode root)
		{
			XmlUtils.AddNodeValue(root, "title", textInput.Title);
			XmlUtils.AddNodeValue(root, "description", textInput.Description);
			XmlUtils.AddNodeValue(root, "name", textInput.Name);
			XmlUtils.AddNodeValue(root, "link", textInput.Link);
		}

		public override void VisitChannel(RssChannel channel, XmlNode root)
		{
			XmlUtils.AddNodeValue(root, "title", channel.Title);
			XmlUtils.AddNodeValue(root, "link", channel.Link);
			AddTextValue(root, "description", channel.Description);
			XmlUtils.AddNodeValue(root, "language", channel.Language);
			XmlUtils.AddNodeValue(root, "copyright", channel.Copyright);
			XmlUtils.AddNodeValue(root, "managingEditor", channel.ManagingEditor);
			XmlUtils.AddNodeValue(root, "webMaster", channel.WebMaster);
			// Both dates go through DateTimeToRssDate rather than being written with a default
			// DateTime format.
			XmlUtils.AddNodeValue(root, "pubDate", DateTimeToRssDate(channel.PubDate));
			XmlUtils.AddNodeValue(root, "lastBuildDate", DateTimeToRssDate(channel.LastBuildDate));
			XmlUtils.AddNodeValue(root, "docs", channel.Docs);
			XmlUtils.AddNodeValue(root, "rating", channel.Rating);
			XmlUtils.AddNodeValue(root, "skipHours", IntToRssValue(channel.SkipHours));
			XmlUtils.AddNodeValue(root, "skipDays", IntToRssValue(channel.SkipDays));

			// An empty image produces no image element at all, not an empty one.
			if (!channel.Image.IsEmpty)
			{
				XmlNode imageNode = root.OwnerDocument.CreateElement("image");
				root.AppendChild(imageNode);
				// Appended after all scalar fields, so image follows skipDays, and textInput
				// follows image.
				channel.Image.Save(this, imageNode);
			}

			if (!channel.TextInput.IsEmpty)
			{
				XmlNode textInputNode = root.OwnerDocument.CreateElement("textInput");
				root.AppendChild(textInputNode);
				channel.TextInput.Save(this, textInputNode);
			}
		}

		#endregion

		#region Properties

		public RssTextEncoding Encoding
		{
			get { return encoding; }
		}

		#endregion

	}
}
