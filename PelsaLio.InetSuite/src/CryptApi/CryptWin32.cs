/*
 * Collects P/Invoke declarations for the Windows CryptoAPI in crypt32.dll and advapi32.dll, plus
 * constants passed to them, and turns the last Win32 error into readable text. Callers invoke an
 * import, and when it returns false or IntPtr.Zero they call GetLastErrorText. That reads the code
 * through Marshal.GetLastWin32Error, then asks FormatMessageA for a message from crypt32, then
 * from advapi32, and finally falls back to a formatted default. GetLastErrorText must run right
 * after the failing import, before another SetLastError P/Invoke on the same thread replaces the
 * stored code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using PelsaLio.InetSuite;

namespace PelsaLio.InetSuite.CryptApi
{
	/// <summary>
	/// Holds only static members and is used through the class name; every DllImport here sets
	/// SetLastError, which is what lets GetLastErrorText report why a call failed.
	/// </summary>
	internal sealed class CryptWin32
	{
		#region Files

		/// <summary>
		/// These module names serve twice: as DllImport targets and as the modules GetErrorText
		/// searches for message text, crypt32 before advapi32.
		/// </summary>
		public const  string CryptApiDll = "crypt32.dll";
		public const  string Advapi32Dll = "advapi32.dll";

		#endregion
		#region Constants

		public const int CRYPT_E_NOT_FOUND = -2146885628;
		/// <summary>
		/// Numeric policy id passed as the int pszPolicyOID of CertVerifyCertificateChainPolicy in
		/// place of a string pointer.
		/// </summary>
		public const int CERT_CHAIN_POLICY_SSL = 4;

		public const int DefaultEncoding = 0x00010001;
		public const string DefaultProvider = "Microsoft Base Cryptographic Provider v1.0";
		public const int DefaultProviderType = 1;

		public const int EXPORT_PRIVATE_KEYS = 0x4;
		public const int CERT_NAME_SIMPLE_DISPLAY_TYPE = 4;
		public const int CERT_NAME_ISSUER_FLAG = 0x1;
		public const int CERT_ALT_NAME_RFC822_NAME = 2;
		/// <summary>
		/// Disposition value for the dwAddDisposition argument of CertAddCertificateContextToStore.
		/// </summary>
		public const int CERT_STORE_ADD_NEW = 1;
		/// <summary>
		/// Flags that can be OR-ed into the dwStrType of CertNameToStrW together with
		/// CERT_X500_NAME_STR.
		/// </summary>
		public const int CERT_NAME_STR_REVERSE_FLAG = 0x02000000;
		public const int CERT_NAME_STR_NO_PLUS_FLAG = 0x20000000;

		public const int CERT_X500_NAME_STR = 3;

		/// <summary>
		/// Blob types for the dwBlobType argument of CryptExportKey.
		/// </summary>
		public const int PUBLICKEYBLOB = 0x6;
		public const int PRIVATEKEYBLOB = 0x7;

		#endregion
		#region CryptAPI

		#region Certificate Functions

		/// <summary>
		/// On success ppChainContext receives a chain context that the caller owns and must release
		/// with CertFreeCertificateChain; hChainEngine, pTime and pvReserved are plain ints, so
		/// callers pass 0 for them.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertGetCertificateChain", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertGetCertificateChain(int hChainEngine, IntPtr pCertContext, int pTime,
			IntPtr hCertStore, ref CERT_CHAIN_PARA pChainPara, int dwFlags, int pvReserved, ref IntPtr ppChainContext);

		/// <summary>
		/// The policy id is an int so CERT_CHAIN_POLICY_SSL can be passed directly; the
		/// verification verdict comes back in pPolicyStatus.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertVerifyCertificateChainPolicy", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertVerifyCertificateChainPolicy(int pszPolicyOID, IntPtr pChainContext,
			ref CERT_CHAIN_POLICY_PARA pPolicyPara, ref CERT_CHAIN_POLICY_STATUS pPolicyStatus);

		/// <summary>
		/// Start with IntPtr.Zero as pPrevCertContext and feed each result back in; the previous
		/// context is released by the call, and IntPtr.Zero marks the end of the store.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertEnumCertificatesInStore", SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertEnumCertificatesInStore(IntPtr hCertStore, IntPtr pPrevCertContext);

		/// <summary>
		/// Returns the same context with its reference count raised, so a context kept past
		/// enumeration needs this, and each duplicate needs its own CertFreeCertificateContext.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertDuplicateCertificateContext", SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertDuplicateCertificateContext(IntPtr pCertContext);

		[DllImport(CryptApiDll, EntryPoint = "CertFreeCertificateChain", SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern int CertFreeCertificateChain(IntPtr pChainContext);

		[DllImport(CryptApiDll, EntryPoint = "CertFreeCertificateContext", SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern int CertFreeCertificateContext(IntPtr pCertContext);

		/// <summary>
		/// Fills pszNameString up to cchNameString characters and returns the count including the
		/// terminating null, so a result of 1 means an empty name.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertGetNameStringW", ExactSpelling = true, SetLastError = true,
			 CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public static extern int CertGetNameStringW(IntPtr pCertContext, int dwType, int dwFlags, IntPtr pvTypePara, 
			StringBuilder pszNameString, int cchNameString);

		/// <summary>
		/// Searches a counted native array of extensions by OID string and returns IntPtr.Zero when
		/// none matches.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertFindExtension", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true,
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertFindExtension(string pszObjId, int cExtensions, IntPtr rgExtensions);

		[DllImport(CryptApiDll, EntryPoint = "CertFindAttribute", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true,
			CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertFindAttribute(string pszObjId, int cAttr, IntPtr rgAttr);

		/// <summary>
		/// Returns IntPtr.Zero when the store holds no certificate matching pCertId.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertGetSubjectCertificateFromStore", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertGetSubjectCertificateFromStore(IntPtr hCertStore, int dwCertEncodingType, IntPtr pCertId);

		/// <summary>
		/// ppStoreContext is an IntPtr, so passing IntPtr.Zero skips receiving the added context.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertAddCertificateContextToStore", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertAddCertificateContextToStore(IntPtr hCertStore, IntPtr pCertContext,	int dwAddDisposition, 
			 IntPtr ppStoreContext);

		/// <summary>
		/// The passed context is released by this call, so it must not be freed again afterwards.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertDeleteCertificateFromStore", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertDeleteCertificateFromStore(IntPtr pCertContext);

		/// <summary>
		/// Call first with pvData as IntPtr.Zero to learn the size in pcbData, then allocate that
		/// many bytes and call again.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertGetCertificateContextProperty", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, 
			CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, 
			IntPtr pvData, ref int pcbData);

		#endregion
		#region Certificate Info Functions

		/// <summary>
		/// Uses the same two-step sizing: pbEncoded IntPtr.Zero first to get pcbEncoded, then a
		/// buffer of that size.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertStrToNameW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CertStrToNameW(int dwCertEncodingType, string pszX500, int dwStrType, IntPtr pvReserved,
			 IntPtr pbEncoded, ref int pcbEncoded, IntPtr ppszError);

		/// <summary>
		/// Fills a caller-sized char array; the IntPtr overload below lets a first call pass
		/// IntPtr.Zero and 0 to get the needed length.
		/// </summary>
		[DllImport(CryptApiDll, EntryPoint = "CertNameToStrW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern int CertNameToStrW(int dwCertEncodingType, ref CRYPT_DATA_BLOB pName,
			int dwStrType, [Out] char[] psz, int csz);

		[DllImport(CryptApiDll, EntryPoint = "CertNameToStrW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern int CertNameToStrW(int dwCertEncodingType, ref CRYPT_DATA_BLOB pName,
			int dwStrType, IntPtr psz, int csz);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern int CertGetPublicKeyLength(int dwCertEncodingType, IntPtr pPublicKey);

		/// <summary>
		/// When pfCallerFreeProv comes back true the caller owns phCryptProv and must release it
		/// with CryptReleaseContext.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CryptAcquireCertificatePrivateKey(IntPtr pCert, int dwFlags, IntPtr pvReserved,
																		 ref HCRYPTPROV phCryptProv,
																		 ref int pdwKeySpec, ref bool pfCallerFreeProv);

		/// <summary>
		/// Returns IntPtr.Zero when no OID information matches the key.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CryptFindOIDInfo(int dwKeyType, byte[] pvKey, 
			int dwGroupId);

        #endregion
		#region CryptAcquireContext

		/// <summary>
		/// The string overload names a key container; the IntPtr overload below allows IntPtr.Zero
		/// for no named container.
		/// </summary>
		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CryptAcquireContext(ref HCRYPTPROV hProv, string container, string provider, int provType, int flags);

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CryptAcquireContext(ref HCRYPTPROV hProv, IntPtr container, string provider, int provType, int flags);

		#endregion
		#region CryptReleaseContext

		/// <summary>
		/// Releases a provider handle from CryptAcquireContext or one the caller owns after
		/// CryptAcquireCertificatePrivateKey.
		/// </summary>
		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptReleaseContext(HCRYPTPROV hProv, int flags);

		#endregion
		#region CryptGetProvParam

		/// <summary>
		/// Two overloads take the output buffer either as a managed byte array or as a raw pointer
		/// for the sizing call.
		/// </summary>
		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptGetProvParam(HCRYPTPROV hProv, int dwParam, byte[] pbData, ref int pdwDataLen,
			int dwFlags);

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptGetProvParam(HCRYPTPROV hProv, int dwParam, IntPtr pbData, ref int pdwDataLen,
			int dwFlags);

		#endregion
		#region Key Blob Encoding/Decoding

		/// <summary>
		/// pbData as IntPtr.Zero first returns the blob size in pdwDataLen; dwBlobType takes
		/// PUBLICKEYBLOB or PRIVATEKEYBLOB above.
		/// </summary>
		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptExportKey(HCRYPTKEY hKey, HCRYPTKEY hExpKey, int dwBlobType, int dwFlags,
			IntPtr pbData, ref int pdwDataLen);

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptImportKey(HCRYPTPROV hProv, IntPtr pbData, int dwDataLen, HCRYPTKEY hPubKey,
			int dwFlags, ref HCRYPTKEY phKey);

		#endregion
		#region CryptGenKey

		/// <summary>
		/// Keys created here or by CryptImportKey and CryptGetUserKey are released with
		/// CryptDestroyKey.
		/// </summary>
		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptGenKey(HCRYPTPROV hProv, ALG_ID Algid, int dwFlags, ref HCRYPTKEY phKey);

		#endregion
		#region CryptDestroyKey

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptDestroyKey(HCRYPTKEY hKey);

		#endregion
		#region CryptGetUserKey

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptGetUserKey(HCRYPTPROV hProv, ALG_ID dwKeySpec, ref HCRYPTKEY phUserKey);

		#endregion
		#region CryptGetKeyParam

		[DllImport(Advapi32Dll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptGetKeyParam(HCRYPTKEY hKey, int dwParam, byte[] pbData, ref int pdwDataLen, 
			int dwFlags);

		#endregion
		#region Decoding/Encoding

		/// <summary>
		/// The int overload takes a predefined numeric structure type, the string overload an OID
		/// string; both size with pvStructInfo IntPtr.Zero first.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptDecodeObject(int CertEncodingType, int lpszStructType, IntPtr pbEncoded,
			int cbEncoded, int flags, IntPtr pvStructInfo, ref int cbStructInfo);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptDecodeObject(int CertEncodingType, string lpszStructType, IntPtr pbEncoded, 
			int cbEncoded, int flags, IntPtr pvStructInfo, ref int cbStructInfo);

		/// <summary>
		/// Three overloads differ only in the structure type encoded; each sizes with pbEncoded
		/// IntPtr.Zero first.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptEncodeObject(int CertEncodingType, int lpszStructType,
			ref CRYPT_BIT_BLOB pvStructInfo, IntPtr pbEncoded, ref int pcbEncoded);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptEncodeObject(int CertEncodingType, int lpszStructType,
			ref CERT_ENHKEY_USAGE pvStructInfo, IntPtr pbEncoded, ref int pcbEncoded);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptEncodeObject(int CertEncodingType, string lpszStructType,
			ref CERT_EXTENSIONS pvStructInfo, IntPtr pbEncoded, ref int pcbEncoded);

		#endregion
		#region Mesage functions

		/// <summary>
		/// Output sizes follow the same pattern: pass IntPtr.Zero for the output buffer to learn
		/// the byte count, then call with a buffer.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptDecryptMessage(ref CRYPT_DECRYPT_MESSAGE_PARA pDecryptPara, 
			IntPtr pbEncryptedBlob, int cbEncryptedBlob, IntPtr pbDecrypted, ref int pcbDecrypted, IntPtr ppXchgCert);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptEncryptMessage(ref CRYPT_ENCRYPT_MESSAGE_PARA pEncryptPara, int cRecipientCert, 
			IntPtr rgpRecipientCert, IntPtr pbToBeEncrypted, int cbToBeEncrypted, IntPtr pbEncryptedBlob, 
			ref int pcbEncryptedBlob);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, int dwSignerIndex, 
			IntPtr pbSignedBlob, int cbSignedBlob, IntPtr pbDecoded, ref int pcbDecoded, IntPtr ppSignerCert);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, int dwSignerIndex, 
			IntPtr pbDetachedSignBlob, int cbDetachedSignBlob, 
			int cToBeSigned, IntPtr rgpbToBeSigned, IntPtr rgcbToBeSigned, IntPtr ppSignerCert);

		/// <summary>
		/// Returns a certificate store handle built from the signed message, or IntPtr.Zero on
		/// failure.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CryptGetMessageCertificates(int dwMsgAndCertEncodingType, HCRYPTPROV hCryptProv, 
			int dwFlags, IntPtr pbSignedBlob, int cbSignedBlob);

		/// <summary>
		/// rgpbToBeSigned and rgcbToBeSigned are native arrays of cToBeSigned data pointers and
		/// lengths.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptSignMessage(ref CRYPT_SIGN_MESSAGE_PARA pSignPara, bool fDetachedSignature,
			int cToBeSigned, IntPtr rgpbToBeSigned, IntPtr rgcbToBeSigned, IntPtr pbSignedBlob, ref int pcbSignedBlob);

		#endregion
		#region PFX functions

		/// <summary>
		/// Returns a store handle or IntPtr.Zero on failure; the IntPtr overload below lets the
		/// password be passed as a raw pointer.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr PFXImportCertStore(ref CRYPT_DATA_BLOB blob, string password, int flags);

		[DllImport(CryptApiDll, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr PFXImportCertStore(ref CRYPT_DATA_BLOB blob, IntPtr password, int flags);

		/// <summary>
		/// Call first with an empty pPFX blob to learn the size, then again with an allocated
		/// buffer.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Unicode, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool PFXExportCertStoreEx(IntPtr hStore, ref CRYPT_DATA_BLOB pPFX, string  szPassword, 
			IntPtr pvReserved, int dwFlags);

		#endregion
		#region Signing Certificate Requests

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptExportPublicKeyInfo(HCRYPTPROV hCryptProv, ALG_ID dwKeySpec, int dwCertEncodingType,
			IntPtr pInfo, ref int pcbInfo);

		/// <summary>
		/// The IntPtr overload passes the request and algorithm as raw pointers; the one below
		/// marshals them from structs by reference.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptSignAndEncodeCertificate(HCRYPTPROV hCryptProv, ALG_ID dwKeySpec, 
			int dwCertEncodingType, int lpszStructType, IntPtr pvStructInfo, IntPtr pSignatureAlgorithm,
			IntPtr pvHashAuxInfo, IntPtr pbEncoded, ref int pcbEncoded);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool CryptSignAndEncodeCertificate(HCRYPTPROV hCryptProv, ALG_ID dwKeySpec, 
			int dwCertEncodingType, int lpszStructType, ref CERT_REQUEST_INFO pvStructInfo, 
			ref CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm, IntPtr pvHashAuxInfo, IntPtr pbEncoded, 
			ref int pcbEncoded);

		#endregion
		#region Signing Certificates

		/// <summary>
		/// Builds a context from encoded bytes, returning IntPtr.Zero on failure; the caller frees
		/// it with CertFreeCertificateContext.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CertCreateCertificateContext(int dwCertEncodingType, IntPtr pbCertEncoded,
			int cbCertEncoded);

		/// <summary>
		/// Two overloads set either a key provider info property or a raw data blob property.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CertSetCertificateContextProperty(IntPtr pCertContext, int dwPropId, 
			int dwFlags, ref CRYPT_KEY_PROV_INFO pvData);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CertSetCertificateContextProperty(IntPtr pCertContext, int dwPropId, 
			int dwFlags, ref CRYPT_DATA_BLOB pvData);

		/// <summary>
		/// pUsage as IntPtr.Zero first returns the needed size in pcbUsage.
		/// </summary>
		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CertGetEnhancedKeyUsage(IntPtr pCertContext, int dwFlags, IntPtr pUsage, 
			ref int pcbUsage);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true, 
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CertSetEnhancedKeyUsage(IntPtr pCertContext, ref CERT_ENHKEY_USAGE pUsage);

		[DllImport(CryptApiDll, CharSet = CharSet.Ansi, SetLastError = true,
			 CallingConvention = CallingConvention.StdCall)]
		public static extern bool	CryptVerifyCertificateSignature(HCRYPTPROV hCryptProv,
																	int dwCertEncodingType, IntPtr pbEncoded,
																	int cbEncoded,
																	ref CERT_PUBLIC_KEY_INFO pPublicKey);

		#endregion

		#endregion
		#region GetLastErrorText

		/// <summary>
		/// Tries crypt32 text, then advapi32 text, then a default; e.g. defaultMsg "Sign" and code
		/// 87 with no system text gives "Sign error - 87".
		/// </summary>
		public static string GetLastErrorText(string defaultMsg)
		{
			// Read the code before anything else, since the FormatMessageA calls in GetErrorText
			// may replace the thread's last error.
			int code = CryptWin32.GetLastError();
			string msg = GetErrorText(code, CryptWin32.CryptApiDll);
			if (StringUtils.IsEmpty(msg))
			{
				msg = CryptWin32.GetErrorText(code, CryptWin32.Advapi32Dll);
			}
			if (StringUtils.IsEmpty(msg))
			{
				msg = string.Format("{0} error - {1}", defaultMsg, code);
			}
			return msg;
		}

		/// <summary>
		/// Returns the code saved by the most recent SetLastError P/Invoke on the calling thread.
		/// </summary>
		public static int GetLastError()
		{
			return Marshal.GetLastWin32Error();
		}

		/// <summary>
		/// Looks up the message for code in moduleName, growing the buffer on demand; any other
		/// failure yields an empty string, which GetLastErrorText reads as no text.
		/// </summary>
		private static string GetErrorText(int code, string moduleName)
		{
			// Seeding ret and sz this way makes the loop body run at least once.
			int ret = Win32.ERROR_INSUFFICIENT_BUFFER;
			int sz = 0;
			// Starts at 0x400 (1024) characters; the capacity passed to FormatMessageA bounds the
			// message it may write.
			StringBuilder str = new StringBuilder(0x400);
			IntPtr hModule = Win32.GetModuleHandleA(moduleName);
			while ((sz == 0) && (ret == Win32.ERROR_INSUFFICIENT_BUFFER))
			{
				sz = Win32.FormatMessageA(0x1800, 
					new HandleRef(null, hModule), code, 0, str, str.Capacity, IntPtr.Zero);

				if (sz == 0)
				{
					ret = Marshal.GetLastWin32Error();
					if (ret == Win32.ERROR_INSUFFICIENT_BUFFER)
					{
						// Capacity goes 1024, 2048, 4096 and so on until the message fits.
						str.Capacity = str.Capacity * 2;
					}
				}
			}
			// Trim strips surrounding whitespace such as the line break that ends system messages.
			return str.ToString().Trim();
		}

		#endregion
	}
}
