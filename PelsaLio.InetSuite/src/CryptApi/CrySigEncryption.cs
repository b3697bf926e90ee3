/*
 * Numeric constants for Windows CryptoAPI calls, covering provider enumeration, context and key
 * acquisition, key queries, OID lookup and certificate name formatting. Enums whose members are
 * distinct bits can be OR-combined; the rest select one value per call.
 */
using System.Security.Cryptography;
using PelsaLio.InetSuite.CryptApi;

namespace PelsaLio.InetSuite.CryptApi
{
	internal enum GetProvParamFlags
	{
		PP_ENUMCONTAINERS = 0x00000002,
	}
	
	internal enum GetProvParamEnumFlags
	{
		None = 0x00000000,
		CRYPT_FIRST = 0x00000001,
		CRYPT_NEXT = 0x00000002,
	}
	
	internal enum CryptContextFlags
	{
		/// <summary>
		/// The unchecked cast is required because 0xF0000000 exceeds int.MaxValue, so it becomes a
		/// negative int with the same bits.
		/// </summary>
		CRYPT_VERIFYCONTEXT = unchecked((int)0xF0000000),
		CRYPT_NEWKEYSET = 0x00000008, // New key container public/private.
		CRYPT_DELETEKEYSET = 0x00000010, // Delete key container.
		CRYPT_MACHINE_KEYSET = 0x00000020, // Local machine key set instead of user store.
		CRYPT_SILENT = 0x00000040, // No UI.
	}
	
	internal enum GetKeyParamFlags
	{
		KP_ALGID = 0x00000007,
		KP_KEYLEN = 0x00000009,
	}
	
	internal enum OidInfoFlags
	{
		/// <summary>
		/// These are sequential selectors, not bits: 1 OR 2 gives 3, which collides with
		/// CRYPT_OID_INFO_ALGID_KEY.
		/// </summary>
		CRYPT_OID_INFO_OID_KEY = 1,
		CRYPT_OID_INFO_NAME_KEY = 2,
		CRYPT_OID_INFO_ALGID_KEY = 3,
		CRYPT_OID_INFO_SIGN_KEY = 4
	}
	
	internal enum CertificateNameType
	{
		CERT_SIMPLE_NAME_STR = 1,
		CERT_OID_NAME_STR = 2,
		CERT_X500_NAME_STR = 3
	}
	
	internal enum CryptAcquireFlags
	{
		CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001,
		CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 0x00000002,
		CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004,
		CRYPT_ACQUIRE_SILENT_FLAG = 0x00000040,
	}
}
