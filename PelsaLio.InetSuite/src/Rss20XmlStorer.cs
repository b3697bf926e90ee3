/*
 * Extends the 0.92 writer with RSS 2.0 fields. Each item gets author, comments, pubDate and guid,
 * and each channel gets category, generator and ttl, all appended after what the base classes
 * write. AddTextValue is overridden so that when Encoding is UseCData, descriptions go into CDATA
 * sections. In that mode an empty description is left out; otherwise the base handling applies.
 */
using System;
using System.Text;
using System.Xml;

namespace PelsaLio.InetSuite
{
	public class Rss20XmlStorer : Rss092XmlStorer
	{
		public Rss20XmlStorer(RssTextEncoding encoding)
			: base(encoding)
		{
		}

		public override void AddTextValue(XmlNode root, string name, string value)
		{
            if (RssTextEncoding.UseCData == Encoding)
            {
                // In CDATA mode, an empty value returns before any element is created, so no
                // description element appears.
                if (StringUtils.IsEmpty(value))
                {
                    return;
                }

                XmlNode itemNode = root.OwnerDocument.CreateElement(name);
                root.AppendChild(itemNode);
                // The value is stored as a CDATA section rather than as escaped text.
                XmlNode node = root.OwnerDocument.CreateCDataSection(value);
                itemNode.AppendChild(node);

                return;
            }

			// Any other encoding falls back to the plain text path.
			base.AddTextValue(root, name, value);
		}

		public override void VisitItem(RssItem item, XmlNode root)
		{
			base.VisitItem(item, root);

			XmlUtils.AddNodeValue(root, "author", item.Author);
			XmlUtils.AddNodeValue(root, "comments", item.Comments);
			XmlUtils.AddNodeValue(root, "pubDate", DateTimeToRssDate(item.PubDate));

			// No guid element is written without a value.
			if (!StringUtils.IsEmpty(item.Guid.Value))
			{
				XmlNode guidNode = root.OwnerDocument.CreateElement("guid");
				root.AppendChild(guidNode);
				XmlUtils.SetNodeText(guidNode, item.Guid.Value);

				// The attribute is written only for false, since RSS 2.0 treats a missing
				// isPermaLink as true.
				if (!item.Guid.IsPermaLink)
				{
					XmlUtils.SetAttributeValue(guidNode, "isPermaLink", "false");
				}
			}
		}

		public override void VisitChannel(RssChannel channel, XmlNode root)
		{
			base.VisitChannel(channel, root);

			// Written after base, so these follow cloud.
			XmlUtils.AddNodeValue(root, "category", channel.Category);
			XmlUtils.AddNodeValue(root, "generator", channel.Generator);
			XmlUtils.AddNodeValue(root, "ttl", IntToRssValue(channel.Ttl));
		}
	}
}
