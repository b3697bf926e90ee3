using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using PelsaLio.InetSuite.CryptApi;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents an X.509 version 3 certificate.
	/// </summary>
	public class Certificate: IDisposable
	{
		/// <summary>
		/// Cached copy of the friendly name property; the setter compares against it so an
		/// unchanged value never reaches the store.
		/// </summary>
		private string friendlyName = null;
		/// <summary>
		/// Cached enhanced key usage OIDs. A null value means the certificate has no usage
		/// restriction, and CheckUsage then returns true for every purpose.
		/// </summary>
		private string[] usage = null;

		private Timer timer = null;

		private bool isTimerExpired = false;
		private bool isUnderUI = false;

		internal static bool IsDemo = false;

		/// <summary>
		/// Resolves an OID to its display name through CryptFindOIDInfo with key type 1, where the
		/// key is the OID string. If no entry is found it falls back to the OID text itself, so the
		/// result is never empty for a non-empty OID.
		/// </summary>
		private string GetOidInfo(byte[] oid)
		{
			IntPtr oidInfoPtr = CryptWin32.CryptFindOIDInfo(1, oid, 0);

			if (oidInfoPtr != IntPtr.Zero)
			{
				CRYPT_OID_INFO info = (CRYPT_OID_INFO)Marshal.PtrToStructure(oidInfoPtr, typeof(CRYPT_OID_INFO));
				return info.pwszName;
			}

			return Translator.GetString(oid, "ASCII");
		}

		/// <summary>
		/// Searches the subject name for the PKCS#9 e-mail attribute. It returns an empty string
		/// when decoding fails or the attribute is absent. The first call only sizes the buffer and
		/// the second fills it.
		/// </summary>
		private string GetEmailFromSubject()
		{
			string ret_val = string.Empty;
			int cbNameInfo = 0;
			CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(this.Context.pCertInfo, typeof(CERT_INFO));
			if (CryptWin32.CryptDecodeObject(CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
				CryptStructTypes.X509_NAME, certInfo.Subject.pbData, certInfo.Subject.cbData, 0,
				IntPtr.Zero, ref cbNameInfo))
			{
				using (CryptData nameInfoBlob = new CryptData(cbNameInfo))
				{
					CryptWin32.CryptDecodeObject(CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
						CryptStructTypes.X509_NAME, certInfo.Subject.pbData, certInfo.Subject.cbData,
						0, nameInfoBlob.Data, ref cbNameInfo);

					CERT_NAME_INFO nameInfo = (CERT_NAME_INFO)Marshal.PtrToStructure(nameInfoBlob.Data, typeof(CERT_NAME_INFO));
					// RDNs and their attributes are native arrays, so each element is found by
					// adding index times the marshalled struct size. For example, the third RDN
					// starts at rgRDN plus 2 times SizeOf(CERT_RDN).
					for (int i = 0; i < nameInfo.cRDN; i++)
					{
						CERT_RDN rdn = (CERT_RDN)Marshal.PtrToStructure(
							(IntPtr)((long)nameInfo.rgRDN + i * Marshal.SizeOf(typeof(CERT_RDN))),
							typeof(CERT_RDN));
						for (int j = 0; j < rdn.cRDNAttr; j++)
						{
							CERT_RDN_ATTR rdnAttr = (CERT_RDN_ATTR)Marshal.PtrToStructure(
								(IntPtr)((long)rdn.rgRDNAttr + j * Marshal.SizeOf(typeof(CERT_RDN_ATTR))),
								typeof(CERT_RDN_ATTR));
							// The OID match uses IndexOf rather than equality, so any OID that
							// contains this text also counts as a match.
							if (rdnAttr.pszObjId.ToLower(CultureInfo.InvariantCulture).IndexOf("1.2.840.113549.1.9.1") > -1)
							{
								ret_val = Marshal.PtrToStringAnsi(rdnAttr.Value.pbData);
								break;
							}
						}
						// Stops the outer loop after the first e-mail is found, so only the first
						// matching attribute is returned.
						if (ret_val.Length > 0)
						{
							break;
						}
					}
				}
			}

			return ret_val;
		}

		/// <summary>
		/// Fallback source for the e-mail: the RFC 822 entry of the subject alternative name
		/// extension. It returns an empty string when the extension is absent or holds no such
		/// entry.
		/// </summary>
		private string GetEmailFromAltSubject()
		{
			try
			{
				string email = string.Empty;
				CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(this.Context.pCertInfo, typeof(CERT_INFO));

				// CertFindExtension returns a pointer into the certificate's own extension array.
				// That memory belongs to the context and is not freed here.
				IntPtr extPtr = CryptWin32.CertFindExtension("2.5.29.17", certInfo.cExtension, certInfo.rgExtension);
				if (extPtr != IntPtr.Zero)
				{
					CERT_EXTENSION ext = (CERT_EXTENSION)Marshal.PtrToStructure(extPtr, typeof(CERT_EXTENSION));
					int cbSize = 0;
					const string StructType = "2.5.29.17"; // szOID_SUBJECT_ALT_NAME2
					if (CryptWin32.CryptDecodeObject(
						CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
						StructType,
						ext.Value.pbData, ext.Value.cbData,
						0, IntPtr.Zero, ref cbSize))
					{
						using (CryptData nameInfoBlob = new CryptData(cbSize))
						{
							CryptWin32.CryptDecodeObject(
								CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
								StructType,
								ext.Value.pbData, ext.Value.cbData, 0, 
								nameInfoBlob.Data, ref cbSize);

							CERT_ALT_NAME_INFO nameInfo = (CERT_ALT_NAME_INFO)Marshal.PtrToStructure(nameInfoBlob.Data, typeof(CERT_ALT_NAME_INFO));

							// The loop returns the first entry whose leading 32-bit choice value
							// marks an RFC 822 name. Other entry types are skipped.
							for (int i = 0; i < nameInfo.cAltEntry; i++)
							{
								IntPtr entryPtr = (IntPtr)((long)nameInfo.rgAltEntry + i *
									(Marshal.SizeOf(typeof(CERT_ALT_NAME_ENTRY)) + 4));

								// A null entry pointer ends the scan with an empty result instead
								// of reading through it.
								if (entryPtr == IntPtr.Zero)
								{
									email = "";
									break;
								}

								int entryType = Marshal.ReadInt32(entryPtr);
								if (entryType == (int)CertAltNameType.CERT_ALT_NAME_RFC822_NAME)
								{
									CERT_ALT_NAME_ENTRY entry = (CERT_ALT_NAME_ENTRY)Marshal.PtrToStructure(entryPtr,
										typeof(CERT_ALT_NAME_ENTRY));

									email = entry.pwszRfc822Name;
									break;
								}
							}
						}
					}
				}

				return email;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Returns true when no usage list is set, because a certificate without enhanced key usage
		/// is treated as valid for all purposes. Otherwise the OID must match an element exactly.
		/// </summary>
		private bool CheckUsage(string oid)
		{
			if (this.Usage == null || this.Usage.Length == 0)
			{
				return true;
			}

			return Array.IndexOf(this.Usage, oid) > -1;
		}

		/// <summary>
		/// Two-call pattern. The first call returns the required length including the terminating
		/// null. A length of 1 means only the terminator, so an empty name comes back as
		/// string.Empty.
		/// </summary>
		private string GetDecodedName(int type, int flags)
		{
			StringBuilder str = new StringBuilder(0);
			int len = CryptWin32.CertGetNameStringW(this.ContextPtr, type, flags, IntPtr.Zero, str, 0);
			if (len > 1)
			{
				str.Capacity = len;
				CryptWin32.CertGetNameStringW(this.ContextPtr, type, flags, IntPtr.Zero, str, len);
				return str.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Formats a name blob as an OID-keyed string. The no-plus flag keeps multi-valued RDNs
		/// split, and the reverse flag flips RDN order for display.
		/// </summary>
		private string GetNameString(ref CRYPT_DATA_BLOB name, bool reversed)
		{

			int flags = reversed ? (int)CertNameStrTypes.CERT_NAME_STR_REVERSE_FLAG : 0;
			flags |= (int)CertNameStrTypes.CERT_SIMPLE_NAME_STR | (int)CertNameStrTypes.CERT_OID_NAME_STR |
				(int)CertNameStrTypes.CERT_NAME_STR_NO_PLUS_FLAG;

			CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(this.Context.pCertInfo, typeof(CERT_INFO));
			int retLen = CryptWin32.CertNameToStrW(this.Context.dwCertEncodingType, ref name, flags, IntPtr.Zero, 0);
			if (retLen < 1)
			{
				return String.Empty;
			}

			char[] buffer = new char[retLen];

			retLen = CryptWin32.CertNameToStrW(this.Context.dwCertEncodingType, ref name, flags, buffer, retLen);
			if (retLen < 1)
			{
				return String.Empty;
			}

			// The returned length counts the terminating null, so one character is dropped. For
			// example, 12 means 11 visible characters.
			return new string(buffer, 0, retLen - 1);
		}

		/// <summary>
		/// Returns the key container name recorded in the key provider property. If the property is
		/// not set, the certificate has no private key link and the result is empty.
		/// </summary>
		private string GetPrivateKey()
		{
			int size = 0;
			string s;

			if (CryptWin32.CertGetCertificateContextProperty(this.ContextPtr, (int)CertPropIdType.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref size))
			{
				using (CryptData blob = new CryptData(size))
				{

					CryptWin32.CertGetCertificateContextProperty(this.ContextPtr, (int)CertPropIdType.CERT_KEY_PROV_INFO_PROP_ID, blob.Data, ref size);

					CRYPT_KEY_PROV_INFO info = (CRYPT_KEY_PROV_INFO)
						Marshal.PtrToStructure(blob.Data, typeof(CRYPT_KEY_PROV_INFO));

					s = info.pwszContainerName;
				}
			}
			else
			{
				return string.Empty;
			}

			return s;
		}

		private string GetFriendlyName()
		{
			int size = 0;
			if (!CryptWin32.CertGetCertificateContextProperty(this.ContextPtr,
				(int)CertPropIdType.CERT_FRIENDLY_NAME_PROP_ID, IntPtr.Zero, ref size))
			{
				return string.Empty;
			}

			if (size < 1)
			{
				return string.Empty;
			}

			// One extra byte is allocated beyond the reported size. PtrToStringUni reads up to the
			// first null character, which the property data is expected to include.
			using (CryptData blob = new CryptData(size + 1))
			{
				CryptWin32.CertGetCertificateContextProperty(this.ContextPtr,
					(int)CertPropIdType.CERT_FRIENDLY_NAME_PROP_ID, blob.Data, ref size);

				return Marshal.PtrToStringUni(blob.Data);
			}
		}

		/// <summary>
		/// Stores the name as a null-terminated UTF-16 blob. A null name is stored as an empty
		/// string, not as a removed property.
		/// </summary>
		private void SetFriendlyName(string name)
		{
			if (name == null)
			{
				name = string.Empty;
			}

			using (CryptData blob = new CryptData())
			{
				byte[] bytes = Translator.GetBytes(name, "Unicode");
				// Two extra bytes hold the 16-bit terminator written below. For example, "AB"
				// takes 4 bytes of text plus 2, so 6 bytes in total.
				blob.Allocate(bytes.Length + 2);
				Marshal.Copy(bytes, 0, blob.Data, bytes.Length);
				Marshal.WriteInt16(blob.Data, bytes.Length, 0);

				CRYPT_DATA_BLOB value = new CRYPT_DATA_BLOB();
				value.cbData = blob.DataSize;
				value.pbData = blob.Data;

				if (!CryptWin32.CertSetCertificateContextProperty(this.ContextPtr,
					(int)CertPropIdType.CERT_FRIENDLY_NAME_PROP_ID, 0, ref value))
				{
					throw new CryptError(CryptWin32.GetLastErrorText("CertSetCertificateContextProperty"), CryptWin32.GetLastError());
				}
			}
		}

		/// <summary>
		/// Reads the enhanced key usage OIDs. It returns null both when no usage is present and
		/// when the list is empty.
		/// </summary>
		private string[] GetUsageFlags()
		{
			int cbData = 0;
			if (!CryptWin32.CertGetEnhancedKeyUsage(this.ContextPtr, 0, IntPtr.Zero, ref cbData) ||
				cbData == 0)
			{
				// This specific error code is treated as having no usage rather than a failure.
				// Any other failure, or a zero size with a different error, throws.
				if (CryptWin32.GetLastError() == -2146885628)
				{
					return null;
				}
				throw new CryptError(CryptWin32.GetLastErrorText("CertGetEnhancedKeyUsage"), CryptWin32.GetLastError());
			}

			using (CryptData blob = new CryptData(cbData))
			{
				CryptWin32.CertGetEnhancedKeyUsage(this.ContextPtr, 0, blob.Data, ref cbData);
				CERT_ENHKEY_USAGE usage = (CERT_ENHKEY_USAGE)Marshal.PtrToStructure(blob.Data, typeof(CERT_ENHKEY_USAGE));

				StringCollectionEx list = new StringCollectionEx();

				for (int i = 0; i < usage.cUsageIdentifier; i++)
				{
					// rgpszUsageIdentifier is an array of pointers to ANSI strings, so the stride
					// is IntPtr.Size (4 or 8 bytes).
					IntPtr usagePtr = Marshal.ReadIntPtr(usage.rgpszUsageIdentifier, i * IntPtr.Size);
					list.Add(Marshal.PtrToStringAnsi(usagePtr));
				}

				if (list.Count > 0)
				{
					return list.ToArray();
				}

				return null;
			}
		}

		/// <summary>
		/// Writes the usage list to the context property. A null list is passed on as an empty
		/// list, not left out.
		/// </summary>
		private void SetUsageFlags(string[] flags)
		{
			if (flags == null)
			{
				flags = new string[0];
			}

			CERT_ENHKEY_USAGE usage = new CERT_ENHKEY_USAGE();
			usage.cUsageIdentifier = flags.Length;

			using (CryptData blob = new CryptData(flags.Length * IntPtr.Size))
			{
				usage.rgpszUsageIdentifier = blob.Data;

				// Each handle is kept so the finally block can free every unmanaged string even if
				// the set call throws. Unused slots stay IntPtr.Zero.
				IntPtr[] buffers = new IntPtr[flags.Length];

				try
				{
					for (int i = 0; i < flags.Length; i++)
					{
						IntPtr buffer = Marshal.StringToHGlobalAnsi(flags[i]);
						buffers[i] = buffer;
						Marshal.WriteIntPtr(usage.rgpszUsageIdentifier, i * IntPtr.Size, buffer);
					}

					if (!CryptWin32.CertSetEnhancedKeyUsage(this.ContextPtr, ref usage))
					{
						throw new CryptError(CryptWin32.GetLastErrorText("CertSetEnhancedKeyUsage"), CryptWin32.GetLastError());
					}
				}
				finally
				{
					foreach (IntPtr ptr in buffers)
					{
						Marshal.FreeHGlobal(ptr);
					}
				}
			}
		}

		/// <summary>
		/// CryptoAPI stores the serial number little-endian, so the bytes are read from last to
		/// first to produce the usual big-endian hex. For example, the bytes 01 A2 give "A201".
		/// </summary>
		private string GetSerialNumber(CRYPT_DATA_BLOB blob)
		{
			if (blob.cbData == 0 || blob.pbData == IntPtr.Zero) {
				return string.Empty;
			}

			StringBuilder sbSerial = new StringBuilder();
			for (int i = blob.cbData - 1; i >= 0 ; i--)
			{
				byte b = Marshal.ReadByte(blob.pbData, i);
				sbSerial.Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}

			return sbSerial.ToString();
		}

		private string GetThumbprint()
		{
			int size = 0;
			if (!CryptWin32.CertGetCertificateContextProperty(this.ContextPtr,
				(int)CertPropIdType.CERT_SHA1_HASH_PROP_ID, IntPtr.Zero, ref size))
			{
				return string.Empty;
			}

			if (size < 1)
			{
				return string.Empty;
			}

			// Reduce trims the buffer to the hash size actually written, so the spare byte is not
			// part of the hex output.
			using (CryptData hashBlob = new CryptData(size + 1))
			{
				CryptWin32.CertGetCertificateContextProperty(this.ContextPtr,
					(int)CertPropIdType.CERT_SHA1_HASH_PROP_ID, hashBlob.Data, ref size);
				hashBlob.Reduce(size);

				return Utils.BytesToHex((BinaryData)hashBlob);
			}
		}

		/// <summary>
		/// Unlike the serial number, the key identifier bytes are formatted in stored order.
		/// </summary>
		private string GetSubjectKeyIdentifier(CRYPT_DATA_BLOB blob)
		{
			if (blob.cbData == 0 || blob.pbData == IntPtr.Zero) {
				return string.Empty;
			}

			StringBuilder sbSki = new StringBuilder();
			for (int i = 0; i < blob.cbData; i++)
			{
				byte b = Marshal.ReadByte(blob.pbData, i);
				sbSki.Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}

			return sbSki.ToString();
		}

		/// <summary>
		/// Decodes the subject key identifier extension into a data blob. It returns an empty
		/// string when the certificate info is absent, the extension is missing, or decoding fails.
		/// </summary>
		private string GetSubjectKeyIdentifier()
		{
			string subjectKeyIdentifier = string.Empty;
			if (this.Context.pCertInfo == IntPtr.Zero)
			{
				return subjectKeyIdentifier;
			}

			CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(this.Context.pCertInfo, typeof(CERT_INFO));
			IntPtr extPtr = CryptWin32.CertFindExtension("2.5.29.14", certInfo.cExtension, certInfo.rgExtension);
			if (extPtr != IntPtr.Zero)
			{
				CERT_EXTENSION ext = (CERT_EXTENSION)Marshal.PtrToStructure(extPtr, typeof(CERT_EXTENSION));
				int cbSize = 0;
				const string StructType = "2.5.29.14"; // szOID_SUBJECT_KEY_IDENTIFIER
				if (CryptWin32.CryptDecodeObject(CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
					StructType,
					ext.Value.pbData, ext.Value.cbData,
					0, IntPtr.Zero, ref cbSize))
				{
					using (CryptData nameInfoBlob = new CryptData(cbSize))
					{
						CryptWin32.CryptDecodeObject(CryptEncodingTypes.PKCS_7_ASN_ENCODING | CryptEncodingTypes.X509_ASN_ENCODING,
							StructType,
							ext.Value.pbData, ext.Value.cbData, 0, nameInfoBlob.Data, ref cbSize);

						CRYPT_DATA_BLOB nameInfo = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(nameInfoBlob.Data, typeof(CRYPT_DATA_BLOB));
						subjectKeyIdentifier = GetSubjectKeyIdentifier(nameInfo);
					}
				}
			}

			return subjectKeyIdentifier;
		}

		/// <summary>
		/// CertGetPublicKeyLength needs a native pointer, so the managed struct copy is marshalled
		/// into temporary memory and freed afterwards. The result is in bits.
		/// </summary>
		private int GetKeyLength(CERT_PUBLIC_KEY_INFO subjectPublicKeyInfo)
		{
			IntPtr pubKeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(subjectPublicKeyInfo));
			try
			{
				Marshal.StructureToPtr(subjectPublicKeyInfo, pubKeyPtr, false);
				return CryptWin32.CertGetPublicKeyLength(
					Context.dwCertEncodingType, // encoding
					pubKeyPtr                   // public key info
				);
			}
			finally
			{
				Marshal.FreeHGlobal(pubKeyPtr);
			}
		}

		/// <summary>
		/// Fills every cached property from the native context. It is called again after the
		/// private key link changes, so the cache reflects the new link.
		/// </summary>
		private void GetCertInfo()
		{
			CheckDemo();

			CERT_INFO info = (CERT_INFO)Marshal.PtrToStructure(this.Context.pCertInfo, typeof(CERT_INFO));
			this.IssuedTo = this.GetDecodedName((int)CertNameTypes.CERT_NAME_SIMPLE_DISPLAY_TYPE, 0);
			this.IssuedBy = this.GetDecodedName((int)CertNameTypes.CERT_NAME_SIMPLE_DISPLAY_TYPE, (int)CertNameFlags.CERT_NAME_ISSUER_FLAG);
			this.Email = this.GetEmailFromSubject();
			// The alternative name is consulted only when the subject holds no e-mail attribute.
			if (StringUtils.IsEmpty(this.Email))
			{
				this.Email = this.GetEmailFromAltSubject();
			}
			this.SerialNumber = this.GetSerialNumber(info.SerialNumber);
			// NotBefore and NotAfter are FILETIME values; FromFileTime converts them to local
			// time.
			this.ValidFrom = DateTime.FromFileTime(info.NotBefore);
			this.ValidTo = DateTime.FromFileTime(info.NotAfter);
			this.friendlyName = this.GetFriendlyName();
			this.usage = this.GetUsageFlags();

			// Only raw versions 0 to 2 (v1 to v3) are mapped. Any other value leaves Version at
			// its previous or default value.
			if (info.dwVersion >= 0 && info.dwVersion <= 2)
			{
				this.Version = (CertificateVersion)info.dwVersion;
			}

			this.SignatureAlgorithm = info.SignatureAlgorithm.pszObjId;
			byte[] bytes = Translator.GetBytes(this.SignatureAlgorithm, "ASCII");
			this.SignatureAlgorithmName = this.GetOidInfo(bytes);

			this.PublicKeyAlgorithm = info.SubjectPublicKeyInfo.Algorithm.pszObjId;

			bytes = Translator.GetBytes(this.PublicKeyAlgorithm, "ASCII");
			this.PublicKeyAlgorithmName = this.GetOidInfo(bytes);

			this.KeyLength = this.GetKeyLength(info.SubjectPublicKeyInfo);

			this.PrivateKey = this.GetPrivateKey();

			this.Thumbprint = this.GetThumbprint();

			this.SubjectKeyIdentifier = this.GetSubjectKeyIdentifier();
		}

		/// <summary>
		/// Releases this instance's reference to the native context and zeroes the pointer, so a
		/// second call is harmless.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.ContextPtr != IntPtr.Zero)
			{
				CryptWin32.CertFreeCertificateContext(this.ContextPtr);
				this.ContextPtr = IntPtr.Zero;
			}
		}

		private void CheckDemo()
		{
		}

		/// <summary>
		/// Marks the timer as expired and disposes the timer. Because the period is set, it would
		/// otherwise fire every 30 minutes.
		/// </summary>
		private void TimerCallback(object state)
		{
			this.isTimerExpired = true;
			if (this.timer != null)
			{
				this.timer.Dispose();
			}
		}

		/// <summary>
		/// Converts a certificate serial number from the hexadecimal
		/// string representation (which is set by default) to the integer
		/// string representation, which user can see in Microsoft certificate stores.
		/// </summary>
		public static string SerialToIntStr(string serialNumber)
		{
			return BigIntegerHelper.HexToIntStr(serialNumber);
		}

		/// <summary>
		/// Converts a certificate serial number from the integer
		/// string representation, which user can see in Microsoft certificate stores.
		/// to the hexadecimal	string representation (which is set by default) 
		/// </summary>
		public static string IntStrToSerial(string serialNumber)
		{
			return BigIntegerHelper.IntStrToHex(serialNumber);
		}

		/// <summary>
		/// Creates an instance of the <see cref="Certificate">Certificate</see> class from the native CryptoAPI 
		/// certificate context.
		/// </summary>
		public Certificate(IntPtr contextPtr)
		{
			// System.Windows.Forms is loaded by reflection and picked by runtime major version, so
			// there is no compile-time reference to it. UserInteractive decides whether the timer
			// runs.
			string assemblyVer = Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			System.Reflection.Assembly winFormsAssembly = System.Reflection.Assembly.Load(
				"System.Windows.Forms, Version=" + assemblyVer + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			this.isUnderUI = (bool)winFormsAssembly.GetType(
				"System.Windows.Forms.SystemInformation").InvokeMember("UserInteractive",
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty,
				null, null, null);

			if (!this.isUnderUI)
			{
				// Both the due time and the period are 30 * 60 * 1000 ms, which is 1,800,000 ms.
				this.timer = new System.Threading.Timer(new TimerCallback(this.TimerCallback), null, 30 * 60 * 1000, 30 * 60 * 1000); //30 min
			}

			this.isTimerExpired = false;

			// The context is duplicated so this instance holds its own reference. The caller keeps
			// ownership of contextPtr and still has to free it.
			this.ContextPtr = CryptWin32.CertDuplicateCertificateContext(contextPtr);

			GetCertInfo();
		}

		/// <summary>
		/// Creates an instance of the <see cref="Certificate">Certificate</see> class from the encoded
		/// certificate data.
		/// </summary>
		public Certificate(IntPtr encoded, int length)
		{
			string assemblyVer = Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			System.Reflection.Assembly winFormsAssembly = System.Reflection.Assembly.Load(
				"System.Windows.Forms, Version=" + assemblyVer + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			this.isUnderUI = (bool)winFormsAssembly.GetType(
				"System.Windows.Forms.SystemInformation").InvokeMember("UserInteractive",
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty,
				null, null, null);

			if (!this.isUnderUI)
			{
				this.timer = new System.Threading.Timer(new TimerCallback(this.TimerCallback), null, 30 * 60 * 1000, 30 * 60 * 1000); //30 min
			}

			this.isTimerExpired = false;

			IntPtr createdPtr = CryptWin32.CertCreateCertificateContext(
				CryptEncodingTypes.PKCS_7_ASN_ENCODING |
				CryptEncodingTypes.X509_ASN_ENCODING, encoded, length);

			// Duplication adds a second reference to the context created above; the created
			// reference is released right after, so Dispose frees the last one. The zero check
			// covers a failed create, because duplicating a null context yields null.
			this.ContextPtr = CryptWin32.CertDuplicateCertificateContext(createdPtr);
			if (createdPtr != IntPtr.Zero)
			{
				CryptWin32.CertFreeCertificateContext(createdPtr);
			}

			if (this.ContextPtr == IntPtr.Zero)
			{
				throw new CryptError(CryptWin32.GetLastErrorText("CertDuplicateCertificateContext"), CryptWin32.GetLastError());
			}

			GetCertInfo();
		}

		/// <summary>
		/// Creates an instance of the <see cref="Certificate">Certificate</see> class from a BASE-64 
		/// encoded certificate.
		/// </summary>
		/// <param name="encoded">
		/// String containing BASE-64 encoded certificate
		/// </param>
		public Certificate(string encoded)
		{
			string assemblyVer = Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			System.Reflection.Assembly winFormsAssembly = System.Reflection.Assembly.Load(
				"System.Windows.Forms, Version=" + assemblyVer + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			this.isUnderUI = (bool)winFormsAssembly.GetType(
				"System.Windows.Forms.SystemInformation").InvokeMember("UserInteractive",
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty,
				null, null, null);

			if (!this.isUnderUI)
			{
				this.timer = new System.Threading.Timer(new TimerCallback(this.TimerCallback), null, 30 * 60 * 1000, 30 * 60 * 1000); //30 min
			}

			this.isTimerExpired = false;

			using (MemoryStream ms = new MemoryStream())
			using (CryptData blob = new CryptData())
			{
				// An empty decode result is rejected before any context is created.
				Encoder.Decode(encoded, ms, EncodeMethod.Base64);
				if (ms.Length <= 0)
				{
					throw new CryptError("Invalid argument", -7);
				}

				ms.Position = 0;

				blob.FromStream(ms);
				IntPtr createdPtr = CryptWin32.CertCreateCertificateContext(
					CryptEncodingTypes.PKCS_7_ASN_ENCODING |
					CryptEncodingTypes.X509_ASN_ENCODING, blob.Data, blob.DataSize);
				this.ContextPtr = CryptWin32.CertDuplicateCertificateContext(createdPtr);
				if (createdPtr != IntPtr.Zero)
				{
					CryptWin32.CertFreeCertificateContext(createdPtr);
				}
				if (this.ContextPtr == IntPtr.Zero)
				{
					throw new CryptError(CryptWin32.GetLastErrorText("CertDuplicateCertificateContext"), CryptWin32.GetLastError());
				}

				GetCertInfo();
			}
		}

		/// <summary>
		/// Destroys the instance of the <see cref="Certificate">Certificate</see> class.
		/// </summary>
		~Certificate()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Creates a copy of the <see cref="Certificate">Certificate</see> object.
		/// </summary>
		/// <returns>
		/// A copy of the <see cref="Certificate">Certificate</see> object.
		/// </returns>
		public Certificate Clone()
		{
			// A fresh instance over a duplicated reference to the same native context, so property
			// changes through either object affect both.
			return new Certificate(this.ContextPtr);
		}

		/// <summary>
		/// Updates the reference to the private key in the current certificate.
		/// </summary>
		/// <param name="name">
		/// Key container name. 
		/// This name is used as an argument in a call to  the <b>CryptAcquireContext</b> function to specify the key container.
		/// </param>
		/// <param name="csp">
		/// Cryptographic Service Provider (CSP) name. 
		/// This name is used as an argument in a call to the <b>CryptAcquireContext</b> function 
		/// to specify the CSP containing the key container.
		/// Use the <b>Certificates::GetCspList</b> method to get the list of CSP available on the machine.
		/// </param>
		/// <param name="providerType">
		/// The type of cryptographic service provider. 
		/// This member must contain one of the values supported by
		/// the CryptAcquireContext function that are available to the client.
		/// This type must match that of the CSP listed for this key container in the registry. 
		/// For more information, see Provider Types.
		/// See "Provider Types"(Provider Types.htm) topic for details.
		/// </param>
		/// <param name="keyType">
		/// Key specification. See "Key Types"(Key Types.htm) topic for details.
		/// </param>
		public void SetPrivateKey(string name, string csp, int providerType, int keyType)
		{
			CRYPT_KEY_PROV_INFO info = new CRYPT_KEY_PROV_INFO();
			info.pwszContainerName = name;
			info.pwszProvName = csp;
			info.dwProvType = providerType;
			info.dwFlags = 0;
			info.cProvParam = 0;
			info.rgProvParam = IntPtr.Zero;
			info.dwKeySpec = keyType;
			if (!CryptWin32.CertSetCertificateContextProperty(this.ContextPtr,
				(int)CertPropIdType.CERT_KEY_PROV_INFO_PROP_ID, 0, ref info))
			{
				throw new CryptError(CryptWin32.GetLastErrorText("CertSetCertificateContextProperty"), CryptWin32.GetLastError());
			}
			// Reloads the cached fields so that PrivateKey shows the new container name.
			GetCertInfo();
		}

		/// <summary>
		/// Updates the reference to the private key in the current certificate.
		/// </summary>
		/// <param name="name">
		/// KeyContainer name. 
		/// This name is used as an argument in a call to the CryptAcquireContext 
		/// function to specify the KeyContainer.
		/// </param>
		/// <param name="csp">
		/// Cryptographic Service Provider (CSP) name. 
		/// This name is used as an argument in a call to the <b>CryptAcquireContext</b> function 
		/// to specify the CSP containing the key container.
		/// Use the <b>Certificates::GetCspList</b> method to get the list of CSP available on the machine.
		/// </param>
		/// <param name="providerType">
		/// The type of cryptographic service provider. 
		/// This member must contain one of the values supported by
		/// the CryptAcquireContext function that are available to the client.
		/// This type must match that of the CSP listed for this key container in the registry. 
		/// For more information, see Provider Types.
		/// See "Provider Types"(Provider Types.htm) topic for details.
		/// </param>
		/// <param name="keyType">
		/// The specification of the key type. See "CertificateKeyType"(CertificateKeyType Type.htm) 
		/// for details.
		/// </param>
		public void SetPrivateKey(string name, string csp, int providerType, CertificateKeyType keyType)
		{
			SetPrivateKey(name, csp, providerType, (int)keyType);
		}

		/// <summary>
		/// Retrieves the subject Name from a certificate issuer -or- subject name and converts it to a null-terminated RDN string.
		/// </summary>
		/// <param name="reversed">
		/// If this parameter is true, the issuer (or subject) name is converted to an X.500-compliant string by reversing the RDN sequence and inserting the plus symbol (+) whenever an RDN is composed of multiple attribute types and values. The reversed order is most commonly used to print a human-readable display name.
		///
		/// If this parameter is false, names in simple certificates are displayed according to X.500 and the name is displayed in the reverse order from what is expected normally. This means that the RDN sequence is displayed in order from root-to-leaf rather than leaf-to-root. Also, certificate policies do not use reversed strings.
		///
		/// If this parameter is false, names of the issuer and subject are displayed in the correct order. For example, a subject might be displayed as CN=Dave,OU=Ajen,O=sycamore.
		/// </param>
		/// <returns>
		/// Retrieves the subject Name from a certificate issuer name.
		/// </returns>
		public string GetIssuer(bool reversed)
		{
			// The name is read from a fresh copy of CERT_INFO. Passing it by ref only exposes that
			// copy's blob, not native memory.
			CERT_INFO info = (CERT_INFO)Marshal.PtrToStructure(Context.pCertInfo, typeof(CERT_INFO));
			return GetNameString(ref info.Issuer, reversed);
		}

		/// <summary>
		/// Retrieves the subject Name from a certificate and converts it to a null-terminated RDN string.
		/// </summary>
		/// <param name="reversed">
		/// If this parameter is true, the issuer (or subject) name is converted to an X.500-compliant string by reversing the RDN sequence and inserting the plus symbol (+) whenever an RDN is composed of multiple attribute types and values. The reversed order is most commonly used to print a human-readable display name.
		///
		/// If this parameter is false, names in simple certificates are displayed according to X.500 and the name is displayed in the reverse order from what is expected normally. This means that the RDN sequence is displayed in order from root-to-leaf rather than leaf-to-root. Also, certificate policies do not use reversed strings.
		///
		/// If this parameter is false, names of the issuer and subject are displayed in the correct order. For example, a subject might be displayed as CN=Dave,OU=Ajen,O=sycamore.
		/// </param>
		/// <returns>
		/// Retrieves the subject Name from a certificate.
		/// </returns>
		public string GetSubject(bool reversed)
		{
			CERT_INFO info = (CERT_INFO)Marshal.PtrToStructure(Context.pCertInfo, typeof(CERT_INFO));
			return GetNameString(ref info.Subject, reversed);
		}

		/// <summary>
		/// Gets the structure representing the native CryptoAPI certificate context.
		/// </summary>
		public CERT_CONTEXT Context
		{
			get
			{
				this.CheckDemo();

				// Each access marshals a new copy of the native struct, so repeated reads cost a
				// copy each time. It requires ContextPtr to be non-zero, which means the object
				// must not be disposed.
				return (CERT_CONTEXT)Marshal.PtrToStructure(this.ContextPtr, typeof(CERT_CONTEXT));
			}
		}

		/// <summary>
		/// Gets the pointer to the native CryptoAPI certificate context.
		/// </summary>
		/// <remarks>
		/// The pointer may be used to work with the certificate object in CryptoAPI.
		/// </remarks>
		public IntPtr ContextPtr
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value that represents information about the person the certificate was issued to.
		/// </summary>
		public string IssuedTo
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value that represents information about the certification authority (CA) that issued the certificate.
		/// </summary>
		public string IssuedBy
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the e-mail address of the certificate subject.
		/// </summary>
		public string Email
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the date from which the certificate is valid.
		/// </summary>
		public DateTime ValidFrom
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the date to which the certificate is valid.
		/// </summary>
		public DateTime ValidTo
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the certificate serial number.
		/// </summary>
		public string SerialNumber
		{
			get;
			private set;
		}

		/// <summary>
		/// Indicates whether this certificate is intended for server authentication.
		/// </summary>
		/// <remarks>
		/// Certificates are intended for a specific Windows security system must have one or more Object Identifiers (OIDs) 
		/// for specific use corresponding to the security system.
		/// </remarks>
		public bool IsServerAuthentication
		{
			get
			{
				return CheckUsage("1.3.6.1.5.5.7.3.1");
			}
		}

		/// <summary>
		/// Indicates whether this certificate is intended for client authentication.
		/// </summary>
		/// <remarks>
		/// Certificates are intended for a specific Windows security system must have one or more Object Identifiers (OIDs) 
		/// for specific use corresponding to the security system.
		/// </remarks>
		public bool IsClientAuthentication
		{
			get
			{
				return CheckUsage("1.3.6.1.5.5.7.3.2");
			}
		}

		/// <summary>
		/// Indicates whether this certificate is intended for code signing.
		/// </summary>
		/// <remarks>
		/// Certificates are intended for a specific Windows security system must have one or more Object Identifiers (OIDs) 
		/// for specific use corresponding to the security system.
		/// </remarks>
		public bool IsCodeSigning
		{
			get
			{
				return CheckUsage("1.3.6.1.5.5.7.3.3");
			}
		}

		/// <summary>
		/// Indicates whether this certificate is intended for secure E-mail.
		/// </summary>
		/// <remarks>
		/// Certificates are intended for a specific Windows security system must have one or more Object Identifiers (OIDs) 
		/// for specific use corresponding to the security system.
		/// </remarks>
		public bool IsSecureEmail
		{
			get
			{
				return CheckUsage("1.3.6.1.5.5.7.3.4");
			}
		}

		/// <summary>
		/// Gets the version of the certificate according to the X.509 protocol.
		/// </summary>
		/// <remarks>
		/// The X.509 protocol defines the most widely used format used in X.509 authentication in various Internet protocols
		/// for most certificate environments.
		/// For more information, see the standard definition: 
		/// "X.509 - Information technology - Open Systems Interconnection - The Directory: Authentication Framework
		/// http://www.itu.int/rec/recommendation.asp?type=items&lang=e&parent=T-REC-X.509-200508-I/en
		/// http://ftp.ics.uci.edu/pub/ietf/webdav/x509-ls/ITUdoc/itu8x509.html
		/// </remarks>
		public CertificateVersion Version
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the object identifier (OID) of the signature algorithm.
		/// </summary>
		public string SignatureAlgorithm
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name of the signature algorithm.
		/// </summary>
		public string SignatureAlgorithmName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the object identifier (OID) of the public key algorithm.
		/// </summary>
		public string PublicKeyAlgorithm
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name of the public key algorithm.
		/// </summary>
		public string PublicKeyAlgorithmName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the length of key in bits.
		/// </summary>
		public int KeyLength
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name of the private key.
		/// </summary>
		public string PrivateKey
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the SHA-1 hash (thumbprint, fingerprint) of a certificate. A thumbprint is a one-way SHA-1 hash or MD5 (Message Digest) hash of a certificate.
		/// </summary>
		/// <remarks>
		/// Using the SHA-1 hash, the client and server can verify that other systems on the network have valid certificates. 
		/// Because the hash is one-way, clients cannot reverse the certificate (unhash it). 
		/// They compare them against the "thumbprint" on certificates to make sure that they are valid.
		/// This way, the client and server can be sure that the systems they are communicating with are valid.
		/// </remarks>
		/// <seealso cref="SubjectKeyIdentifier"/>
		public string Thumbprint
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the subject key identifier of the certificate.
		/// </summary>
		/// <remarks> 
		/// Used to uniquely identify a keys when multiple keys are used by the same subject.
		/// </remarks>
		/// <seealso cref="Thumbprint"/>
		public string SubjectKeyIdentifier
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the certificate encoded in BASE 64
		/// </summary>
		public string EncodedCertificate
		{
			get {
				// Copies the DER bytes out of native memory before encoding, so the string does
				// not depend on the context's lifetime.
				Byte[] buffer = new Byte[this.Context.cbCertEncoded];
				Marshal.Copy(this.Context.pbCertEncoded, buffer, 0, buffer.Length);
				return Encoder.Encode(buffer, EncodeMethod.Base64);
			}
		}

		/// <summary>
		/// Gets the string containing the enhanced key usage extensions (EKU) object identifiers (OIDs).
		/// See "CertificateUsage"(CertificateUsage.htm) class for more details.
		/// </summary>
		/// <seealso cref="CertificateUsage">CertificateUsage</seealso>
		public string[] Usage
		{
			get 
			{ 
				return usage; 
			}
			set
			{
				// The cache is updated before the native write. If SetUsageFlags throws, the
				// cached value no longer matches the stored property.
				usage = value;
				SetUsageFlags(usage);
			}
		}

		/// <summary>
		/// Gets or sets the object's friendly name.
		/// </summary>
		public string FriendlyName
		{
			get 
			{ 
				return friendlyName; 
			}
			set
			{
				// An unchanged value skips the native write. The comparison is ordinal string
				// equality.
				if (friendlyName != value)
				{
					friendlyName = value;
					SetFriendlyName(friendlyName);
				}
			}
		}

		/// <summary>
		/// Releases the resources occupied by the <see cref="Certificate">Certificate</see> class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

	}
}
