using System;
using System.ComponentModel;
using System.IO;

namespace PelsaLio.InetSuite 
{
	/// <summary>The <b>MultipartBody</b> class can be used in MessageBodyList to describe multi-sectional body parts while working with TextBody or AttachmentBody MessageBody members. Enables users to save attachments to Mime format and to decode them back.</summary>
	public class MultipartBody : MessageBody
	{
		private MailMessage selfMailMessage;
		private string contentSubType;

		private void SetBoundary(string theValue)
		{
			if (Boundary != theValue)
			{
				selfMailMessage.SetBoundary(theValue);
				Update();
			}
		}

		/// <summary>This method invokes when it's necessarry to save used file name</summary>
		/// <remarks>Is intended for internal use only.</remarks>
		private void DoSaveAttachment(object sender, GetBodyStreamEventArgs e)
		{
			if (this.MailMessage != null)
			{
				this.MailMessage.OnSaveAttachment(e);
			}
		}

		/// <summary>This method invokes when it's necessarry to load used file name.</summary>
		/// <remarks>Is intended for internal use only.</remarks>
		private void DoLoadAttachment(object sender, GetBodyStreamEventArgs e)
		{
			if (this.MailMessage != null)
			{
				this.MailMessage.OnLoadAttachment(e);
			}
		}

		/// <summary>This method invokes when attachment is saved.</summary>
		/// <remarks>Is intended for internal use only.</remarks>
		private void DoAttachmentSaved(object sender, AttachmentSavedEventArgs e)
		{
			if (this.MailMessage != null)
			{
				this.MailMessage.OnAttachmentSaved(e);
			}
		}

		/// <summary>This method invokes when data is added.</summary>
		/// <remarks>Is intended for internal use only.</remarks>
		private void DoDataAdded(object sender, BodyDataAddedEventArgs e)
		{
			e.Data.Position = 0L;
			if (this.MailMessage != null)
			{
				this.MailMessage.OnDataAdded(e);
			}
		}

		private void FixRawBodyStart(MessageBodyList bodies)
		{
			foreach (MessageBody body in bodies)
			{
				// Offsets of nested bodies are stored relative to this body, so they are shifted
				// by this body's encoded start, and the same is done for deeper levels.
				body.encodedStart = body.EncodedStart + EncodedStart;
				body.rawStart = body.RawStart + EncodedStart;
				if (body is MultipartBody)
				{
					FixRawBodyStart(((MultipartBody)body).Bodies);
				}
			}
		}

        /// <summary>The customization method overriden to assign owner collection of message bodies.</summary>
        /// <param name="owner">The list of message bodies that should be the owner of the object.</param>
        protected internal override void SetOwner(MessageBodyList owner)
        {
            base.SetOwner(owner);
            if (this.MailMessage != null)
            {
                // The nested message's body list reports to the outer message, so that its events
                // and settings reach it.
                this.selfMailMessage.Bodies.owner = this.MailMessage;
            }
        }

		/// <summary>Destroys the object.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (selfMailMessage != null)
				{
					selfMailMessage.Dispose();
				}
				selfMailMessage = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>The customization method overriden to assign the boundary.</summary>
		protected override void SetContentType(string value)
		{
			base.SetContentType(value);
			// The inner message has to know the content type so that it produces multipart output.
			selfMailMessage.ContentType = value;
		}

		/// <summary>The customization method overriden to assign mail message data encoding.</summary>
		protected override bool HasEncodedData()
		{
			return false;
		}

		/// <summary>The method overridden to preserve main mail message fields.</summary>
		protected internal override void AssignBodyHeader(MailHeaderFieldList fieldList)
		{
			// A boundary is generated before it is written into Content-Type.
			selfMailMessage.GenerateBoundary();
			
			fieldList.AddField("Content-Type", ContentType);
			if (!StringUtils.IsEmpty(ContentType) && !StringUtils.IsEmpty(ContentSubType))
			{
				fieldList.AddQuotedFieldItem("Content-Type", "type", ContentSubType);
			}
			fieldList.AddQuotedFieldItem("Content-Type", "boundary", Boundary);

			fieldList.AddFields(ExtraFields);
			fieldList.AddEndOfHeader();
		}

		/// <summary>The method overridden to read the main mail message fields.</summary>
		protected internal override void ParseBodyHeader(MailHeaderFieldList fieldList)
		{
			base.ParseBodyHeader(fieldList);
			string contentType = fieldList.GetFieldValue("Content-Type");
			SetBoundary(fieldList.GetFieldValueItem(contentType, "boundary"));
			ContentSubType = fieldList.GetFieldValueItem(contentType, "type");
			// Multipart containers are never transfer-encoded; their parts are encoded separately.
			this.Encoding = EncodeMethod.None;
		}
						
		/// <summary>The method overridden to return the body data as a stream.</summary>
		protected override Stream GetSourceStream()
		{
			StringCollectionEx strs = new StringCollectionEx();
			// The nested bodies are written out as lines, which form the source stream.
			selfMailMessage.InternalAssignBodies(strs);
            Stream result = new MemoryStream();
            try
            {
			    strs.SaveToStream(result);
			    result.Position = 0L;
				return result;
			}
            catch
            {
                result.Close();
                throw;
            }
		}
				
		/// <summary>The method overridden to return the stream where the decoded data will be saved.</summary>
		protected override Stream GetDestinationStream()
		{
			return new MemoryStream();
		}

		/// <summary>The method called when decoding of message body data has been complete. Intended for internal use only.</summary>
		/// <param name="data">A stream containing a decoded data.</param>
		protected override void DataAdded(Stream data)
		{
			data.Position = 0L;
			StringCollectionEx strs = new StringCollectionEx();
			strs.LoadFromStream(data);
			selfMailMessage.ParseBodies(strs);
			FixRawBodyStart(Bodies);
			// The line count comes from the parsed text, because HasEncodedData is false and
			// AddData does not record one.
			this.encodedLines = strs.Count;
		}

		/// <summary>Initializes the class.</summary>
		protected override void Init()
		{
			base.Init();

			// A private MailMessage holds the nested bodies and the boundary; its events are
			// passed on to the outer message.
			selfMailMessage = new MailMessage();
			selfMailMessage.SaveAttachment += new GetBodyStreamEventHandler(DoSaveAttachment);
			selfMailMessage.LoadAttachment += new GetBodyStreamEventHandler(DoLoadAttachment);
			selfMailMessage.AttachmentSaved += new AttachmentSavedEventHandler(DoAttachmentSaved);
			selfMailMessage.DataAdded += new BodyDataAddedEventHandler(this.DoDataAdded);
		}

		/// <summary>The customization method overridden to create a duplicate of the MultipartBody object and fill clone fields with correct data.</summary>
		/// <param name="clone">The method for cloning the object.</param>
		protected override void CreateBody(ref MessageBody clone)
		{
			if (clone == null)
			{
				clone = new MultipartBody();
			}
			if (clone is MultipartBody)
			{
				MultipartBody result = (MultipartBody)clone;
				// The child bodies are copied into the clone's own list.
				Bodies.CopyTo(result.Bodies);
				result.SetBoundary(Boundary);
				result.ContentSubType = ContentSubType;
			}

			base.CreateBody(ref clone);
		}

		/// <summary>Initializes a new instance of the MultipartBody class.</summary>
		public MultipartBody() : base()
		{
		}

		/// <summary>Clears the fields in the MultipartBody object.</summary>
		public override void Clear()
		{
			base.Clear();
			Bodies.Clear();
			ContentType = "multipart/mixed";
			ContentSubType = string.Empty;
			Encoding = EncodeMethod.None;
			SetBoundary(string.Empty);
		}

		/// <summary>Indicates the boundary used to save Mime multipapart messages.</summary>
		[Browsable(false)]
		public string Boundary
		{
			get
			{
				return selfMailMessage.Boundary;
			}
		}

		/// <summary>Holds the unique list of MIME multipartbodies included to this multipart body.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MessageBodyList Bodies
		{
			get
			{
				return selfMailMessage.Bodies;
			}
		}

		/// <summary>Specifies the subtype of the MIME multipart message.</summary>
		[DefaultValue("")]
		public string ContentSubType
		{
			get { return contentSubType; }
			set
			{
				if (contentSubType != value)
				{
					contentSubType = value;
					Update();
				}
			}
		}
	} // MultipartBody
} // Namespace
