/*
 * Gathers the constants, flag values and marshaling layouts needed to call the Windows CryptoAPI
 * through platform invoke. The types hold no state and serve only as the shapes and values passed
 * to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.CryptApi {
	/// <summary>
	/// Sequential layout keeps the fields in declared order so their offsets match the native
	/// record, and reordering them would misalign every later field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct CRYPT_KEY_PROV_INFO
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszContainerName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszProvName;

		public int dwProvType;

		public int dwFlags;

		public int cProvParam;

		/// <summary>
		/// Because this is a raw pointer, the marshaler copies no parameter array, and cProvParam
		/// gives its entry count.
		/// </summary>
		public IntPtr rgProvParam;

		public int dwKeySpec;
	}

	internal enum CRYPT_CONTEXT_FLAGS : int
	{
		/// <summary>
		/// The unchecked cast is needed because 0xF0000000 exceeds int.MaxValue, so the member
		/// keeps the same bit pattern as a negative int.
		/// </summary>
		CRYPT_VERIFYCONTEXT = unchecked((int)0xF0000000),
		CRYPT_NEWKEYSET = 0x00000008,
		CRYPT_DELETEKEYSET = 0x00000010,
		CRYPT_MACHINE_KEYSET = 0x00000020,
		CRYPT_SILENT = 0x00000040
	}

	internal enum GET_PROV_PARAM_FLAGS : int
	{
		PP_ENUMCONTAINERS = 0x00000002
	}

	internal enum GET_PROV_PARAM_ENUM_FLAGS : int
	{
		None = 0x00000000,
		CRYPT_FIRST = 0x00000001,
		CRYPT_NEXT = 0x00000002
	}

	internal delegate IntPtr PFN_CRYPT_GET_SIGNER_CERTIFICATE(
		IntPtr pvGetArg,
		int dwCertEncodingType,
		IntPtr pSignerId,
		IntPtr hMsgCertStore);

	public enum CertificateEncoding : int
	{
		X509_ASN_ENCODING = 0x00000001,
		X509_NDR_ENCODING = 0x00000002,
		PKCS_7_ASN_ENCODING = 0x00010000,
		PKCS_7_NDR_ENCODING = 0x00020000,
		/// <summary>
		/// This has the same value as X509_ASN_ENCODING, so the two names alias one value, and
		/// since the enum lacks [Flags], a combined value such as 0x00010001 prints as a plain
		/// number.
		/// </summary>
		CRYPT_ASN_ENCODING = 0x00000001,
		CRYPT_NDR_ENCODING = 0x00000002,
	}

	/// <summary>
	/// Each member is a single bit, so usages combine with OR: digital signature plus key
	/// encipherment gives 0x80 | 0x20 = 0xA0.
	/// </summary>
	[Flags]
	public enum CertificateUsageFlags : int
	{
		CERT_DIGITAL_SIGNATURE_KEY_USAGE = 0x80,
		CERT_NON_REPUDIATION_KEY_USAGE = 0x40,
		CERT_KEY_ENCIPHERMENT_KEY_USAGE = 0x20,
		CERT_DATA_ENCIPHERMENT_KEY_USAGE = 0x10,
		CERT_KEY_AGREEMENT_KEY_USAGE = 0x08,
		CERT_KEY_CERT_SIGN_KEY_USAGE = 0x04,
		CERT_OFFLINE_CRL_SIGN_KEY_USAGE = 0x02,
	}

	public struct CertificateEnhancedUsage
	{
		public const string OID_PKIX_KP = "1.3.6.1.5.5.7.3";
		public const string OID_PKIX_KP_SERVER_AUTH = "1.3.6.1.5.5.7.3.1";
		public const string OID_PKIX_KP_CLIENT_AUTH = "1.3.6.1.5.5.7.3.2";
		public const string OID_PKIX_KP_CODE_SIGNING = "1.3.6.1.5.5.7.3.3";
		public const string OID_PKIX_KP_EMAIL_PROTECTION = "1.3.6.1.5.5.7.3.4";

		public const string OID_KP_CTL_USAGE_SIGNING = "1.3.6.1.4.1.311.10.3.1";
		public const string OID_KP_TIME_STAMP_SIGNING = "1.3.6.1.4.1.311.10.3.2";
	}

	internal enum CRYPT_ACQUIRE_FLAGS : int
	{
		CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001,
		CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 0x00000002,
		CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004,
		CRYPT_ACQUIRE_SILENT_FLAG = 0x00000040
	}

	internal enum GET_KEY_PARAM_FLAGS : int
	{
		KP_ALGID = 0x00000007,
		KP_KEYLEN = 0x00000009
	}

	/// <summary>
	/// This class contains definitions used to skip certificate validation errors.
	/// </summary>
	internal struct SECURITY_IGNORE_FLAGS
	{
		public const int SECURITY_FLAG_IGNORE_REVOCATION = 0x00000080;
		public const int SECURITY_FLAG_IGNORE_UNKNOWN_CA = 0x00000100;
		public const int SECURITY_FLAG_IGNORE_WRONG_USAGE = 0x00000200;
		public const int SECURITY_FLAG_IGNORE_CERT_CN_INVALID = 0x00001000;
		public const int SECURITY_FLAG_IGNORE_CERT_DATE_INVALID = 0x00002000;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct CRYPT_OID_INFO
	{
		public int cbSize;

		/// <summary>
		/// The OID is marshaled as an ANSI string while the name below is UTF-16, so the two fields
		/// use different encodings.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string pszOID;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszName;

		public int dwGroupId;

		public int dwValue;

		public CRYPT_DATA_BLOB ExtraInfo;
	}

	internal enum CRYPT_OID_INFO_FLAGS : int
	{
		/// <summary>
		/// These are selectors, not bits: OR-ing OID_KEY (1) and NAME_KEY (2) yields 3, which is
		/// ALGID_KEY.
		/// </summary>
		CRYPT_OID_INFO_OID_KEY = 0x00000001,
		CRYPT_OID_INFO_NAME_KEY = 0x00000002,
		CRYPT_OID_INFO_ALGID_KEY = 0x00000003,
		CRYPT_OID_INFO_SIGN_KEY = 0x00000004
	}
}
