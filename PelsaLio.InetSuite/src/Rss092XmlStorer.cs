/*
 * Extends the 0.91 writer with RSS 0.92 output. VisitItem first writes the base fields, then adds
 * category, enclosure and source elements, each only when its text or its key attribute is
 * non-empty; text goes into the element and the rest into attributes. Cloud data becomes
 * attributes on a cloud element, which VisitChannel creates only for a non-empty cloud, after
 * everything the base writes.
 */
using System;
using System.Xml;

namespace PelsaLio.InetSuite
{
	public class Rss092XmlStorer : Rss091XmlStorer
	{
		public Rss092XmlStorer(RssTextEncoding encoding)
			: base(encoding)
		{
		}

		public override void VisitItem(RssItem item, XmlNode root)
		{
			base.VisitItem(item, root);

			// Either part is enough: a category with a domain but no text still yields a category
			// element with empty text and a domain attribute.
			if (!StringUtils.IsEmpty(item.Category.Value) || !StringUtils.IsEmpty(item.Category.Domain))
			{
				XmlNode categoryNode = root.OwnerDocument.CreateElement("category");
				root.AppendChild(categoryNode);

				XmlUtils.SetNodeText(categoryNode, item.Category.Value);
				XmlUtils.SetAttributeValue(categoryNode, "domain", item.Category.Domain);
			}

			// Like source, the element is written when either the text or the url is present, so
			// an enclosure with a url but empty text is kept.
			if (!StringUtils.IsEmpty(item.Enclosure.Value) || !StringUtils.IsEmpty(item.Enclosure.Url))
			{
				XmlNode enclosureNode = root.OwnerDocument.CreateElement("enclosure");
				root.AppendChild(enclosureNode);

				XmlUtils.SetNodeText(enclosureNode, item.Enclosure.Value);
				XmlUtils.SetAttributeValue(enclosureNode, "url", item.Enclosure.Url);
				// Length is formatted with ToString, unlike the ints elsewhere, which go through
				// IntToRssValue.
				XmlUtils.SetAttributeValue(enclosureNode, "length", item.Enclosure.Length.ToString());
				XmlUtils.SetAttributeValue(enclosureNode, "type", item.Enclosure.Type);
			}

			// As with category, a url alone is enough to write the source element.
			if (!StringUtils.IsEmpty(item.Source.Value) || !StringUtils.IsEmpty(item.Source.Url))
			{
				XmlNode sourceNode = root.OwnerDocument.CreateElement("source");
				root.AppendChild(sourceNode);

				XmlUtils.SetNodeText(sourceNode, item.Source.Value);
				XmlUtils.SetAttributeValue(sourceNode, "url", item.Source.Url);
			}
		}

		/// <summary>
		/// Root here is the cloud element made by VisitChannel; every field becomes an attribute
		/// and no child elements are added.
		/// </summary>
		public override void VisitCloud(RssCloud cloud, XmlNode root)
		{
			XmlUtils.SetAttributeValue(root, "domain", cloud.Domain);
			XmlUtils.SetAttributeValue(root, "port", IntToRssValue(cloud.Port));
			XmlUtils.SetAttributeValue(root, "path", cloud.Path);
			XmlUtils.SetAttributeValue(root, "registerProcedure", cloud.RegisterProcedure);
			XmlUtils.SetAttributeValue(root, "protocol", cloud.Protocol);
		}

		public override void VisitChannel(RssChannel channel, XmlNode root)
		{
			// Base runs first, so cloud comes after image and textInput.
			base.VisitChannel(channel, root);

			if (!channel.Cloud.IsEmpty)
			{
				XmlNode cloudNode = root.OwnerDocument.CreateElement("cloud");
				root.AppendChild(cloudNode);
				channel.Cloud.Save(this, cloudNode);
			}
		}
	}
}
