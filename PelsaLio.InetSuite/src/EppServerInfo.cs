using System;
using System.Xml;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Greeting info that the server returns
	/// </summary>
	public class EppServerInfo
	{
		/// <summary>
		/// Initializes a new instance of the EppServerInfo class
		/// </summary>
		public EppServerInfo()
		{
			// Strings start as empty and lists as null until Parse succeeds.
			Clear();
		}

		/// <summary>
		/// Parses the greeting
		/// </summary>
		public void Parse(XmlNode greeting)
		{
			// Resetting first keeps values from an earlier greeting out of this one. If a required
			// element is missing, the exception still leaves Id, Date and any other fields read
			// before it set.
			Clear();

			Id = XmlUtils.GetNodeValueByName(greeting, "svID");
			Date = XmlUtils.GetNodeValueByName(greeting, "svDate");

			XmlNode svcMenu = XmlUtils.GetNodeByName(greeting, "svcMenu");
			if (svcMenu == null)
			{
				throw new EppError(EppError.ResponseInvalid, EppError.ResponseInvalidCode);
			}
			Version = XmlUtils.GetNodeValueByName(svcMenu, "version");
			Languages = XmlUtils.GetNodeValueListByName(svcMenu, "lang");
			Objects = XmlUtils.GetNodeValueListByName(svcMenu, "objURI");
			XmlNode extensions = XmlUtils.GetNodeByName(svcMenu, "svcExtension");
			// svcExtension is optional, so Extensions stays null when it is absent. A missing
			// svcMenu, dcp or statement throws instead.
			if (extensions != null)
			{
				Extensions = XmlUtils.GetNodeValueListByName(extensions, "extURI");
			}

			XmlNode dscp = XmlUtils.GetNodeByName(greeting, "dcp");
			if (dscp == null)
			{
				throw new EppError(EppError.ResponseInvalid, EppError.ResponseInvalidCode);
			}
			Access = XmlUtils.GetNodeXmlByName(dscp, "access");
			XmlNode statement = XmlUtils.GetNodeByName(dscp, "statement");
			if (statement == null)
			{
				throw new EppError(EppError.ResponseInvalid, EppError.ResponseInvalidCode);
			}
			Purpose = XmlUtils.GetNodeXmlByName(statement, "purpose");
			Recipient = XmlUtils.GetNodeXmlByName(statement, "recipient");
			Retention = XmlUtils.GetNodeXmlByName(statement, "retention");
		}

		/// <summary>
		/// Resets to default
		/// </summary>
		public void Clear()
		{
			Id = "";
			Date = "";
			Version = "";
			// The lists reset to null rather than empty arrays, so callers must check for null.
			Languages = null;
			Objects = null;
			Extensions = null;
			Access = "";
			Purpose = "";
			Recipient = "";
			Retention = "";
		}
		
		/// <summary>
		/// Id of the EPP server
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Current server date
		/// </summary>
		public string Date { get; private set; }

		/// <summary>
		/// Supported protocol version
		/// </summary>
		public string Version { get; private set; }

		/// <summary>
		/// Supported languages
		/// </summary>
		public string[] Languages { get; private set; }

		/// <summary>
		/// Supported objects
		/// </summary>
		public string[] Objects { get; private set; }

		/// <summary>
		/// Supported extensions
		/// </summary>
		public string[] Extensions { get; private set; }

		/// <summary>
		/// Access policy description
		/// </summary>
		public string Access { get; private set; }

		/// <summary>
		/// Purpose of the server policy
		/// </summary>
		public string Purpose { get; private set; }

		/// <summary>
		/// Server recipient description
		/// </summary>
		public string Recipient { get; private set; }

		/// <summary>
		/// Server retention policy description
		/// </summary>
		public string Retention { get; private set; }
	}
}
