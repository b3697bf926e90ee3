using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Globalization;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents a S/MIME message.
	/// </summary>

	[ToolboxBitmap(typeof(SMimeMessage), "Resources.SMimeMessage.bmp")]
	public class SMimeMessage : MailMessage
	{

		/// <summary>
		/// Keys into the inherited Events list; one shared object per event keeps each handler
		/// chain separate from the other.
		/// </summary>
		private static readonly object getSigningCertificate = new object();
		private static readonly object getEncryptionCertificate = new object();

		/// <summary>
		/// Gets certificate store used to sign or encrypt this message. Certificates
		/// from this store are automatically extracted when signing and decrypting messages.
		/// </summary>
        [Browsable(false)]
		public CertificateStore Certificates {get; private set;}

		/// <summary>
		/// Gets or sets whether to include a detached signature when signing a message.
		/// The default value is True.
		/// </summary>
		[Description("Specifies whether to include a detached signature when signing a message")]
		[DefaultValue(true)]
		public bool IsDetachedSignature
		{
			// Changing this switches Sign between SignDetached and SignEnveloped, and changes the
			// header AssignContentType writes.
			get {return isDetachedSignature;}
			set 
			{
				// Update runs only on a real change, so setting the same value again leaves the
				// message untouched.
				if (isDetachedSignature != value) 
				{
					isDetachedSignature = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to include the signer's certificate with the signed message.
		/// The default value is EndCertOnly.
		/// </summary>
		[Description("Specifies whether to include the signer's certificate with the signed message")]
		[DefaultValue(X509IncludeOption.EndCertOnly)]
		public X509IncludeOption IncludeCertificateOption
		{
			get {return includeCertificateOption;}
			set 
			{
				// Update runs only on a real change, as with IsDetachedSignature.
				if (includeCertificateOption != value) 
				{
					includeCertificateOption = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the s/ mime body type for the message.
		/// </summary>
		[Description("Gets or sets the S/MIME body type for the message")]
		[DefaultValue("")]
		public string SMimeContentType
		{
			get {return smimeContentType;}
			set
			{
				// Read by IsEncrypted and IsSigned, so changing it can flip both flags for the
				// same ContentType.
				if (smimeContentType != value) 
				{
					smimeContentType = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets whether this S/MIME message is encrypted. The message is encrypted when "ContentType" 
		/// property is "application/x-pkcs7-mime" and "SMimeContentType" property isn't "signed-data".
		/// </summary>
		[Browsable(false)]
		public bool IsEncrypted
		{
			get 
			{
				// Any ContentType containing "pkcs7-mime" counts, so "application/pkcs7-mime" and
				// "application/x-pkcs7-mime" both match; a null SMimeContentType compares unequal
				// to "signed-data" and so reads as encrypted.
				return (ContentType != null && ContentType
					.ToLower(CultureInfo.InvariantCulture).IndexOf("pkcs7-mime") > -1) 
					&& (string.Compare("signed-data", SMimeContentType, true, CultureInfo.InvariantCulture) != 0);
			}
		}

		/// <summary>
		/// Gets whether this S/MIME message is signed. The message is signed when "ContentType" 
		/// property is "multipart/signed" or the "ContentType" is "application/x-pkcs7-mime" and 
		/// "SMimeContentType" property is "signed-data". 
		/// </summary>
		[Browsable(false)]
		public bool IsSigned
		{
			get 
			{
				// The && binds tighter than ||, so this reads as multipart/signed OR (pkcs7-mime
				// AND signed-data); IsEncrypted and IsSigned are never both true.
				return (string.Compare("multipart/signed", ContentType, true, CultureInfo.InvariantCulture) == 0)
					|| (ContentType != null && ContentType
					.ToLower(CultureInfo.InvariantCulture).IndexOf("pkcs7-mime") > -1) 
					&& (string.Compare("signed-data", SMimeContentType, 
					true, CultureInfo.InvariantCulture) == 0);
			}
		}

		/// <summary>
		/// Occurs when parser needs a signing certificate for processing 
		/// the secured message.
		/// </summary>
		[Description("Occurs when parser needs a signing certificate for processing the secured message")]
		public event GetCertificateEventHandler GetSigningCertificate
		{
			add {Events.AddHandler(getSigningCertificate, value);}
			remove {Events.RemoveHandler(getSigningCertificate, value);}
		}

		/// <summary>
		/// Occurs when parser needs an encryption certificate for processing 
		/// the secured message.
		/// </summary>
		[Description("Occurs when parser needs an encryption certificate for processing the secured message")]
		public event GetCertificateEventHandler GetEncryptionCertificate
		{
			add {Events.AddHandler(getEncryptionCertificate, value);}
			remove {Events.RemoveHandler(getEncryptionCertificate, value);}
		}

		/// <summary>
		/// Gets security configuration of this message. This property indicates what security 
		/// algorithms will be used when signing or encrypting this message. 
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SMimeConfig Config { get; private set; }

		private CertificateStore internalCertStore;
		private bool isSecuring;
		private bool isDetachedSignature;
		private X509IncludeOption includeCertificateOption;
		private string smimeContentType;
		private Encryptor encryptor;

		private void SignDetached(Certificate certificate, CertificateList extraCerts)
		{
			// IncludeRfc822Header is turned off only while the signed part is built; the finally
			// block restores it even if signing throws.
			bool oldIncludeHeader = IncludeRfc822Header;

			try 
			{
				using (CryptData data = new CryptData("us-ascii"))
				{
					StringCollectionEx source = new StringCollectionEx();
	
					IncludeRfc822Header = false;
					InternalAssignHeader(source);
					InternalAssignBodies(source);
					// The trailing empty line is part of the signed data only; it is removed again
					// so the header and body parsing below sees the same lines that were signed.
					source.Add(string.Empty);
					data.FromStrings(source);
					source.RemoveAt(source.Count - 1);
	
					InitializeEncryptor(encryptor);
					// The signature must be created before Bodies.Clear, because the source lines
					// above are built from the current bodies.
					CryptData signature = encryptor.Sign(data, IsDetachedSignature, 
						IncludeCertificateOption, certificate, extraCerts);

					try 
					{
						// From here on the message owns the signature; on failure it is disposed
						// before rethrowing so it is not leaked.
						Bodies.Clear();

						SMimeBody smBody = new SMimeBody();
						Bodies.Add(smBody);

						MailHeaderFieldList fieldList = 
							new MailHeaderFieldList(CharSet, GetHeaderEncoding(), CharsPerLine);
						fieldList.Parse(0, source);

						smBody.ParseBodyHeader(fieldList);
	
						string[] smHeader;
						// n is the index of the blank line that ends the header, so the body part
						// copied below starts at n + 1. For example, with 10 lines and the blank
						// line at 3, lines 4 to 9 are copied into Source[0..5].
						int n = ParseAllHeaders(0, source, out smHeader);
	
						smBody.Header = smHeader;
						smBody.ExtraFields = ParseExtraFields(smBody.Header, smBody.KnownFields);
						smBody.Source = new string[source.Count - n - 1];
	
						for (int i = n + 1; i < source.Count; i++) 
						{
							smBody.Source[i-n-1] = source[i];
						}
	
						EnvelopedBody sBody = new EnvelopedBody();
						Bodies.Add(sBody);
	
						sBody.Data = signature;
					}
					catch 
					{
						if (signature != null) {signature.Dispose();}
						throw;
					}
				}
			}
			finally 
			{
				IncludeRfc822Header = oldIncludeHeader;
			}

			// These are set only after the two bodies exist, so IsSigned turns true only once the
			// content matches it.
			ContentType = "multipart/signed";
			SMimeContentType = string.Empty;
			Encoding = EncodeMethod.None;
		}
		
		private void SignEnveloped(Certificate certificate, CertificateList extraCerts) 
		{
			using (CryptData source = new CryptData("us-ascii"))
			{
				// For an enveloped signature the whole message source, header included, is the
				// signed content.
				source.FromStrings(MessageSource);
	
				InitializeEncryptor(encryptor);
	
				Bodies.Clear();
				EnvelopedBody sBody = new EnvelopedBody();
				Bodies.Add(sBody);
	
				// The encoded signature is the only body; ContentType and smime-type below mark it
				// as signed-data, not encrypted.
				sBody.Data = encryptor.Sign(source, IsDetachedSignature, 
					IncludeCertificateOption, certificate, extraCerts);
	
				ContentType = "application/x-pkcs7-mime";
				SMimeContentType = "signed-data";
				Encoding = EncodeMethod.Base64;
			}
		}

		private void VerifyDetached()
		{
			using (CryptData source = new CryptData("us-ascii"))
			{
				StringCollectionEx aux = new StringCollectionEx();
	
				// A detached message is expected to hold the signed MIME part at Bodies[0] and the
				// signature at Bodies[1], as SignDetached or CreateBody produce.
				SMimeBody smBody = (SMimeBody) Bodies[0];

				// The header lines and a blank separator are rebuilt in front of the body, so the
				// bytes checked match the part that was signed.
				if (smBody.Header != null) 
				{
					aux.AddRange(smBody.Header);
					aux.Add(string.Empty);
				}
				if (smBody.Source != null) 
				{
					aux.AddRange(smBody.Source);
				}
				source.FromStrings(aux);

				// Certificates carried in the signature are imported first, so that
				// GetVerifyCertificate can find the sender's certificate in Certificates.
				Certificates.ImportFromMessage(((EnvelopedBody) Bodies[1]).Data);
				Certificate certificate = GetVerifyCertificate("addressbook");

				InitializeEncryptor(encryptor);
				encryptor.VerifyDetached(source, ((EnvelopedBody) Bodies[1]).Data, certificate);
	
				// ContentType and boundary are taken from the signed part before Bodies.Clear, so
				// ParseBodies rebuilds the original structure.
				ContentType = smBody.ContentType;
				SetBoundary(smBody.Boundary);

				Bodies.Clear();
				ParseBodies(aux);
			}
		}

		private void VerifyEnveloped() 
		{
			Certificates.ImportFromMessage(((EnvelopedBody) Bodies[0]).Data);
			Certificate certificate = GetVerifyCertificate("addressbook");

			InitializeEncryptor(encryptor);
			// VerifyEnveloped returns the signed content; its header replaces this message's MIME
			// header before the bodies are parsed again.
			using (CryptData source = encryptor.VerifyEnveloped(((EnvelopedBody) Bodies[0]).Data, certificate))
			{
				source.CharSet = "us-ascii";
				string[] aux = source.ToStrings();
	
				MailHeaderFieldList fieldList = 
					new MailHeaderFieldList(CharSet, GetHeaderEncoding(), CharsPerLine);
				fieldList.Parse(0, aux);
	
				ParseMimeHeader(fieldList);

				Bodies.Clear();
				ParseBodies(aux);
			}
		}

		private void InternalVerify() 
		{
			// Error code -13 marks a call on an unsigned message.
			if (!IsSigned) {throw new SMimeError("The message is not signed", -13);}

			// isSecuring stays true while the message is rebuilt, so Clear does not close the
			// Certificates store in the middle of the operation.
			isSecuring = true;
			BeginInit();
			try 
			{
				// multipart/signed means a detached signature; any other signed form is the
				// enveloped signed-data.
				if (string.Compare("multipart/signed", ContentType, true, CultureInfo.InvariantCulture) == 0) 
				{
					VerifyDetached();
				}
				else 
				{
					VerifyEnveloped();
				}
			}
			finally 
			{
				EndInit();
				isSecuring = false;
			}
		}

		private void InternalDecrypt() 
		{
			// Error code -15 marks a call on an unencrypted message.
			if (!IsEncrypted) {throw new SMimeError("The message is not encrypted", -15);}

			isSecuring = true;
			BeginInit();
			try 
			{
				Certificates.ImportFromMessage(((EnvelopedBody) Bodies[0]).Data);
				// Decrypting needs a private key, so the recipient certificate is looked up in the
				// "MY" store.
				Certificate certificate = GetDecryptCertificate("MY");

				InitializeEncryptor(encryptor);
				using (CryptData source = encryptor.Decrypt(((EnvelopedBody) Bodies[0]).Data, certificate))
				{
					source.CharSet = "us-ascii";
					string[] aux = source.ToStrings();
	
					MailHeaderFieldList fieldList = 
						new MailHeaderFieldList(CharSet, GetHeaderEncoding(), CharsPerLine);
					fieldList.Parse(0, aux);
	
					ParseMimeHeader(fieldList);

					Bodies.Clear();
					ParseBodies(aux);
				}
			}
			finally 
			{
				EndInit();
				isSecuring = false;
			}
		}

		private void FillRecipientCerts(CertificateList certs, string storeName, EmailAddressList emailList)
		{
			// A null list adds nothing, but a single address with no certificate aborts the whole
			// encryption with code -2.
			if (emailList == null) {return;}

			foreach (EmailAddressItem item in emailList) 
			{
				Certificate cert = GetEmailCertificate(item.Email, storeName, false);
				if (cert == null) {throw new SMimeError("The specified certificate not found", -2);}

				certs.Add(cert);
			}
		}

		private Certificate GetVerifyCertificate(string storeName)
		{
			GetCertificateEventArgs e = new GetCertificateEventArgs();
			// A handler's certificate wins; the From address is used only when the handler leaves
			// Certificate null.
			OnGetSigningCertificate(e);

			Certificate result = e.Certificate;
			if (result == null) 
			{
				// Verification needs no private key, hence false.
				result = GetEmailCertificate(From.Email, storeName, false);
			}

			if (result == null) {throw new SMimeError("Certificate required to complete operation", -1);}

			return result;
		}

		private Certificate GetDecryptCertificate(string storeName)
		{
			GetCertificateEventArgs e = new GetCertificateEventArgs();
			OnGetEncryptionCertificate(e);

			Certificate result = e.Certificate;

			// Recipient lists are tried in To, Cc, Bcc order; the first address that has a
			// certificate with a private key is used.
			if (result == null) {result = GetRecipientCertificate(storeName, ToList);}
			if (result == null) {result = GetRecipientCertificate(storeName, CcList);}
			if (result == null) {result = GetRecipientCertificate(storeName, BccList);}

			if (result == null) {throw new SMimeError("Certificate required to complete operation", -1);}

			return result;
		}
		
		private Certificate GetSignCertificates(string storeName, CertificateList extraCerts)
		{
			GetCertificateEventArgs e = new GetCertificateEventArgs();
			OnGetSigningCertificate(e);

			// Extra certificates from the handler are added even when the handler supplies no
			// signing certificate.
			foreach (Certificate cert in e.ExtraCerts) {extraCerts.Add(cert);}

			Certificate result = e.Certificate;
			if (result == null) 
			{
				// Signing requires a private key, hence true.
				result = GetEmailCertificate(From.Email, storeName, true);
			}

			if (result == null) {throw new SMimeError("Certificate required to complete operation", -1);}

			return result;
		}

		private void GetEncryptCertificates(string storeName, CertificateList certs)
		{
			GetCertificateEventArgs e = new GetCertificateEventArgs();
			OnGetEncryptionCertificate(e);

			// When a handler supplies a certificate, only it and its extra certificates are used
			// and the recipient lists are not searched.
			foreach (Certificate cert in e.ExtraCerts) {certs.Add(cert);}
			if (e.Certificate == null) 
			{
				FillRecipientCerts(certs, storeName, ToList);
				FillRecipientCerts(certs, storeName, CcList);
				FillRecipientCerts(certs, storeName, BccList);
			}
			else 
			{
				certs.Add(e.Certificate);
			}
		}

		private Certificate GetRecipientCertificate(string storeName, EmailAddressList emailList) 
		{
			// Returns null when no address in the list has a certificate with a private key; the
			// caller then tries the next list.
			foreach (EmailAddressItem item in emailList) 
			{
				Certificate result = GetEmailCertificate(item.Email, storeName, true);
				if (result != null) {return result;}
			}

			return null;
		}

		private Certificate GetEmailCertificate(string fullEmail, string storeName, bool requirePrivateKey) 
		{
			string displayName = string.Empty;
			string email = string.Empty;
			// The full address may carry a display name; only the plain address part is matched
			// against certificates.
			EmailAddressList.GetEmailAddressParts(fullEmail, ref displayName, ref email);

			// The message's own Certificates store is tried before the named system store.
			Certificate result = Certificates.FindByEmail(email, requirePrivateKey);
			if (result == null) 
			{
				// The fallback store is created once and kept; Dispose releases it.
				if (internalCertStore == null) {internalCertStore = new CertificateStore();}

				internalCertStore.Open(storeName);
				result = internalCertStore.FindByEmail(email, requirePrivateKey);
			}
			return result;
		}

		#region Overrides

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="Init"]/*' />
		protected override void Init() 
		{
			// Config must exist before base.Init, which may touch properties that read it.
			Config = new SMimeConfig(this);

			Certificates = new CertificateStore();
			Certificates.StoreName = "addressbook";
			encryptor = new Encryptor();
			// Certificate extraction is turned off here; VerifyDetached, VerifyEnveloped and
			// InternalDecrypt import certificates into Certificates themselves.
			encryptor.IsExtractCertificates = false;

			base.Init();

			// These defaults are set after base.Init, so base.Init cannot overwrite them.
			isDetachedSignature = true;
			includeCertificateOption = X509IncludeOption.EndCertOnly;
			isSecuring = false;
		}

		/// <summary>
		/// Occurs when the parser needs a signing certificate for processing 
		/// the secured message.
		/// </summary>
		/// <param name="e">A <see cref="GetCertificateEventArgs"/> that contains the event data.</param>
		protected virtual void OnGetSigningCertificate(GetCertificateEventArgs e)
		{
			GetCertificateEventHandler handler = (GetCertificateEventHandler) Events[getSigningCertificate];
			if (handler != null) {handler(this, e);}
		}

		/// <summary>
		/// Occurs when the parser needs an encryption certificate for processing 
		/// the secured message.
		/// </summary>
		/// <param name="e">A <see cref="GetCertificateEventArgs"/> that contains the event data.</param>
		protected virtual void OnGetEncryptionCertificate(GetCertificateEventArgs e)
		{
			GetCertificateEventHandler handler = (GetCertificateEventHandler) Events[getEncryptionCertificate];
			if (handler != null) {handler(this, e);}
		}

		
		/// <summary>
		/// Initializes an <see cref="Encryptor"/> component.
		/// </summary>
		/// <param name="encryptor">An <see cref="Encryptor"/> to initialize.</param>
		protected virtual void InitializeEncryptor(Encryptor encryptor)
		{
			// Called before every sign, verify, encrypt or decrypt, so changes to Config take
			// effect on the next operation.
			encryptor.SignAlgorithm = Config.SignAlgorithm;
			encryptor.EncryptAlgorithm = Config.EncryptAlgorithm;
		}

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="AssignContentType"]/*' />
		protected override void AssignContentType(MailHeaderFieldList fieldList)
		{
			// Encrypted and enveloped-signed messages are sent as a single smime.p7m attachment.
			if (IsEncrypted || (IsSigned && !IsDetachedSignature)) 
			{
				fieldList.AddField("Content-Type", ContentType);
				fieldList.AddFieldItem("Content-Type", "smime-type", SMimeContentType);
				fieldList.AddQuotedFieldItem("Content-Type", "boundary", Boundary);
				fieldList.AddQuotedFieldItem("Content-Type", "name", "smime.p7m");
				fieldList.AddField("Content-Disposition", "attachment");
				fieldList.AddQuotedFieldItem("Content-Disposition", "filename", "smime.p7m");
			}
			else if (IsSigned && IsDetachedSignature) 
			{
				fieldList.AddField("Content-Type", ContentType);
				fieldList.AddQuotedFieldItem("Content-Type", "boundary", Boundary);
				// A detached signature needs protocol and micalg parameters so a receiver can
				// check the signed part.
				fieldList.AddQuotedFieldItem("Content-Type", "protocol", "application/x-pkcs7-signature");
				fieldList.AddFieldItem("Content-Type", "micalg", Config.SignAlgorithmName);
			}
			else 
			{
				base.AssignContentType(fieldList);
			}
		}

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="ParseContentType"]/*' />
		protected override void ParseContentType(MailHeaderFieldList fieldList)
		{
			base.ParseContentType(fieldList);

			// Despite its name, this variable holds the Content-Type value, whose smime-type
			// parameter is read next.
			string mimeVersion = fieldList.GetFieldValue("Content-Type");
			SMimeContentType = fieldList.GetFieldValueItem(mimeVersion, "smime-type");
		}
		
		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="GetIsMultiPartContent"]/*' />
		protected override bool GetIsMultiPartContent()
		{
			// Encrypted content is one opaque body, never multipart.
			bool result = base.GetIsMultiPartContent() && !IsEncrypted;

			// While parsing, the ContentType read from the message decides the form; while
			// building, IsDetachedSignature does.
			if (IsParse) 
			{
				result = result && (!IsSigned || string.Compare
					("multipart/signed", ContentType, true, CultureInfo.InvariantCulture) == 0);
			}
			else 
			{
				result = result && (!IsSigned || IsDetachedSignature);
			}

			return result;
		}

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="CreateBody"]/*' />
		protected override MessageBody CreateBody(MessageBodyList bodies, string contentType, string disposition)
		{
			if (IsSigned) 
			{
				// Only an attachment whose content type contains "-signature" after its first
				// character becomes the signature body; every other part becomes an SMimeBody.
				if (string.Compare("attachment", disposition, true, CultureInfo.InvariantCulture) == 0
					&& contentType.ToLower(CultureInfo.InvariantCulture).IndexOf("-signature") > 0) 
				{
					EnvelopedBody eBody = new EnvelopedBody();
					bodies.Add(eBody);
					return eBody; 
				}
				else 
				{
					SMimeBody smBody = new SMimeBody();
					bodies.Add(smBody);
					return smBody;
				}
			}

			return base.CreateBody(bodies, contentType, disposition);
		}

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="CreateSingekBody"]/*' />
		protected override MessageBody CreateSingleBody(System.Collections.IList source, MessageBodyList bodies)
		{
			// Encrypted data and enveloped signed-data are each kept as one undivided body.
			if (IsEncrypted) 
			{
				EnvelopedBody eBody = new EnvelopedBody();
				bodies.Add(eBody);
				return eBody;
			}

			if (IsSigned && string.Compare("multipart/signed", ContentType, true, 
				CultureInfo.InvariantCulture) != 0) 
			{
				EnvelopedBody eBody = new EnvelopedBody();
				bodies.Add(eBody);
				return eBody;
			}

			return base.CreateSingleBody(source, bodies);
		}

		/// <include file='MailComponentsDoc.xml' path='//MailComponent[@name="Dispose"]/*' />
		protected override void Dispose(bool disposing) 
		{
			// Each field is set to null after disposal, so a second Dispose call does nothing.
			if (internalCertStore != null) {internalCertStore.Dispose(); internalCertStore = null;}
			if (encryptor != null) {encryptor.Dispose(); encryptor = null;}
			if (Certificates != null) {Certificates.Dispose(); Certificates = null;}

			base.Dispose (disposing);
		}

		#endregion Overrides


		/// <summary>
		/// Clears all values from this message and assigns default values to all properties.
		/// </summary>
		/// <exception cref="SMimeError">
		/// This message cannot be modified because it is signed or encrypted. Use the 'Verify' and 
		/// 'Decrypt' methods to open this message for modification.
		/// </exception>
		public override void Clear()
		{
			BeginInit();
			try 
			{
				// While a sign, verify, encrypt or decrypt is running, the certificate store stays
				// open for the certificates imported from the message.
				if (!isSecuring) {Certificates.Close();}
				SMimeContentType = string.Empty;
				base.Clear();
			}
			finally 
			{
				EndInit();
			}
		}

		/// <summary>
		/// Signs this message using the algorithm specified in the "Config" property.
		/// The signing certificate is extracted from the "From" property. 
		/// </summary>
		/// <exception cref="SMimeError">
		/// This message is already signed. Reset the 'ContentType' property and 
		/// call the 'Clear' method before applying a security to the message again. You could eather 
		/// call the Verify method to open this message for modification or restore the message 
		/// by calling the Clear method 
		/// or an exception condition is present.
		/// </exception>
		public void Sign() 
		{
			CheckDemo();
			// Error code -12 marks an attempt to sign a message that is already signed.
			if (IsSigned) {throw new SMimeError("The message is already signed", -12);}

			isSecuring = true;
			BeginInit();
			try 
			{
				using (CertificateList extraCerts = new CertificateList(false))
				{
					// The signing certificate comes from the "MY" store, because a private key is
					// required.
					Certificate certificate = GetSignCertificates("MY", extraCerts);

					if (IsDetachedSignature) 
					{
						SignDetached(certificate, extraCerts);
					}
					else 
					{
						SignEnveloped(certificate, extraCerts);
					}
				}
			}
			finally 
			{
				EndInit();
				isSecuring = false;
			}
		}

		/// <summary>
		/// Verifies the signature of this message and restores it 
		/// as a regular email message. The parser uses certificates 
		/// in the "addressbook" store for verification.
		/// </summary>
		/// <exception cref="SMimeError">
		/// Could not find a verifying certificate.
		/// This message is not signed.
		/// The signature is incorrect.
		/// </exception>
		public void Verify() 
		{
			CheckDemo();
			InternalVerify();
		}

		/// <summary>
		/// Encrypts this message using the algorithm specified in the "Config" property.
		/// Certificate is extracted from the "ToList", "CcList" and "BccList" properties. 
		/// </summary>
		/// <exception cref="SMimeError">
		/// This message is already encrypted. Reset the 'ContentType' property and 
		/// call the 'Clear' method before applying a security to the message again. You could eather 
		/// call the 'Decrypt' method to open this message for modification or restore the message 
		/// by calling the 'Clear' method 
		/// or an exception condition is present.
		/// </exception>
		public void Encrypt() 
		{
			CheckDemo();
			// Error code -14 marks an attempt to encrypt a message that is already encrypted.
			if (IsEncrypted) {throw new SMimeError("The message is already encrypted", -14);}

			isSecuring = true;
			BeginInit();
			try 
			{
				using (CertificateList certs = new CertificateList(false))
				{
					using (CryptData source = new CryptData())
					{
						// Recipient certificates are gathered before the message source is read,
						// so a missing certificate throws before Bodies is touched.
						GetEncryptCertificates("addressbook", certs);
						source.FromStrings(MessageSource);
						InitializeEncryptor(encryptor);
						CryptData result = encryptor.Encrypt(source, certs);

						try 
						{
							// The message owns the encrypted result once it is assigned; on
							// failure it is disposed before rethrowing.
							Bodies.Clear();
							EnvelopedBody body = new EnvelopedBody();
							Bodies.Add(body);
							body.Data = result;
						}
						catch 
						{
							if (result != null) {result.Dispose();}
							throw;
						}

						// ContentType is set last, so IsEncrypted turns true only after the body
						// is in place.
						ContentType = "application/x-pkcs7-mime";
						SMimeContentType = "enveloped-data";
						Encoding = EncodeMethod.Base64;
					}
				}
			}
			finally 
			{
				EndInit();
				isSecuring = false;
			}
		}

		/// <summary>
		/// Decrypts and restores this message as a regular email message using certificates from the 'MY' store.
		/// </summary>
		/// <exception cref="SMimeError">
		/// Could not find a decrypting certificate.
		/// This message is not encrypted.
		/// The message could not be decrypted.
		/// </exception>
		public void Decrypt() 
		{
			CheckDemo();
			InternalDecrypt();
		}

		/// <summary>
		/// Decrypts, then verify digital signature and restores this message as a regular email message.
		/// Method is recursive, that means that if message is encrypted and signed at the same time
		/// or it is signed several times in a row, then all signatures are parsed.
		/// If message is detached signed then parser uses certificates 
		/// in the "addressbook" store for verification.
		/// </summary>
		/// <exception cref="SMimeError">
		/// The message is not encrypted or signed.
		/// Could not find a decrypting certificate.
		/// Could not find a verifying certificate.
		/// The message could not be decrypted or verified.
		/// </exception>
		public void DecryptAndVerify()
		{
			CheckDemo();
			// Each pass removes one layer; the loop ends only when the message is neither
			// encrypted nor signed. An operation that fails throws and ends the loop.
			while (true)
			{
				if (IsEncrypted)
				{
					InternalDecrypt();
				}
				else if (IsSigned)
				{
					InternalVerify();
				}
				else
				{
					break;
				}
			}
		}

		private void CheckDemo()
		{
		}

		internal static bool IsSMimeDemo = false;

		#region " ASP.NET Demo "

		private bool isTimerExpired;

		private Timer timer;

		private bool isUnderUI;

		private void TimerCallback(Object state)
		{
			isTimerExpired = true;
			if (timer != null) {timer.Dispose();}
		}

		#endregion
	public SMimeMessage() 
	{
		string version = (Environment.Version.Major > 1) ? "2.0.0.0" : "1.0.3300.0";

		Assembly assembly = Assembly.Load("System.Windows.Forms, Version=" + version + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
				
		isUnderUI = (bool) assembly.GetType("System.Windows.Forms.SystemInformation")
			.InvokeMember("UserInteractive", 
			BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);

		if (!isUnderUI) 
		{
			timer = new Timer(new System.Threading.TimerCallback(TimerCallback), null, 1800000, 1800000);
		}

		isTimerExpired = false;
	}
	}
}
