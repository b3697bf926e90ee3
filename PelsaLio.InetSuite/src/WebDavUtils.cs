/*
 * Finds the first direct child of an XML node that matches both local name and namespace URI, and
 * reads its trimmed text, giving an empty string when no child matches.
 */
using System.Xml;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Utility class for WebDav Protocol.
	/// </summary>
	internal sealed class WebDavUtils
	{
		private WebDavUtils()
		{
		}

		public static XmlNode GetNodeByName(XmlNode root, string name, string nameSpace)
		{
			if (root.ChildNodes == null)
			{
				return null;
			}

			// Only immediate children are searched, not deeper descendants, and the first match in
			// document order wins.
			foreach (XmlNode node in root.ChildNodes)
			{
				if ((node.LocalName == name) && (node.NamespaceURI == nameSpace))
				{
					return node;
				}
			}
			return null;
		}

		public static string GetNodeValueByName(XmlNode root, string name, string nameSpace)
		{
			XmlNode node = GetNodeByName(root, name, nameSpace);
			if (node != null)
			{
				if (!StringUtils.IsEmpty(node.InnerText))
				{
					return node.InnerText.Trim();
				}
				return string.Empty;
			}
			return string.Empty;
		}
	}
}
