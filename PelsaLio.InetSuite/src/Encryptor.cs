using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.Threading;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Encryptor component provides you with a generic interface
	/// to encrypt / sign your data using Microsoft Cryptographic Library
	/// (see MSDN "About Cryptography" for more details).
	/// To use this component you should have Microsoft Cryptographic Library
	/// support on your machine.
	/// </summary>
	[ToolboxBitmap( typeof( Encryptor ), "Resources.Encryptor.bmp" )]
	public class Encryptor : Component
	{
		private static readonly object progress = new object();

		private CertificateStore certificateStore;
		private Timer timer;
		private bool isTimerExpired;
		private bool isUnderUI;

		internal static bool IsDemo = false;

		public CertificateStore ExtractedCertificates { get; private set; }

		public Oid ExtractedAlgorithm { get; private set; }

        void CheckCertificate(Certificate certificate)
		{
			if (certificate == null)
			{
				throw new CryptError( 
					"The specified certificate not found",
					-2 );
			}
		}

        void CheckCertificates(CertificateList certificates)
        {
            if (certificates.Count == 0)
            {
                throw new CryptError( 
                    "The specified certificate not found",
					-2);
            }
        }

        Certificate FindCertificate(CertificateStore store, string certificate, bool requirePrivateKey)
        {
            Certificate result = store.FindByEmail(certificate, requirePrivateKey); 
            if (result == null)
            {
                result = store.FindByIssuedTo(certificate, requirePrivateKey); 
            }
            if (result == null)
            {
                result = store.FindBySerialNo(certificate, string.Empty, requirePrivateKey); 
            }
            if (result == null)
            {
                result = store.FindByThumbprint(certificate, requirePrivateKey); 
            }
            if (result == null)
            {
                result = store.FindBySKI(certificate, requirePrivateKey); 
            }
            if (result == null)
            {
                result = store.FindBySubject(certificate, requirePrivateKey); 
            }
            return result;
        }

        Oid ExtractHashAlgorithm(SignedCms signedCms)
		{
            if (signedCms.SignerInfos.Count > 0)
            {
           		ExtractedAlgorithm = signedCms.SignerInfos[0].DigestAlgorithm;
            	return ExtractedAlgorithm;
            }
            
            return null;
		}

        Oid ExtractEncryptionAlgorithm(EnvelopedCms envelopedCms)
        {
            Oid result = null;
            AlgorithmIdentifier enc = envelopedCms.ContentEncryptionAlgorithm;

            if (enc != null)
            {
                result = enc.Oid;
            }

            ExtractedAlgorithm = result;
            return ExtractedAlgorithm;
        }

		/// <summary>
		/// When overridden in a derived class, returns a certificate store object by store name
		/// </summary>
		protected virtual CertificateStore GetCertificateStore(string storeName)
		{
			if (certificateStore == null)
			{
				certificateStore = new CertificateStore();
				certificateStore.Open(storeName);
			}

			if (certificateStore.StoreName != storeName)
			{
				certificateStore.Open(storeName);
			}

			return certificateStore;
		}

		/// <summary>
		/// When overridden in derived class, provides simple way to specify certificate by store and certificate names
		/// </summary>
		protected virtual Certificate GetCertificate(string storeName, string certificate, bool requirePrivateKey)
		{
			if ((StringUtils.IsEmpty(storeName)) || (StringUtils.IsEmpty(certificate)))
			{
				return null;
			}
			
			return FindCertificate(GetCertificateStore(storeName), certificate, requirePrivateKey);
		}

		/// <summary>
		/// When overridden in derived class, provides simple way to extract certificate from extracted message
		/// </summary>
		protected virtual Certificate GetExtractedCertificate()
		{
			Certificate result = FindCertificate(ExtractedCertificates, SignCertificate, false);
			if (result == null)
			{
				result = ExtractedCertificates.Items.GetTopInChain();
			}

			if (result == null && ExtractedCertificates.Items.Count > 0)
			{
				result = ExtractedCertificates.Items[0];
			}

			return result;
		}

		/// <summary>
		/// Occurs when encrypt / decrypt is processed
		/// </summary>
		[Description("Occurs when encrypt / decrypt is processed")]
		public event ProgressEventHandler Progress
		{
			add { Events.AddHandler( progress, value ); }
			remove { Events.RemoveHandler( progress, value ); }
		}
		
		/// <summary>
		/// Raises the Progress event
		/// </summary>
		/// <param name="e">A ProgressEventArgs object that contains the event data</param>
		protected virtual void OnProgress( ProgressEventArgs e )
		{
			ProgressEventHandler h = (ProgressEventHandler) Events[progress];
			if (h != null)
			{
				h( this, e );
			}
		}

		/// <summary>
		/// Releases all resources used by the component
		/// </summary>
		/// <param name="disposing">Whether the object is disposed explicitly.</param>
		protected override void Dispose(bool disposing)
		{
			if (ExtractedCertificates != null)
			{
				ExtractedCertificates.Dispose();
				ExtractedCertificates = null;
			}

			base.Dispose(disposing);
		}

		private void CheckDemo()
		{
		}
		
		private void TimerCallback(Object state)
		{
			isTimerExpired = true;
			if (timer != null)
			{
				timer.Dispose();
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the Encryptor class
		/// </summary>
		public Encryptor()
		{
			string version = (System.Environment.Version.Major > 1) ? 
				"2.0.0.0" :
				"1.0.3300.0";
			
			Assembly asm = Assembly.Load("System.Windows.Forms, " + 
				"Version=" + version +
				", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			
			object obj = asm.GetType("System.Windows.Forms.SystemInformation").InvokeMember(
					"UserInteractive", 
					BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, 
					null, 
					null, 
					null);

			isUnderUI = (bool) obj;

			if (!isUnderUI)
			{
				timer = new Timer(TimerCallback, null, 30 * 60 * 1000, 30 * 60 * 1000);
			}

			isTimerExpired = false;
			
			certificateStore = null;
			ExtractedCertificates = new CertificateStore();
			ExtractedCertificates.StoreName = "addressbook";
			
			SignStore = "";
			EncryptStore = "";
			SignCertificate = "";
			EncryptCertificate = "";
			SignAlgorithm = "2.16.840.1.101.3.4.2.3";
            EncryptAlgorithm = "2.16.840.1.101.3.4.1.42";
			
			IsExtractCertificates = true;
			IsVerifyCertificates = false;

			ExtractedAlgorithm = null;
		}
		
		/// <summary>
		/// Closes all internal certificate stores
		/// </summary>
		public virtual void Close()
		{
			if (certificateStore != null)
			{
				certificateStore.Close();
			}
			ExtractedCertificates.Close();

			ExtractedAlgorithm = null;
		}

		/// <summary>
		/// Digitally signs specified file. Resulting message
		/// contains original data. You can specify whether the resulting 
		/// message will contain 
		/// the original data (detached signature == false) .
		/// Else the resulting file will only contain digital signature.
		/// </summary>
		/// <param name="sourceFile">File to be signed. </param>
		/// <param name="destinationFile">Output file. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be 
		/// detached. </param>
		public void Sign(string sourceFile, string destinationFile, 
			bool detachedSignature)
		{
			using (Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (Stream destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					Sign(source, destination, detachedSignature);
				}
			}
		}
	
		/// <summary>
		/// Digitally signs specified file. Resulting message
		/// contains original data. You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting file will only contain digital signature.
		/// </summary>
		/// <param name="source">File to be signed. </param>
		/// <param name="destination">Output file. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be 
		/// detached. </param>
		/// <remarks>
		/// Before this method is called 
		/// <see cref="SignStore">SignStore</see>
		/// and
		/// <see cref="SignCertificate">SignCertificate</see>
		/// must be specified.
		/// If not the method will fail. </remarks>
		public void Sign(Stream source, Stream destination, 
			bool detachedSignature)
		{
			Sign( source, destination, detachedSignature, 
				X509IncludeOption.EndCertOnly,
				GetCertificate( SignStore, SignCertificate, true ),
				null );
		}
		
		/// <summary>
		/// Digitally signs specified file. Resulting message
		/// contains original data. You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting file will only contain digital signature.
		/// </summary>
		/// <param name="source">File to be signed. </param>
		/// <param name="destination">Output file. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be 
		/// detached. </param>
		/// <param name="includeCertificate">Specify whether to include only the end 
		/// certificate, the certificate chain, or to obtain no certificate.</param>
		/// <param name="certificate">The certificate used to compute a signature</param>
		/// <param name="certificates">The certificates to include with the signature</param>
		public void Sign(Stream source, Stream destination, bool detachedSignature, 
			X509IncludeOption includeCertificate, Certificate certificate, CertificateList certificates)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				CryptData signature = null;
				try
				{
					signature = Sign( data, detachedSignature, includeCertificate, certificate, certificates );
					signature.ToStream( destination );
				}
				finally
				{
					if (signature != null)
					{
						signature.Dispose();
					}
				}
			}

			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
		}

		/// <summary>
		/// Digitally signs specified message. 
		/// Resulting message
		/// contains original data. 
		/// You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting buffer will only contain digital signature.
		/// </summary>
		/// <param name="data">Buffer to be signed. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be detached. </param>
		/// <param name="includeCertificate">Specify whether to include only the end 
		/// certificate, the certificate chain, or to obtain no certificate.</param>
		/// <param name="certificate">The certificate used to compute a signature</param>
		public CryptData Sign(CryptData data, bool detachedSignature, 
			X509IncludeOption includeCertificate, Certificate certificate)
		{
			using (CertificateList extra = new CertificateList(false))
			{
				return Sign(data, detachedSignature, includeCertificate, certificate, extra);
			}
		}

		/// <summary>
		/// Digitally signs specified message. 
		/// Resulting message
		/// contains original data. 
		/// You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting buffer will only contain digital signature.
		/// </summary>
		/// <param name="data">Buffer to be signed. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be detached. </param>
		/// <param name="includeCertificate">Specify whether to include only the end 
		/// certificate, the certificate chain, or to obtain no certificate.</param>
		/// <param name="certificate">The certificate used to compute a signature</param>
		public CryptData Sign(CryptData data, bool detachedSignature, 
			X509IncludeOption includeCertificate, Certificate certificate, CertificateList extraCerts)
		{
			CryptData result = new CryptData();

			try
			{
				byte[] signature = Sign(data.ToBytes(), detachedSignature, includeCertificate, certificate, extraCerts);
				result.FromBytes(signature);
				return result;
			}
			catch (Exception)
			{
				result.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Digitally signs specified message. 
		/// Resulting message
		/// contains original data. 
		/// You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting buffer will only contain digital signature.
		/// </summary>
		/// <param name="data">Buffer to be signed. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be detached. </param>
		/// <param name="includeCertificate">Specify whether to include only the end 
		/// certificate, the certificate chain, or to obtain no certificate.</param>
		/// <param name="certificate">The certificate used to compute a signature</param>
		public byte[] Sign(byte[] data, bool detachedSignature, 
			X509IncludeOption includeCertificate, Certificate certificate)
		{
			using (CertificateList extra = new CertificateList(false))
			{
				return Sign(data, detachedSignature, includeCertificate, certificate, extra);
			}
		}

		/// <summary>
		/// Digitally signs specified message. 
		/// Resulting message
		/// contains original data. 
		/// You can specify whether the resulting 
		/// message will contain the original data (detached signature == false) 
		/// Else the resulting buffer will only contain digital signature.
		/// </summary>
		/// <param name="data">Buffer to be signed. </param>
		/// <param name="detachedSignature">Specifies whether output
		/// message will be detached. </param>
		/// <param name="includeCertificate">Specify whether to include only the end 
		/// certificate, the certificate chain, or to obtain no certificate.</param>
		/// <param name="certificate">The certificate used to compute a signature</param>
		public byte[] Sign(byte[] data, bool detachedSignature, 
			X509IncludeOption includeCertificate, Certificate certificate, CertificateList extraCerts)
		{
			CheckDemo();
			CheckCertificate(certificate);

			SignedCms signedCms = new SignedCms(new ContentInfo(data), detachedSignature);
			CmsSigner cmsSigner = new CmsSigner();
			cmsSigner.Certificate = new X509Certificate2(certificate.ContextPtr);
			if (includeCertificate != X509IncludeOption.None && extraCerts != null)
			{
				foreach (Certificate extra in extraCerts) 
				{
					cmsSigner.Certificates.Add(new X509Certificate2(extra.ContextPtr));
				}
			}
			cmsSigner.IncludeOption = includeCertificate;
			cmsSigner.DigestAlgorithm = new Oid(SignAlgorithm);
			signedCms.ComputeSignature(cmsSigner, true);
			return signedCms.Encode();
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with enveloped signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="sourceFile">Message with enveloped signature. </param>
		/// <param name="destinationFile">Output file.</param>
		public void VerifyEnveloped(string sourceFile, string destinationFile)
		{
			using (Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (Stream destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					VerifyEnveloped(source, destination);
				}
			}
		}
	
		/// <summary>
		/// Verifies signature of
		/// specified message with enveloped signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="source">Message with enveloped signature. </param>
		/// <param name="destination">Output file. </param>
		/// <remarks> Before this method is called 
		/// <see cref="SignStore">SignStore</see>
		/// and
		/// <see cref="SignCertificate">SignCertificate</see>
		/// must be specified.
		/// If not the method will fail. </remarks>
		public void VerifyEnveloped(Stream source, Stream destination)
		{
			VerifyEnveloped(source, destination, GetCertificate(SignStore, SignCertificate, false));
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with enveloped signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="source">Message with enveloped signature. </param>
		/// <param name="destination">Output file. </param>
		public void VerifyEnveloped(Stream source, Stream destination, Certificate certificate)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				CryptData verified = null;
				try
				{
					verified = VerifyEnveloped( data, certificate );
					verified.ToStream( destination );
				}
				finally
				{
					if (verified != null)
					{
						verified.Dispose();
					}
				}
			}

			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with enveloped signature.
		/// Returned buffer contains original data only.
		/// </summary>
		/// <param name="data">Message with enveloped signature. </param>
		/// <param name="certificate">Verifying certificate. </param>
		public CryptData VerifyEnveloped(CryptData data, Certificate certificate)
		{
			CryptData result = new CryptData();
			try
			{
				byte[] signature = VerifyEnveloped(data.ToBytes(), certificate);
				result.FromBytes(signature);
				return result;
			}
			catch
			{
				result.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with enveloped signature.
		/// Returned buffer contains original data only.
		/// </summary>
		/// <param name="data">Message with enveloped signature. </param>
		/// <param name="certificate">Verifying certificate. </param>
		public byte[] VerifyEnveloped(byte[] data, Certificate certificate)
		{
			CheckDemo();

			if (IsExtractCertificates)
			{
				ExtractCertificates( data );
			}

			Certificate signatory = certificate;
			if (signatory == null)
			{
				signatory = GetExtractedCertificate();
			}

			CheckCertificate( signatory );

			SignedCms signedCms = new SignedCms();
			signedCms.Decode(data);

			ExtractHashAlgorithm(signedCms);

			X509Certificate2Collection cms = new X509Certificate2Collection();
			cms.Add(new X509Certificate2(signatory.ContextPtr));

			signedCms.CheckSignature(cms, !IsVerifyCertificates);
			signedCms.CheckHash();
			if (certificate != null)
			{
				foreach (SignerInfo signerInfo in signedCms.SignerInfos)
				{
					if (signerInfo.Certificate != null && !string.Equals(signerInfo.Certificate.Thumbprint, cms[0].Thumbprint, StringComparison.OrdinalIgnoreCase))
					{
						throw new CryptographicException("The message is not signed by the specified certificate");
					}
				}
			}
			return signedCms.ContentInfo?.Content;
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with detached signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="sourceFile">Message with detached signature. </param>
		public void VerifyDetached(string sourceFile, string signatureFile)
		{
			using (Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (Stream signature = new FileStream(signatureFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					VerifyDetached(source, signature);
				}
			}
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with detached signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="source">Message with detached signature. </param>
		/// <param name="signature">Option parameter.
		/// Specifies another detached signature.</param>
		/// <remarks> Before this method is called 
		/// <see cref="SignStore">SignStore</see>
		/// and
		/// <see cref="SignCertificate">SignCertificate</see>
		/// must be specified.
		/// If not the method will fail. </remarks>
		public void VerifyDetached(Stream source, Stream signature)
		{
			VerifyDetached(source, signature, GetCertificate(SignStore, SignCertificate, false));
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with detached signature.
		/// Created verified file contains original data only.
		/// </summary>
		/// <param name="source">Message with detached signature. </param>
		/// <param name="signature">Option parameter.
		/// Specifies another detached signature.</param>
		public void VerifyDetached(Stream source, Stream signature, Certificate certificate)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				using (CryptData signatureData = new CryptData())
				{
					signatureData.FromStream( signature );
					VerifyDetached( data, signatureData, certificate );
				}
			}

			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
		}
		
		/// <summary>
		/// Verifies signature of
		/// specified message with detached signature.
		/// </summary>
		/// <param name="data">Message with detached signature. </param>
		/// <param name="signature">Option parameter.
		/// Specifies another detached signature.</param>
		/// <param name="certificate">Verifying certificate. </param>
		public void VerifyDetached(CryptData data, CryptData signature, Certificate certificate)
		{
			VerifyDetached(data.ToBytes(), signature.ToBytes(), certificate);
		}

		/// <summary>
		/// Verifies signature of
		/// specified message with detached signature.
		/// </summary>
		/// <param name="data">Message with detached signature. </param>
		/// <param name="signature">Option parameter.
		/// Specifies another detached signature.</param>
		/// <param name="certificate">Verifying certificate. </param>
		public void VerifyDetached(byte[] data, byte[] signature, Certificate certificate)
		{
			CheckDemo();

			if (IsExtractCertificates)
			{
				ExtractCertificates( signature );
			}

			Certificate signatory = certificate;
			if (signatory == null)
			{
				signatory = GetExtractedCertificate();
			}

			CheckCertificate( signatory );

			SignedCms signedCms = new SignedCms(new ContentInfo(data), true);
			signedCms.Decode(signature);

			ExtractHashAlgorithm(signedCms);

			X509Certificate2Collection cms = new X509Certificate2Collection();
			cms.Add(new X509Certificate2(signatory.ContextPtr));

			signedCms.CheckSignature(cms, !IsVerifyCertificates);
			signedCms.CheckHash();
			if (certificate != null)
			{
				foreach (SignerInfo signerInfo in signedCms.SignerInfos)
				{
					if (signerInfo.Certificate != null && !string.Equals(signerInfo.Certificate.Thumbprint, cms[0].Thumbprint, StringComparison.OrdinalIgnoreCase))
					{
						throw new CryptographicException("The message is not signed by the specified certificate");
					}
				}
			}
		}

		/// <summary>
		/// Encrypts specified file.
		/// </summary>
		/// <param name="sourceFile">Source file. </param>
		/// <param name="destinationFile">Destination file. </param>
		public void Encrypt(string sourceFile, string destinationFile)
		{
			using (Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (Stream destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					Encrypt(source, destination);
				}
			}
		}
	
		/// <summary>
		/// Encrypts specified file.
		/// </summary>
		/// <param name="source">Source file. </param>
		/// <param name="destination">Destination file. </param>
		/// <remarks> Before this method is called 
		/// <see cref="EncryptStore">EncryptStore</see>
		/// and
		/// <see cref="EncryptCertificate">EncryptCertificate</see>
		/// must be specified.
		/// If not the method will fail. </remarks>
		public void Encrypt(Stream source, Stream destination)
		{
			using (CertificateList certs = new CertificateList(false))
			{
				Certificate certificate = GetCertificate( EncryptStore, EncryptCertificate, false );
				CheckCertificate( certificate );
				certs.Add( certificate );
				Encrypt( source, destination, certs );
			}
		}

		/// <summary>
		/// Encrypts specified file.
		/// </summary>
		/// <param name="source">Source file.</param>
		/// <param name="destination">Destination file.</param>
		/// <param name="certificates">The pool of certificates</param>
		public void Encrypt(Stream source, Stream destination, CertificateList certificates)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				CryptData encrypted = null;
				try
				{
					encrypted = Encrypt( data, certificates );
					encrypted.ToStream( destination );
				}
				finally
				{
					if (encrypted != null)
					{
						encrypted.Dispose();
					}
				}
			}

			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
		}

		/// <summary>
		/// Encrypts specified message and returns encrypted buffer.
		/// </summary>
		/// <param name="data">Message to be encrypted. </param>
		/// <param name="certificate">Encrypting certificate. </param>
		public CryptData Encrypt(CryptData data, Certificate certificate)
		{
			CheckCertificate(certificate);
			using (CertificateList certs = new CertificateList(false))
			{
				certs.Add(certificate);
				return Encrypt(data, certs);
			}
		}
		
		/// <summary>
		/// Encrypts specified message and returns encrypted buffer.
		/// </summary>
		/// <param name="data">Message to be encrypted. </param>
		/// <param name="certificate">Encrypting certificate. </param>
		public byte[] Encrypt(byte[] data, Certificate certificate)
		{
			CheckCertificate(certificate);
			using (CertificateList certs = new CertificateList(false))
			{
				certs.Add(certificate);
				return Encrypt(data, certs);
			}
		}

		/// <summary>
		/// Encrypts specified message and returns encrypted buffer.
		/// </summary>
		/// <param name="data">Message to be encrypted. </param>
		/// <param name="certificates">Encrypting certificates. </param>
		public CryptData Encrypt(CryptData data, CertificateList certificates)
		{
			CryptData result = new CryptData();
			try
			{
				byte[] encrypted = Encrypt(data.ToBytes(), certificates);
				result.FromBytes(encrypted);
				return result;
			}
			catch
			{
				result.Dispose();
				throw;
			}
		}
		
		/// <summary>
		/// Encrypts specified message and returns encrypted buffer.
		/// </summary>
		/// <param name="data">Message to be encrypted. </param>
		/// <param name="certificates">Encrypting certificates. </param>
		public byte[] Encrypt(byte[] data, CertificateList certificates)
		{
			CheckCertificates(certificates);

			ContentInfo contentInfo = new ContentInfo(data);
			Oid algorithm = new Oid(EncryptAlgorithm);
			EnvelopedCms envelopedCms = new EnvelopedCms(contentInfo, new AlgorithmIdentifier(algorithm)); 
			CmsRecipientCollection cms = new CmsRecipientCollection();
			foreach (Certificate certificate in certificates)
			{
				CmsRecipient cmsRecipient = new CmsRecipient(new X509Certificate2(certificate.ContextPtr));
				cms.Add(cmsRecipient);
			}

			envelopedCms.Encrypt(cms);
			return envelopedCms.Encode();
		}

		/// <summary>
		/// Decrypts specified file.
		/// </summary>
		/// <param name="sourceFile">Source file. </param>
		/// <param name="destinationFile">Destination file. </param>
		public void Decrypt(string sourceFile, string destinationFile)
		{
			using (Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (Stream destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					Decrypt(source, destination);
				}
			}
		}
		
		/// <summary>
		/// Decrypts specified file.
		/// </summary>
		/// <param name="source">Source file. </param>
		/// <param name="destination">Destination file. </param>
		/// <remarks> Before this method is called 
		/// <see cref="EncryptStore">EncryptStore</see>
		/// and
		/// <see cref="EncryptCertificate">EncryptCertificate</see>
		/// must be specified.
		/// If not the method will fail. </remarks>
		public void Decrypt(Stream source, Stream destination)
		{
			Decrypt(source, destination, GetCertificate(EncryptStore, EncryptCertificate, true));
		}
		
		/// <summary>
		/// Decrypts specified file.
		/// </summary>
		/// <param name="source">Source file. </param>
		/// <param name="destination">Destination file. </param>
		public void Decrypt(Stream source, Stream destination, Certificate certificate)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				CryptData decrypted = null;
				try
				{
					decrypted = Decrypt( data, certificate );
					decrypted.ToStream( destination );
				}
				finally
				{
					if (decrypted != null)
					{
						decrypted.Dispose();
					}
				}
			}

			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
		}

		/// <summary>
		/// Decrypts specified message and returns decrypted buffer.
		/// </summary>
		/// <param name="data">Encrypted message. </param>
		/// <param name="certificate">Decrypting certificate. </param>
		public CryptData Decrypt(CryptData data, Certificate certificate)
		{
			CryptData result = new CryptData();
			try
			{
				byte[] decrypted = Decrypt(data.ToBytes(), certificate);
				result.FromBytes(decrypted);
				return result;
			}
			catch
			{
				result.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Decrypts specified message and returns decrypted buffer.
		/// </summary>
		/// <param name="data">Encrypted message. </param>
		/// <param name="certificate">Decrypting certificate. </param>
		public byte[] Decrypt(byte[] data, Certificate certificate)
		{
			CheckDemo();

			if (IsExtractCertificates)
			{
				ExtractCertificates( data );
			}

			CheckCertificate( certificate );

			EnvelopedCms envelopedCms = new EnvelopedCms();
			envelopedCms.Decode(data);

			ExtractEncryptionAlgorithm(envelopedCms);

			X509Certificate2Collection cms = new X509Certificate2Collection();
			cms.Add(new X509Certificate2(certificate.ContextPtr));
			envelopedCms.Decrypt(cms);

			return envelopedCms.ContentInfo?.Content;
		}

		/// <summary>
		/// Extracts certificates from the specified file.
		/// </summary>
		/// <param name="sourceFile">File to extract certificates from. </param>
		public CertificateList ExtractCertificates(string sourceFile)
		{
			using ( Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read) )
			{
				return ExtractCertificates(source);
			}
		}

		/// <summary>
		/// Extracts certificates from the specified file.
		/// </summary>
		/// <param name="source">File to extract certificates from. </param>
		public CertificateList ExtractCertificates(Stream source)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				CertificateList result = ExtractCertificates( data );
				OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
				return result;
			}
		}

		/// <summary>
		/// Extracts certificates from the specified buffer.
		/// </summary>
		/// <param name="data">Buffer to extract certificates from. </param>
		public CertificateList ExtractCertificates(CryptData data)
		{
			ExtractedCertificates.Items.Clear();
			ExtractedCertificates.ImportFromMessage(data);

			return ExtractedCertificates.Items;
		}

		/// <summary>
		/// Extracts certificates from the specified buffer.
		/// </summary>
		/// <param name="data">Buffer to extract certificates from. </param>
		public CertificateList ExtractCertificates(byte[] data)
		{
			ExtractedCertificates.Items.Clear();

			using( CryptData mimeData = new CryptData() )
			{
				mimeData.FromBytes(data);
				ExtractedCertificates.ImportFromMessage(mimeData);
			}

			return ExtractedCertificates.Items;
		}

		/// <summary>
		/// Extracts the digest algorithm from the specified file
		/// </summary>
		public Oid ExtractHashAlgorithm(string sourceFile)
		{
			using ( Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read) )
			{
				return ExtractHashAlgorithm(source);
			}
		}

		/// <summary>
		/// Extracts the digest algorithm from the source stream
		/// </summary>
		public Oid ExtractHashAlgorithm(Stream source)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				Oid result = ExtractHashAlgorithm( data );
				OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
				return result;
			}
		}

		/// <summary>
		/// Extracts the digest algorithm from the source data
		/// </summary>
		public Oid ExtractHashAlgorithm(CryptData data)
		{
			return ExtractHashAlgorithm(data.ToBytes());
		}

		/// <summary>
		/// Extracts the digest algorithm from the source data
		/// </summary>
		public Oid ExtractHashAlgorithm(byte[] data)
		{
			SignedCms signedCms = new SignedCms();
			signedCms.Decode(data);

			return ExtractHashAlgorithm(signedCms);
		}

		/// <summary>
		/// Extracts the encryption algorithm from the specified file
		/// </summary>
		public Oid ExtractEncryptionAlgorithm(string sourceFile)
		{
			using ( Stream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read) )
			{
				return ExtractEncryptionAlgorithm(source);
			}
		}

		/// <summary>
		/// Extracts the encryption algorithm from the source stream
		/// </summary>
		public Oid ExtractEncryptionAlgorithm(Stream source)
		{
			long start = source.Length - source.Position;
			long progressStart = source.Position;
			OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );

			using (CryptData data = new CryptData())
			{
				data.FromStream( source );
				Oid result = ExtractEncryptionAlgorithm( data );
				OnProgress( new ProgressEventArgs( source.Position - progressStart, start ) );
				return result;
			}
		}

		/// <summary>
		/// Extracts the encryption algorithm from the source data
		/// </summary>
		public Oid ExtractEncryptionAlgorithm(CryptData data)
		{
			return ExtractEncryptionAlgorithm(data.ToBytes());
		}

		/// <summary>
		/// Extracts the encryption algorithm from the source data
		/// </summary>
		public Oid ExtractEncryptionAlgorithm(byte[] data)
		{
			EnvelopedCms envelopedCms = new EnvelopedCms();
			envelopedCms.Decode(data);

			return ExtractEncryptionAlgorithm(envelopedCms);
		}

		/// <summary>
		/// Specifies the name of certificate store that contains signing certificate.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string SignStore { get; set; }

		/// <summary>
		/// Specifies the name of certificate store that contains encrypting certificate.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EncryptStore { get; set; }

		/// <summary>
		/// Specifies the signing certificate.
		/// It will be used for associated methods.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string SignCertificate { get; set; }

		/// <summary>
		/// Specifies the encrypting certificate.
		/// It will be used for associated methods.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EncryptCertificate { get; set; }

		/// <summary>
		/// Specifies signing algorithm.
		/// By default, the SHA-512 algorithm (2.16.840.1.101.3.4.2.3) is used.
		/// </summary>
		[System.ComponentModel.DefaultValue("2.16.840.1.101.3.4.2.3")]
		public string SignAlgorithm { get; set; }

		/// <summary>
		/// Specifies encrypting algorithm.
		/// By default, the AES-256 algorithm (2.16.840.1.101.3.4.1.42) is used.
		/// </summary>
		[System.ComponentModel.DefaultValue("2.16.840.1.101.3.4.1.42")]
		public string EncryptAlgorithm { get; set; }

		/// <summary>
		/// If this property is set to true then certificates will be
		/// extracted from the message to be verified. 
		/// These certificates will be added to the ExtractedCertificates collection.
		/// </summary>
		[System.ComponentModel.DefaultValue(true)]
		public bool IsExtractCertificates { get; set; }

		/// <summary>
		/// Determines whether or not to verify certificates in the verification process.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool IsVerifyCertificates { get; set; }
	}
}
