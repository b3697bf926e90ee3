using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Utility class used to help work with XML.
	/// </summary>
	public sealed class XmlUtils
	{

		private XmlUtils()
		{
		}

		/// <summary>
		/// Gets the character set of XML data
		/// </summary>
		/// <param name="defaultCharSet">The default character set name.</param>
		/// <param name="xml">The list of strings containing XML.</param>
		/// <returns>The character set name.</returns>
		public static string GetXmlCharSet(IList xml, string defaultCharSet)
		{
			// An empty or missing declared encoding falls back to the caller's default, so the
			// result is only empty when the default itself is empty.
			string result = GetXmlCharSet(xml);
			if (!StringUtils.IsEmpty(result))
			{
				return result;
			}

			return defaultCharSet;
		}

		/// <summary>
		/// Gets the character set of XML data
		/// </summary>
		/// <param name="xml">The list of strings containing XML.</param>
		/// <returns>The character set name.</returns>
		public static string GetXmlCharSet(IList xml)
		{
			// A null list is treated like XML with no declaration, giving an empty result rather
			// than an exception.
			if (xml == null)
			{
				return String.Empty;
			}

			int index = -1;
			int endIndex = -1;

			// The declaration may span several lines; this finds the first line holding "<?xml"
			// and the first line at or after it holding "?>".
			for (int i = 0; i < xml.Count; i++)
			{
				string line = (string) xml[i];
     			
				if ((index < 0) && (line.IndexOf("<?xml") > -1))
				{
					index = i;
				}

				if ((index > -1) && (endIndex < 0) && (line.IndexOf("?>") > -1))
				{
					endIndex = i;
					break;
				}
			}

			string paramStr = String.Empty;

			if (index > -1)
			{
				// If "<?xml" is found but "?>" never is, endIndex stays -1 and this loop adds
				// nothing, so the result is empty.
				for (int i = index; i <= endIndex; i++)
				{
					// Lines are joined with a space so a line break between attributes still
					// separates the words.
					paramStr += xml[i]?.ToString() + " ";
				}
			}

			// Only the text between "<?" and "?>" is kept, so attributes after the declaration are
			// not searched.
			int pos = paramStr.IndexOf("<?");
			if (pos > -1)
			{
				paramStr = paramStr.Substring(pos + "<?".Length);
			}

			pos = paramStr.IndexOf("?>");
			if (pos > -1)
			{
				paramStr = paramStr.Substring(0, pos);
			}

			// Splitting on whitespace means "encoding = ..." with spaces around the equals sign is
			// not matched; only the form encoding="x" is found.
			string[] words = StringUtils.ExtractWords(paramStr, new char[]{'\r', '\n', '\t', ' '});

			foreach (string word in words)
			{
				pos = word.IndexOf ("encoding=");
				if (pos > - 1)
				{
					// Only double quotes are stripped; a value in single quotes is passed through
					// whatever ExtractQuotedString does with it.
					return StringUtils.ExtractQuotedString(word.Substring(pos + "encoding=".Length), '"');
				}
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets the XML node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified node name.</param> 
		/// <param name="nameSpace">The specified namespace.</param> 
		/// <returns>The XML node which is found in the children of the specified node.</returns> 
		public static XmlNode GetNodeByName(XmlNode root, string name, string nameSpace)
		{
			// Only direct children are searched, not the whole subtree, and the first match in
			// document order wins.
			if (root.ChildNodes == null)
			{
				return null;
			}

			foreach (XmlNode node in root.ChildNodes)
			{
				// Matching is by local name and exact namespace URI, so the prefix used in the
				// document does not matter.
				if ((node.LocalName == name) && (node.NamespaceURI == nameSpace))
				{
					return node;
				}
			}

			return null;
		}

		/// <summary> 
		/// Gets the XML node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified node name.</param> 
		/// <returns>The XML node which is found in the children of the specified node.</returns> 
		public static XmlNode GetNodeByName(XmlNode root, string name)
		{
			if (root.ChildNodes == null)
			{
				return null;
			}

			foreach (XmlNode node in root.ChildNodes)
			{
				// The namespace is ignored here, so the same local name in any namespace matches.
				if (node.LocalName == name)
				{
					return node;
				}
			}

			return null;
		}

		/// <summary> 
		/// Gets the XML node value, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <param name="nameSpace">The specified namespace.</param> 
		/// <returns>The XML node value.</returns> 
		public static string GetNodeValueByName(XmlNode root, string name, string nameSpace)
		{
			XmlNode childNode = GetNodeByName(root, name, nameSpace);
			if (childNode != null)
			{
				return GetNodeText(childNode);
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets the XML node value, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <returns>The XML node value.</returns> 
		public static string GetNodeValueByName(XmlNode root, string name)
		{
			XmlNode childNode = GetNodeByName(root, name);
			if (childNode != null)
			{
				return GetNodeText(childNode);
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets the XML node value, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <param name="nameSpace">The specified namespace.</param> 
		/// <returns>The XML node value.</returns> 
		public static string GetNodeXmlByName(XmlNode root, string name, string nameSpace)
		{
			XmlNode childNode = GetNodeByName(root, name, nameSpace);
			if (childNode != null)
			{
				return GetNodeXml(childNode);
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets the XML node value, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <returns>The XML node value.</returns> 
		public static string GetNodeXmlByName(XmlNode root, string name)
		{
			XmlNode childNode = GetNodeByName(root, name);
			if (childNode != null)
			{
				return GetNodeXml(childNode);
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets XML node values list, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <param name="nameSpace">The specified namespace.</param> 
		/// <returns>The string array of XML node values.</returns> 
		public static string[] GetNodeValueListByName(XmlNode root, string name, string nameSpace)
		{
			// Every matching direct child contributes its trimmed text, so the array may contain
			// empty strings for empty elements.
			if (root.ChildNodes == null)
			{
				return null;
			}

			StringCollectionEx values = new StringCollectionEx();

			foreach (XmlNode node in root.ChildNodes)
			{
				if ((node.LocalName == name) && (node.NamespaceURI == nameSpace))
				{
					values.Add(GetNodeText(node));
				}
			}

			return values.ToArray();
		}

		/// <summary> 
		/// Gets XML node values list, referring to the child node by the specified name. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The specified child node name.</param> 
		/// <returns>The string array of XML node values.</returns> 
		public static string[] GetNodeValueListByName(XmlNode root, string name)
		{
			if (root.ChildNodes == null)
			{
				return null;
			}

			StringCollectionEx values = new StringCollectionEx();

			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.LocalName == name)
				{
					values.Add(GetNodeText(node));
				}
			}

			return values.ToArray();
		}

		/// <summary> 
		/// Adds the XML node with the specified name and value to the root XML node children. 
		/// </summary> 
		/// <param name="root">The XML root node.</param> 
		/// <param name="name">The new node name.</param> 
		/// <param name="value">The new node value.</param> 
		public static void AddNodeValue(XmlNode root, string name, string value)
		{
			// An empty value adds no element at all, so a later read of this name returns an empty
			// string in either case.
			if (StringUtils.IsEmpty(value))
			{
				return;
			}

			XmlNode node = root.OwnerDocument.CreateElement(name);
			root.AppendChild(node);

			SetNodeText(node, value);
		}

		/// <summary>
		/// Gets the XML node inner text 
		/// </summary>
		/// <param name="node">The specified node, whose text will be retrieved.</param>
		/// <returns>The node inner text.</returns>
		public static string GetNodeText(XmlNode node)
		{
			// Inner text is trimmed, so leading and trailing whitespace in the element is not
			// preserved.
			if (!StringUtils.IsEmpty(node.InnerText))
			{
				return node.InnerText.Trim();
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the XML node inner XML 
		/// </summary>
		/// <param name="node">The specified node, whose text will be retrieved.</param>
		/// <returns>The node inner text.</returns>
		public static string GetNodeXml(XmlNode node)
		{
			if (!StringUtils.IsEmpty(node.InnerXml))
			{
				return node.InnerXml.Trim();
			}

			return string.Empty;
		}

		/// <summary>
		/// Sets the XML node inner text 
		/// </summary>
		/// <param name="node">The specified node, whose text will be set.</param>
		/// <param name="value">The node inner text, which will be set.</param>
		public static void SetNodeText(XmlNode node, string value)
		{
			if (StringUtils.IsEmpty(value))
			{
				return;
			}

			// The text node is appended, not replacing existing children, so calling this twice
			// concatenates the values.
			XmlNode textNode = node.OwnerDocument.CreateTextNode(value);
			node.AppendChild(textNode);
		}

		/// <summary> 
		/// Gets the XML node attribute value by specified attribute name. 
		/// </summary> 
		/// <param name="node">The XML node.</param> 
		/// <param name="name">The attribute name.</param> 
		/// <returns>The XML node attribute value.</returns> 
		public static string GetAttributeValue(XmlNode node, string name)
		{
			foreach (XmlAttribute attribute in node.Attributes)
			{
				// Comparison is against the qualified name, including any prefix.
				if (attribute.Name == name)
				{
					return StringUtils.IsEmpty(attribute.Value) ? string.Empty : attribute.Value;
				}
			}

			return string.Empty;
		}

		/// <summary> 
		/// Sets the XML node attribute value by specified attribute name. 
		/// </summary> 
		/// <param name="node">The XML node.</param> 
		/// <param name="name">The attribute name.</param> 
		/// <param name="value">The XML node attribute value.</param> 
		public static void SetAttributeValue(XmlNode node, string name, string value)
		{
			for (int i = 0; i < node.Attributes.Count; i++)
			{
				XmlAttribute attribute = node.Attributes[i];
				if (attribute.Name == name)
				{
					// An empty value removes the attribute instead of writing an empty one; the
					// loop returns at once, so the index shift from RemoveAt does not matter.
					if (StringUtils.IsEmpty(value))
					{
						node.Attributes.RemoveAt(i);
					}
					else
					{
						attribute.Value = value;
					}

					return;
				}
			}

			if (!StringUtils.IsEmpty(value))
			{
				XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
				node.Attributes.Append(attrib);
				attrib.Value = value;
			}
		}

		/// <summary>
		/// Gets the XML attribute text by specified attribute name and value.
		/// </summary>
		/// <param name="name">The the name of the attribute.</param>
		/// <param name="value">The value of the attribute.</param>
		/// <returns>The attribute text</returns>
		public static string GetAttributeText(string name, string value)
		{
			// An empty value yields no text at all, so callers can concatenate attributes without
			// emitting empty ones.
			if (!StringUtils.IsEmpty(value))
			{
				return name + "=\"" + value + "\"";
			}

			return string.Empty;
		}

	}
}
