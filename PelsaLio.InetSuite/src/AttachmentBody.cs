using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Text;

namespace PelsaLio.InetSuite
{
	/// <summary>The <b>AttachmentBody</b> class is designed to store and process e-mail message attachments.</summary>
	public class AttachmentBody : MessageBody
	{
		private string contentId;
		private string fileName;
		private string attachmentName;
		private bool checkFileExists;

		private string GetMessageRfc822FileName(int bodyPos, IList source)
		{
			if (this.MailMessage == null)
			{
				return string.Empty;
			}

			MailHeaderFieldList fieldList = new MailHeaderFieldList(this.MailMessage.CharSet, this.MailMessage.GetHeaderEncoding(), this.MailMessage.CharsPerLine);
			fieldList.Parse(bodyPos, source);
			return MailMessage.NormalizeFilePath(fieldList.GetFieldValue("Subject") + ".eml");
		}

		/// <summary>The customization method that should be implemented in the descendant classes to parse the ContentId field. Intended for internal use only.</summary>
		protected string GetContentID(MailHeaderFieldList fieldList)
		{
			return StringUtils.ExtractQuotedString(fieldList.GetFieldValue("Content-ID"), '<', '>');
		}

		/// <summary>The customization method that should be implemented in the descendant classes to provide with headers printing into the message body for individual mail message headers. Intended for internal use only.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal override void AssignBodyHeader(MailHeaderFieldList fieldList)
		{
			fieldList.AddField("Content-Type", ContentType);
			string name = AttachmentName;
			if (StringUtils.IsEmpty(name))
			{
				// Without an AttachmentName, the file name without its path is used.
				name = FileUtils.ExtractFileName(FileName);
			}
			if (!StringUtils.IsEmpty(ContentType) && !StringUtils.IsEmpty(name))
			{
				fieldList.AddEncodedFieldItem("Content-Type", "name",  name);
				// name* and filename* are added only when header encoding extensions are enabled,
				// and they expect MailMessage to be set.
				if (this.MailMessage.UseHeaderEncodingExtensions)
				{
					fieldList.AddEncodedFieldItem("Content-Type", "name*",  name);
				}
			}

			fieldList.AddField("Content-Transfer-Encoding", MailMessage.EncodingMap[(int)Encoding]);

			string contDisposition = ContentDisposition;
			if (StringUtils.IsEmpty(contDisposition)) 
			{
				// An empty disposition is written as "attachment".
				contDisposition = "attachment";
			}
			fieldList.AddField("Content-Disposition", contDisposition);
			if (!StringUtils.IsEmpty(contDisposition) && !StringUtils.IsEmpty(name))
			{
				fieldList.AddEncodedFieldItem("Content-Disposition", "filename", name);
				if (this.MailMessage.UseHeaderEncodingExtensions)
				{
					fieldList.AddEncodedFieldItem("Content-Disposition", "filename*",  name);
				}
			}

			if (!StringUtils.IsEmpty(ContentID))
			{
				fieldList.AddField("Content-ID", "<" + ContentID + ">");
			}

			if (ExtraFields != null)
			{
				fieldList.AddFields(ExtraFields);
			}
		}
		
		/// <summary>The customization method that should be implemented in the descendant classes to parse the ContentDispostion, FileName and MimeContentType fields. Intended for internal use only.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal override void ParseBodyHeader(MailHeaderFieldList fieldList)
		{
			base.ParseBodyHeader(fieldList);

			string value = fieldList.GetFieldValue("Content-Disposition");
			// File name lookup order: the extended filename*, then filename in
			// Content-Disposition, then filename in Content-Type, then Content-Description, then
			// name* and name in Content-Type, and for message/rfc822 the Subject with the .eml
			// extension.
			FileName = fieldList.GetDecodedFieldValueItem(value, "filename*");
			if (StringUtils.IsEmpty(FileName))
			{
				FileName = fieldList.GetDecodedFieldValueItem(value, "filename");
			}
			if (StringUtils.IsEmpty(FileName))
			{
				value = fieldList.GetFieldValue("Content-Type");
				FileName = fieldList.GetDecodedFieldValueItem(value, "filename");
			}
			if (StringUtils.IsEmpty(FileName))
			{
				FileName = fieldList.GetDecodedFieldValue("Content-Description");
				// A description is given ".dat" when the character three places from the end is
				// not a dot; this is a rough check for a short extension.
				if ((FileName != null) && (FileName.Length > 3) && (FileName[FileName.Length - 3] != '.'))
				{
					FileName = MailMessage.NormalizeFilePath(FileName + ".dat");
				}
			}

			if (StringUtils.IsEmpty(FileName))
			{
				value = fieldList.GetFieldValue("Content-Type");
				// value was reset to Content-Type only if this branch runs; the next block reuses
				// it.
				FileName = MailMessage.NormalizeFilePath(fieldList.GetDecodedFieldValueItem(value, "name*"));
			}
				
			if (StringUtils.IsEmpty(FileName))
			{
				FileName = MailMessage.NormalizeFilePath(fieldList.GetDecodedFieldValueItem(value, "name"));
			}

            if (StringUtils.IsEmpty(FileName) && (String.Compare("message/rfc822", ContentType, true, System.Globalization.CultureInfo.InvariantCulture) == 0))
            {
                // The name is taken from the header of the embedded message, which starts right
                // after this part's header.
                FileName = GetMessageRfc822FileName(fieldList.HeaderEnd + 1, fieldList.Source);
            }

			ContentID = GetContentID(fieldList);
		}

		/// <summary>The method overridden to return the body data as a stream.</summary>
		protected override Stream GetSourceStream()
		{
			GetBodyStreamEventArgs e = new GetBodyStreamEventArgs(this, FileName);
			if (this.MailMessage != null)
			{
				this.MailMessage.OnLoadAttachment(e);
			}
			FileName = e.FileName;
			// A handler that marks the event handled supplies the stream; otherwise any stream it
			// gave is closed and the file is opened.
			if (e.Handled)
			{
				return e.Stream;
			}

			if (e.Stream != null)
			{
				e.Stream.Close();
			}
			// The file-exists check is on only while the encoding is being chosen, so a missing
			// file then yields null rather than an exception.
			if (!checkFileExists || File.Exists(FileName))
			{
				return new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}

			return null;
		}

		/// <summary>The method overridden to return the stream where the binary data will be saved.</summary>
		protected override Stream GetDestinationStream()
		{
			GetBodyStreamEventArgs e = new GetBodyStreamEventArgs(this, FileName);
			if (this.MailMessage != null)
			{
				this.MailMessage.OnSaveAttachment(e);
			}
			FileName = e.FileName;
			return e.Stream;
		}

		/// <summary>The method overridden to define the type of encoding from GetEncoding.</summary>
		protected override EncodeMethod GetEncoding()
		{
			// In UUEncode message format, attachments always use UUEncode, whatever encoding was
			// set.
			if ((this.MailMessage != null) && (this.MailMessage.MessageFormat == MessageFormat.UUEncode))
			{
				return EncodeMethod.UUEncode;
			}
			return base.GetEncoding();
		}

		/// <summary>The method overridden to register Dispositions Type, Disposition flag, Content Type and File Name, and Content ID.</summary>
		protected override void RegisterFields()
		{
			base.RegisterFields();
			RegisterField("Content-Description");
			RegisterField("Content-ID");
		}
		
		/// <summary>The customization method overriden to find the good encoding mode.</summary>
		protected override void AssignEncodingIfNeed()
		{
			// This lets GetSourceStream return null for a missing file instead of throwing, and
			// the flag is reset even if an error occurs.
			this.checkFileExists = true;
			try
			{
                base.AssignEncodingIfNeed();
			}
			finally
			{
				this.checkFileExists = false;
			}
		}

		/// <summary>The customization method overriden to assign the encoding type if it was not assigned.</summary>
		protected virtual void SetFileName(string fileName)
		{
			if (this.fileName != fileName)
			{
				this.fileName = fileName;
                // The encoding is chosen again from the new file's content when none has been set.
                AssignEncodingIfNeed();
			    Update();
			}
		}

		/// <summary>The method overriden to create a duplicate of the AttachmentBody object and fill clone fields with correct data.</summary>
		/// <param name="clone">The method for cloning the object.</param>
		protected override void CreateBody(ref MessageBody clone)
		{
			if (clone == null)
			{
				clone = new AttachmentBody();
			}
			if (clone is AttachmentBody)
			{
				((AttachmentBody)clone).FileName = FileName;
				((AttachmentBody)clone).ContentID = ContentID;
				((AttachmentBody)clone).AttachmentName = AttachmentName;
			}

			base.CreateBody(ref clone);
		}

		/// <summary>The method overriden to call the event about the data have been saved. Intended for internal use only.</summary>
		protected override void DataAdded(Stream data)
		{
			base.DataAdded(data);
			data.Position = 0L;
			if (this.MailMessage != null)
			{
				this.MailMessage.OnAttachmentSaved(new AttachmentSavedEventArgs(this, FileName, data));
			}
		}

		/// <summary>Initializes a new instance of the AttachmentBody class. </summary>
		public AttachmentBody() : base()
		{
			checkFileExists = false;
		}

		/// <summary>Clears the fields in the AttachmentBody object.</summary> 
		public override void Clear()
		{
			base.Clear();
			FileName = string.Empty;
			ContentType = "application/octet-stream";
			ContentID = string.Empty;
			AttachmentName = string.Empty;		
		}
		
		/// <summary>decode name of file in already registered body or setups a signature for attachment.</summary>
		[DefaultValue("")]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
                this.SetFileName(value);
			}
		}

		/// <summary>Sets an internet message ID of the attachment. Used if any references to the file must be specified.</summary>
		[DefaultValue("")]
		public string ContentID
		{
			get
			{
				return contentId;
			}
			set
			{
				if (contentId != value)
				{
					contentId = value;
					Update();
				}
			}
		}

		/// <summary>Gets or sets the name of the attachment. This name is used when the message is sent by mail.</summary>
		[DefaultValue("")]
		public string AttachmentName
		{
			get
			{
				return this.attachmentName;
			}
			set
			{
				if (this.attachmentName != value)
				{
					this.attachmentName = value;
					Update();
				}
			}
		}
	} // AttachmentBody
} // Namespace
