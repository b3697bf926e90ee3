namespace PelsaLio.InetSuite
{
	using System.ComponentModel;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Represents an S/MIME-encrypted message body.
	/// </summary>
	[DesignTimeVisible(false)]
	public class EnvelopedBody : AttachmentBody
	{
		private CryptData data;

		/// <summary>
		/// Any data object set through the Data property is disposed with this body, so the caller
		/// gives up ownership of it.
		/// </summary>
		private void DisposeData()
		{
			if (this.data != null)
			{
				this.data.Dispose();
			}
			this.data = null;
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		/// <param name="disposing">If set to <b>true</b>, this function releases all resources held by 
		/// any managed objects that this object references.
		/// If set to <b>false</b> only unmanaged resources should be released.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeData();
			}

			base.Dispose(disposing);
		}

		protected override Stream GetSourceStream()
		{
			Stream result = new MemoryStream();
			try
			{
				// Position is reset so that readers start at the beginning of what was just
				// written.
				Data.ToStream(result);
				result.Position = 0;

				return result;
			}
			catch
			{
				result.Close();
				throw;
			}

		}

		protected override Stream GetDestinationStream()
		{
			return new MemoryStream();
		}

		protected override void DataAdded(Stream data)
		{
			// The stream is rewound because whoever filled it may have left the position at the
			// end.
			data.Position = 0;
			Data.FromStream(data);

			base.DataAdded(data);
		}

		protected override void Init()
		{
			base.Init();
			this.data = new CryptData();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EnvelopedBody"/> class.
		/// </summary>
		public EnvelopedBody()
		{
		}

		/// <summary>
		/// Clears the body content.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			// A cleared body defaults to a detached signature part, a p7s file in Base64.
			this.FileName = "smime.p7s";
			this.ContentType = "application/x-pkcs7-signature";
			this.Encoding = EncodeMethod.Base64;
		}

		public CryptData Data
		{
			get { return this.data; }
			set
			{
				// The previous data object is disposed even when the same object is assigned
				// again. In that case Data ends up holding a disposed object.
				DisposeData();
				this.data = value;
				Update();
			}
		}
	}
}
