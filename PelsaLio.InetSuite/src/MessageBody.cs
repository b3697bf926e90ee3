using System;
using System.ComponentModel;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// <para>The <b>MessageBody</b> class is a base class for classes that describe how e-mail message data should be stored inside and should be encoded when saving the message data on a disk.</para>
	/// <para><b>Warning:</b> In some cases most of provided <b>MessageBody</b> classes can't work correctly while parsing or preparing message data, when all the email message data is saved into the string, because all of them use stream reading and writing methods but not string ones. In such cases TextBody class can get a wrong charset value, AttachmentBody is not able to extract a correct file name for saving and so on. So you should create a specialized handler for this purposes to avoid this problem. Alternatively you can use separate methods to parse and prepare using streams or to use a Mail component to send/receive and parse messages.</para> 
	/// </summary>
	public abstract class MessageBody : IDisposable
	{
		private string contentType;
		private EncodeMethod encoding;
		private Encoder encoder;
		private string contentDisposition;
		private string[] extraFields;
		internal string[] rawHeader;
		private MessageBodyList owner;
		internal int encodedLines;
		internal long encodedStart;
		internal long rawStart;

		/// <summary>Initializes a new instance of the MessageBody class. </summary>
		protected MessageBody()
		{
			// Init must run before Clear, because Clear sets properties that use the encoder and
			// KnownFields created by Init.
			Init();
			Clear();
		}

		/// <summary>Destroys the object.</summary>
		~MessageBody()
		{
			Dispose(false);
		}

		/// <summary>The customization method that should be implemented in the descendant classes to prepare the encoding/decoding system for choosing and encoding with the correct encoding method.</summary>
		/// <returns>The <see cref="Stream">Stream</see> object used as a source containing a data to be encoded.</returns>
		protected abstract Stream GetSourceStream();
		
		/// <summary>The customization method that should be implemented in the descendant classes to prepare the encoding/decoding system for choosing and decoding with the correct decoding method.</summary>
		/// <returns>The <see cref="Stream">Stream</see> object used for saving message body's data if needed. Could be <b>null</b>.</returns>
		protected abstract Stream GetDestinationStream();

		private void DoEncoderProgress(object sender, ProgressEventArgs e)
		{
			if (this.MailMessage != null)
			{
				this.MailMessage.OnEncodingProgress(new BodyEncodingProgressEventArgs(this, e.BytesProceed, e.TotalBytes));
			}
		}

		/// <summary>The method to assign the owner collection to the object.</summary>
		/// <param name="owner">The list of message bodies that should be the owner of the object.</param>
		protected internal virtual void SetOwner(MessageBodyList owner)
		{
			this.owner = owner;
			if (this.owner != null)
			{
				// A body with no encoding of its own takes the owning message's encoding when it
				// is attached.
				if (this.encoding == EncodeMethod.None)
				{
					Encoding = this.owner.Owner != null ? this.owner.Owner.Encoding : Encoding;
				}
			}
		}

		/// <summary>Internal use only. Disposes the instance of the class.</summary>
		/// <param name="disposing">Used to determine if it is safe to release other managed resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (encoder != null)
				{
					encoder.Dispose();
					encoder = null;
				}
			}
		}

		/// <summary>The method called when the Content-Type field should be changed. Intended for internal use only.</summary>
		/// <param name="value">New value.</param>
		protected virtual void SetContentType(string value)
		{
			if (contentType != value)
			{
				contentType = value;
				Update();
			}
		}

		/// <summary>Returns whether the Content-Transfer-Encoding can be applied. Intended for internal use only.</summary>
		/// <returns><b>True</b> if the body supports encoding, <b>false</b> otherwize.</returns>
		protected virtual bool HasEncodedData()
		{
			return true; // override.
		}

		/// <summary>Intended for internal use only.</summary>
		protected internal void AddData(Stream data, int encodedLines)
		{
			using (Stream destination = GetDestinationStream())
			{
				// The encoded size and line count are recorded only for bodies that carry
				// transfer-encoded data and that actually received some content.
				if (HasEncodedData() && (data.Length > 0) && (encodedLines > 0))
				{
					this.EncodedSize = data.Length;
					this.encodedLines = encodedLines;
				}

				// The trailing CRLF is stripped before the data is rewound and decoded.
				BeforeDataAdded(data);
				// Rewinding is needed because BeforeDataAdded left the position at the end of the
				// stream.
				data.Seek(0L, SeekOrigin.Begin);
				if (destination != null)
				{
					//decoding with the original mode
					this.DecodeData(data, destination);
                    DataAdded(destination);
				}
			}
		}

		/// <summary>Encodes a MessageBody object and returns output data.</summary>
		/// <returns>The PipedStream object containing message body data.</returns>
		protected internal Stream GetData()
		{
			using (Stream source = GetSourceStream())
			{
                // The caller owns the returned stream; it is closed here only when encoding fails.
                Stream destination = new MemoryStream();
                try
                {
				    if (source != null)
				    {
					    EncodeData(source, destination);
				    }
				    // A null source gives an empty stream, which is still rewound.
				    destination.Seek(0L, SeekOrigin.Begin);
				    return destination;
                }
                catch
                {
                    destination.Close();
                    throw;
                }
			}
		}

		/// <summary>The customization method that should be implemented in the descendant classes to provide with headers printing into the message body for individual mail message bodies. This method is intended for overriding. Intended for internal use only.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal virtual void AssignBodyHeader(MailHeaderFieldList fieldList)
		{
		}

		/// <summary>The customization method that should be implemented in the descendant classes to provide with headers parsing into the message body for individual mail message bodies. This method is intended for overriding. Intended for internal use only.</summary>
		/// <param name="fieldList">The list of headers of the mail message.</param>
		protected internal virtual void ParseBodyHeader(MailHeaderFieldList fieldList)
		{
			string value = fieldList.GetFieldValue("Content-Type");
			ContentType = fieldList.GetFieldValueItem(value, string.Empty);

			value = StringUtils.LowerCase(fieldList.GetFieldValue("Content-Transfer-Encoding"));
			// The message encoding is the default; only quoted-printable and base64 in the header
			// override it, and any other value keeps the default.
			Encoding = this.MailMessage.Encoding;
			if (value == "quoted-printable")
			{
				Encoding = EncodeMethod.QuotedPrintable;
			}
			else if (value == "base64")
			{
				Encoding = EncodeMethod.Base64;
			}
			// The field list decodes later header values with the body's encoding.
			fieldList.Encoding = Encoding;

			value = fieldList.GetFieldValue("Content-Disposition");
			ContentDisposition = fieldList.GetFieldValueItem(value, string.Empty);
		}

		/// <summary>Intended for internal use only.</summary>
		protected void Update()
		{
			if (this.MailMessage != null)
			{
				this.MailMessage.Update();
			}
		}

		/// <summary>The customization method that should be implemented in the descendant classes to return the appropriate encoding type that will be used when message data is about to be saved. Intended for internal use only.</summary>
		protected virtual EncodeMethod GetEncoding()
		{
			// In a single-part message the message's own encoding wins, and the body's value is
			// used only when the message has none.
			if ((this.MailMessage != null) && !this.MailMessage.IsMultiPartContent)
			{
				EncodeMethod encode = this.MailMessage.Encoding;
				if (encode == EncodeMethod.None)
				{
					encode = this.encoding;
				}
				return encode;
			}
			return this.encoding;
		}

		/// <summary>The customization method that should be implemented in the descendant classes to provide message body encoding. Intended for internal use only.</summary>
		/// <param name="source">A stream containing a data to be encoded.</param>
		/// <param name="destination">A stream containing an encoded data.</param>
		protected virtual void EncodeData(Stream source, Stream destination)
		{
			// When the body is not attached to a message, the encoder keeps its current AllowEsc
			// and CharsPerLine.
			encoder.AllowEsc = this.MailMessage != null ? this.MailMessage.AllowEsc : encoder.AllowEsc;
			encoder.CharsPerLine = this.MailMessage != null ? this.MailMessage.CharsPerLine : encoder.CharsPerLine;
			encoder.EncodeMethod = Encoding;
			encoder.Encode(source, destination);
		}

		/// <summary>The customization method that should be implemented in the descendant classes to provide message body decoding. Intended for internal use only.</summary>
		/// <param name="source">A stream containing a data to be decoded.</param>
		/// <param name="destination">A stream containing a decoded data.</param>
		protected virtual void DecodeData(Stream source, Stream destination)
		{
            try
            {
                // This line expects MailMessage to be set.
                encoder.ErrorProcessing = (this.MailMessage.ErrorProcessing == MessageErrorProcessing.Raise) ? EncodeErrorProcessing.Raise : EncodeErrorProcessing.Ignore;
                encoder.EncodeMethod = Encoding;
                encoder.Decode(source, destination);
            }
            catch
            {
                // In Ignore mode a failed decode starts over and copies the raw bytes without
                // decoding; in any other mode except Stop and Raise the error is swallowed and the
                // destination keeps whatever was partly written.
                if (this.MailMessage.ErrorProcessing == MessageErrorProcessing.Ignore)
                {
                    destination.SetLength(0L);
                    source.Seek(0L, SeekOrigin.Begin);
                    encoder.EncodeMethod = EncodeMethod.None;
                    encoder.Decode(source, destination);
                }
                else if ((this.MailMessage.ErrorProcessing == MessageErrorProcessing.Stop) || (this.MailMessage.ErrorProcessing == MessageErrorProcessing.Raise))
                {
                    throw;
                }
            }
		}

		/// <summary>The customization method called before message data is saved.</summary>
		/// <param name="data">A stream containing an encoded data.</param>
		protected virtual void BeforeDataAdded(Stream data)
		{
			// One trailing CRLF (bytes 13, 10) that closes the part is dropped; data shorter than
			// two bytes is left alone.
			if (data.Length > 1)
			{
				data.Position = data.Length - 2;
				byte[] buf = new byte[2];
				data.Read(buf, 0, 2);
				if ((buf[0] == 13) && (buf[1] == 10)) 
					data.SetLength(data.Length-2);
			}
		}

		/// <summary>The method called when decoding of message body data has been completed. Intended for internal use only.</summary>
		/// <param name="data">A stream containing a decoded data.</param>
		protected virtual void DataAdded(Stream data)
		{
		    // Handlers receive the stream positioned at its start.
		    data.Position = 0;
		    if (this.MailMessage != null)
		    {
			    this.MailMessage.OnDataAdded(new BodyDataAddedEventArgs(this, data));
		    }
		}

		/// <summary>Initializes the MessageBody class.</summary>
		protected virtual void Init()
		{
			encoder = new Encoder();
			encoder.SuppressCrlf = false;
			encoder.Progress += new ProgressEventHandler(DoEncoderProgress);
			extraFields = null;
			rawHeader = null;
			KnownFields = new StringCollectionEx();
			RegisterFields();
		}

		/// <summary>Tries to define is there any need to chaange the encoding type for the current body.</summary>
		protected virtual void AssignEncodingIfNeed()
		{
            // Encoding is chosen from the content only when nothing is set and the message is not
            // being parsed, because parsed bodies take their encoding from the header.
            if ((this.MailMessage != null) && (this.Encoding == EncodeMethod.None) && !this.MailMessage.IsParse)
            {
			    //for parsed data encoding mode is already assigned
	            using (Stream source = GetSourceStream())
	            {
		            if (source != null)
		            {
			            this.encoder.AllowEsc = this.MailMessage.AllowEsc;
			            this.encoder.CharsPerLine = this.MailMessage.CharsPerLine;
			            Encoding = this.encoder.GetPreferredEncoding(source);
		            }
	            }
            }
        }

		/// <summary>Registers the field in the list of known fields.</summary>
		/// <param name="fieldName">The field name.</param>
		protected void RegisterField(string fieldName)
		{
			// Field names are matched ignoring case, so each name is registered only once.
			if (!KnownFields.Contains(fieldName, true))
			{
				KnownFields.Add(fieldName);
			}
		}

		/// <summary>Registers predefined fields in the list of known fields.</summary>
		protected virtual void RegisterFields()
		{
			RegisterField("Content-Type");
			RegisterField("Content-Transfer-Encoding");
			RegisterField("Content-Disposition");
		}

		/// <summary>Creates a new instance of message body object and fill clone fields with correct data.</summary>
		/// <param name="clone">The method for cloning the body object.</param>
		protected virtual void CreateBody(ref MessageBody clone)
		{
			// The arrays are copied so that the clone and the original share no header lists.
			clone.ExtraFields = (string[])ExtraFields?.Clone();
			clone.ContentType = ContentType;
			clone.Encoding = this.Encoding;
			clone.ContentDisposition = ContentDisposition;
            clone.RawHeader = (string[])RawHeader?.Clone();
			clone.EncodedSize = EncodedSize;
			clone.encodedLines = EncodedLines;
			clone.encodedStart = EncodedStart;
			clone.rawStart = RawStart;
		}

		/// <summary>Used internally. Do not use.</summary> 
		protected internal StringCollectionEx KnownFields
		{
			get;
            private set;
		}

		/// <summary>Clears the fields in the MessageBody object.</summary>
		public virtual void Clear()
		{
			extraFields = null;
			ContentType = string.Empty;
			// A detached body resets to None; an attached one resets to the message encoding.
			Encoding = (this.MailMessage != null) ? this.MailMessage.Encoding : EncodeMethod.None;
			ContentDisposition = string.Empty;
			rawHeader = null;
			EncodedSize = 0;
			encodedLines = 0;
			encodedStart = 0;
			rawStart = 0;
		}

		/// <summary>Creates a duplicate of the current object.</summary>
		/// <returns>A duplicate of the current object.</returns>
		public MessageBody Clone()
		{
			MessageBody result = null;
			// Subclasses create the object in CreateBody because null is passed in; the base
			// version by itself would fail on the null clone.
			CreateBody(ref result);
			return result;
		}

		/// <summary>Stores the full message body's header.</summary> 
		[Browsable(false)]
		public string[] RawHeader
		{
			get { return this.rawHeader; }
            set
            {
                this.rawHeader = value;
                this.Update();
            }
		}

		/// <summary>Reseved for internal use.</summary>
		[Browsable(false)]
		public MailMessage MailMessage
		{
			// A body belongs to a message only through its owning list; without that list it has
			// no message.
			get { return (this.owner != null) ? this.owner.Owner : null; }
		}

		/// <summary>Determines the MIME content type to be used for the message body containing some data.</summary>
		[DefaultValue("")]
		public string ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				SetContentType(value);
			}
		}

		/// <summary>Determines the Content-Disposition field.</summary>
		[DefaultValue("")]
		public string ContentDisposition
		{
			get 
			{
				return contentDisposition;
			}
			set
			{
				if (contentDisposition != value)
				{
					contentDisposition = value;
					Update();
				}
			}
		}

		/// <summary>Specifies how the binary data of the body should be encoded.</summary>
		[DefaultValue(EncodeMethod.None)]
		public EncodeMethod Encoding
		{
			get
			{
				return GetEncoding();
			}
			set
			{
                if (this.encoding != value)
                {
				    this.encoding = value;
				    Update();
                }
			}
		}

		/// <summary>Determines the index of the current header in the message header.</summary>
		[Browsable(false)]
		public int Index
		{
			get
			{
				// This expects the body to have an owner.
				return owner.IndexOf(this);
			}
		}

		/// <summary>Enables user to assign additional header lines.</summary>
		[DefaultValue((string)null)]
		public string[] ExtraFields
		{
			get
			{
				return extraFields;
			}
			set
			{
				extraFields = value;
				Update();
			}
		}

		/// <summary>The size of the body after binary data of the body has been encoded. This field contain meaningful value after the message body has been registered.</summary>
		[Browsable(false)]
		public long EncodedSize
		{
			get;
            private set;
		}

		/// <summary>The number of lines in the encoded body.</summary>
		[Browsable(false)]
		public int EncodedLines
		{
			get { return this.encodedLines; }
		}

		/// <summary>Returns the first coordinate of the encoded body in the whole mail message. This field contain meaningful value after the message body has been registered.</summary>
		[Browsable(false)]
		public long EncodedStart
		{
			get { return this.encodedStart; }
		}

		/// <summary>Returns the first coordinate of the raw (not encoded) body in the whole mail message. This field contain meaningful value after the message body has been registered.</summary>
		[Browsable(false)]
		public long RawStart
		{
			get { return this.rawStart; }
		}

		/// <summary>Releases the resource used by this instance.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	} // MessageBody
} // Namespace
