using System;
using System.ComponentModel;
using System.IO;

namespace PelsaLio.InetSuite 
{
	/// <summary>The <b>TextBody</b> class is designed to store and process common text e-mail message bodies.</summary>
	public class TextBody : MessageBody
	{
		private string[] strings;
		private string charSet;

        /// <summary>The customization method overriden for CharSet field initialization. Intended for internal use only.</summary>
        /// <param name="owner">The list of message bodies that should be the owner of the object.</param>
        protected internal override void SetOwner(MessageBodyList owner)
        {
            base.SetOwner(owner);
		    if (StringUtils.IsEmpty(charSet))
		    {
                // A body with no charset of its own takes the message's charset when it is
                // attached.
                CharSet = (this.MailMessage != null) ? this.MailMessage.CharSet : this.CharSet;
		    }
        }

		/// <summary>The method overiden to print the TextBody headers into message body fields.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal override void AssignBodyHeader(MailHeaderFieldList fieldList)
		{
			fieldList.AddField("Content-Type", ContentType);
			if (!StringUtils.IsEmpty(ContentType) && !StringUtils.IsEmpty(CharSet))
			{
				fieldList.AddQuotedFieldItem("Content-Type", "charset",  CharSet);
			}
	
			// EncodingMap is indexed by the numeric value of the encoding.
			fieldList.AddField("Content-Transfer-Encoding", MailMessage.EncodingMap[(int)Encoding]);

			if (ExtraFields != null)
			{
				fieldList.AddFields(ExtraFields);
			}
		}
	
		/// <summary>The method overiden to parse the TextBody headers into message body fields. Intended for internal use only.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal override void ParseBodyHeader(MailHeaderFieldList fieldList)
		{
			base.ParseBodyHeader(fieldList);
			//CharSet
			string value = fieldList.GetFieldValue("Content-Type");
			CharSet = fieldList.GetFieldValueItem(value, "charset");
			fieldList.CharSet = CharSet;
		}

		/// <summary>The method overriden to return the body data as a stream. Intended for internal use only.</summary>
		protected override Stream GetSourceStream()
		{
            Stream result = new MemoryStream();
            try
            {
		        //save strings as one large stream
		        string source = StringUtils.GetStringsAsString(Strings);
		        int length = (source != null) ? source.Length : 0;
                int reduceLen = "\r\n".Length;
		        // The final CRLF is removed so that it is not taken as part of the multipart
		        // boundary line; text of two characters or fewer is left as it is.
		        if (length - reduceLen > 0) //removing the lastest CRLF because otherwise was incorrect parsing of multipart messages
		        {
			        source = source.Substring(0, length - reduceLen);
		        }
		        string codePageName = CharSet;
		        // An empty body charset falls back to the message charset.
		        if (StringUtils.IsEmpty(codePageName) && this.MailMessage != null)
		        {
			        codePageName = this.MailMessage.CharSet;
		        }
		        byte[] buf = Translator.GetBytes(source, codePageName);
                if (buf.Length > 0)
                {
                    result.Write(buf, 0, buf.Length);
                    // An empty result is returned at position 0 without writing anything.
                    result.Position = 0;
                }

                return result;
            }
            catch
            {
                result.Close();
                throw;
            }
		}

		/// <summary>The method overriden to return the stream where the parsed data will be saved.  Intended for internal use only.</summary>
		protected override Stream GetDestinationStream()
		{
			return new MemoryStream();
		}

		/// <summary>The method overriden to add data. Intended for internal use only.</summary>
		protected override void DataAdded(Stream data)
		{
			// Empty decoded data adds no lines and raises no DataAdded event.
			if (data.Length == 0)
			{
				return;
			}

			byte[] buf = new byte[data.Length];
			data.Position = 0L;
			data.Read(buf, 0, (int)data.Length);

			StringCollectionEx strs = new StringCollectionEx();
			// Decoded text is appended to the existing lines rather than replacing them, so
			// several chunks add up.
			if (Strings != null)
			{
				strs.AddRange(Strings);
			}
			strs.AddTextStr(Translator.GetString(buf, CharSet));
			Strings = strs.ToArray();

			base.DataAdded(data);
		}

		/// <summary>The method overriden to create a duplicate of the TextBody object and fill clone fields with correct data.</summary>
		/// <param name="clone">The method for cloning the object.</param>
		protected override void CreateBody(ref MessageBody clone)
		{
			if (clone == null)
			{
				clone = new TextBody();
			}
			if (clone is TextBody)
			{
				((TextBody)clone).Strings = (string[])Strings?.Clone();
				((TextBody)clone).CharSet = CharSet;
			}

			base.CreateBody(ref clone);
		}

		/// <summary>Initializes a new instance of the TextBody class.</summary>
		public TextBody() : base()
		{
		}

		/// <summary>Clears the fields in the TextBody object.</summary>
		public override void Clear()
		{
			base.Clear();
			Strings = null;
			ContentType = "text/plain";
			CharSet = (this.MailMessage != null) ? this.MailMessage.CharSet : String.Empty;
		}

		/// <summary>Holds the strings that form the text body,</summary>
		[DefaultValue((string)null)]
		public string[] Strings
		{
			get
			{
				return strings;
			}
			set
			{
				strings = value;
				// The encoding is chosen again from the new text when none has been set.
				AssignEncodingIfNeed();
				Update();
			}
		}

		/// <summary>Holds a character set to preserve correct the text data.</summary>
		[DefaultValue("iso-8859-1")]
		public string CharSet
		{
			get
			{
				// In a single-part message the message charset always overrides the body's value.
				if ((this.MailMessage != null) && !this.MailMessage.IsMultiPartContent)
				{
					return this.MailMessage.CharSet;
				}

				return charSet;
			}
			set
			{
				if (charSet != value)
				{
					charSet = value;
					Update();
				}
			}
		}
	} // TextBody
} // Namespace
