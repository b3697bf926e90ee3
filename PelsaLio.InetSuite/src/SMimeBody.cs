/*
 * SMimeBody keeps an S/MIME part as raw text lines in Source. Incoming bytes are read as US-ASCII
 * and appended as lines, and on output Source is joined back into US-ASCII bytes with its last two
 * bytes dropped. EncodeData and DecodeData copy bytes unchanged. A raw Header replaces the
 * generated header outright; otherwise Content-Type, boundary and extra fields are written.
 */
namespace PelsaLio.InetSuite
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Represents an S/MIME-formatted message body.
	/// </summary>
	[DesignTimeVisible(false)]
	public class SMimeBody : MessageBody
	{
		private string[] source;
		private string boundary;

		protected internal override void AssignBodyHeader(MailHeaderFieldList fieldList)
		{
			fieldList.AddFields(this.Header);

			// A non-empty raw header is used alone, so Content-Type, boundary and ExtraFields are
			// not added.
			if (!ArrayUtils.IsEmpty(this.Header))
			{
				return;
			}

			fieldList.AddField("Content-Type", this.ContentType);
			if (!StringUtils.IsEmpty(this.ContentType) && !StringUtils.IsEmpty(this.Boundary))
			{
				fieldList.AddQuotedFieldItem("Content-Type", "boundary", this.Boundary);
			}

			fieldList.AddFields(ExtraFields);
		}

		protected internal override void ParseBodyHeader(MailHeaderFieldList fieldList)
		{
			base.ParseBodyHeader(fieldList);

			var ctype = fieldList.GetFieldValue("Content-Type");

			this.Boundary = fieldList.GetFieldValueItem(ctype, "boundary");
		}

		protected override Stream GetSourceStream()
		{
			Stream result = new MemoryStream();
			try
			{
				byte[] bytes = Translator.GetBytes(StringUtils.GetStringsAsString(this.Source), "us-ascii");

				int count = bytes.Length;

				// Two bytes (the length of CRLF) are trimmed only when more than two exist: 10
				// bytes write 8, while 2 bytes stay 2 and are written whole. With no bytes, an
				// empty stream is returned.
				if ((count - "\r\n".Length) > 0)
				{
					count -= "\r\n".Length;
				}

				if (count > 0)
				{
					result.Write(bytes, 0, count);
					result.Position = 0;
				}
				return result;
			}
			catch
			{
				// The stream is closed before rethrowing, so a failed read leaves no open stream
				// behind.
				result.Close();
				throw;
			}

		}

		protected override Stream GetDestinationStream()
		{
			return new MemoryStream();
		}

		protected override void BeforeDataAdded(Stream data)
		{
		}

		protected override void DataAdded(Stream data)
		{
			byte[] bytes = new byte[data.Length];
			data.Position = 0;
			data.Read(bytes, 0, (int)data.Length);

            StringCollectionEx strings = new StringCollectionEx();
			// New text is appended to any existing lines rather than replacing them, so repeated
			// DataAdded calls accumulate.
			if (Source != null)
			{
                strings.AddRange(Source);
			}
            strings.AddTextStr(Translator.GetString(bytes, "us-ascii"));

		    Source = strings.ToArray();

			base.DataAdded(data);
		}

		/// <summary>
		/// No transfer encoding is applied in either direction; the byte count is the full source
		/// length.
		/// </summary>
		protected override void EncodeData(Stream source, Stream destination)
		{
			StreamUtils.Copy(source, destination, source.Length);
		}

		protected override void DecodeData(Stream source, Stream destination)
		{
			StreamUtils.Copy(source, destination, source.Length);
		}

		protected override void CreateBody(ref MessageBody clone)
		{
			if (clone == null)
			{
				clone = new SMimeBody();
			}

			var attBody = clone as SMimeBody;
			if (attBody != null)
			{
				// The array is cloned so that later edits to one body's lines do not show in the
				// other.
				attBody.Source = (this.Source != null) ? (string[])this.Source.Clone() : null;
				attBody.Boundary = this.Boundary;
			}

			base.CreateBody(ref clone);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SMimeBody"/> class.
		/// </summary>
		public SMimeBody()
		{
		}

		/// <summary>
		/// Clears the body content.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			this.Source = null;
			this.Boundary = String.Empty;
		}

		/// <summary>
		/// Gets or sets the header of S/MIME-formatted body.
		/// </summary>
		/// <seealso cref="MailHeaderFieldList"/>
		[DefaultValue(null)]
		public string[] Header
		{
			get { return RawHeader; }
			set
			{
				RawHeader = value;
				Update();
			}
		}

		[DefaultValue(null)]
		public string[] Source
		{
			get { return this.source; }
			set
			{
				this.source = value;
				Update();
			}
		}

		[DefaultValue("")]
		public string Boundary
		{
			get { return this.boundary; }
			set
			{
				// Update runs only on a real change, unlike the Source and Header setters, which
				// always call it.
				if (this.boundary != value)
				{
					this.boundary = value;
					Update();
				}
			}
		}
	}
}
