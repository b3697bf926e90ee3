/*
 * Gives managed shapes to CryptoAPI handles, constants and structs, all laid out sequentially so
 * P/Invoke can pass them to native calls field for field. CryptData owns a block of native memory:
 * its Data pointer and DataSize are handed to a native call, Reduce trims the count to what was
 * written, and the explicit conversion copies that many bytes into a managed BinaryData, which
 * Utils.BytesToHex can print. Win32 declares the kernel32 imports used to turn system error
 * numbers into text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.CryptApi
{
	/// <summary>
	/// A CryptoAPI provider handle (HCRYPTPROV); it marshals as the bare handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HCRYPTPROV
	{
		public IntPtr Handle;
	}

	/// <summary>
	/// A CryptoAPI key handle (HCRYPTKEY); it marshals as the bare handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HCRYPTKEY
	{
		public IntPtr Handle;
	}

	/// <summary>
	/// The key specs (ALG_ID) that the key calls take, as the CryptoAPI defines them.
	/// </summary>
	public enum ALG_ID : int
	{
		AT_KEYEXCHANGE = 1,
		AT_SIGNATURE = 2
	}

	internal sealed class CryptEncodingTypes
	{
		/// <summary>
		/// When a field takes both message and certificate encoding, such as
		/// dwMsgAndCertEncodingType, the two values are combined with a bitwise OR.
		/// </summary>
		public const int X509_ASN_ENCODING = 0x00000001;
		public const int PKCS_7_ASN_ENCODING = 0x00010000;
	}

	internal sealed class CryptStructTypes
	{
		public const int X509_NAME = 7;
	}

	internal enum CertPropIdType : int
	{
		CERT_KEY_PROV_INFO_PROP_ID = 2,
		CERT_SHA1_HASH_PROP_ID = 3,
		CERT_FRIENDLY_NAME_PROP_ID = 11
	}

	internal enum CertNameTypes : int
	{
		CERT_NAME_SIMPLE_DISPLAY_TYPE = 4
	}

	internal enum CertNameFlags : int
	{
		CERT_NAME_ISSUER_FLAG = 0x1
	}

	internal enum CertNameStrTypes : int
	{
		CERT_SIMPLE_NAME_STR = 1,
		CERT_OID_NAME_STR = 2,
		/// <summary>
		/// The two flag members are bits meant to be ORed onto CERT_SIMPLE_NAME_STR or
		/// CERT_OID_NAME_STR, not used as a name type on their own.
		/// </summary>
		CERT_NAME_STR_REVERSE_FLAG = 0x02000000,
		CERT_NAME_STR_NO_PLUS_FLAG = 0x20000000
	}

	internal enum CertAltNameType : int
	{
		CERT_ALT_NAME_RFC822_NAME = 2
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_DATA_BLOB
	{
		/// <summary>
		/// A count of bytes at pbData; the blob only points at memory and frees nothing.
		/// </summary>
		public int cbData;
		public IntPtr pbData;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_BIT_BLOB
	{
		public int cbData;
		public IntPtr pbData;
		/// <summary>
		/// The number of unused bits in the last byte of the bit string.
		/// </summary>
		public int cUnusedBits;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_ALGORITHM_IDENTIFIER
	{
		/// <summary>
		/// LPStr marshals the object identifier as a pointer to a null-terminated ANSI string.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string pszObjId;
		public CRYPT_DATA_BLOB Parameters;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_PUBLIC_KEY_INFO
	{
		public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
		public CRYPT_BIT_BLOB PublicKey;
	}

	/// <summary>
	/// NotBefore and NotAfter are FILETIME values.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_INFO
	{
		public int dwVersion;
		public CRYPT_DATA_BLOB SerialNumber;
		public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
		public CRYPT_DATA_BLOB Issuer;
		/// <summary>
		/// DateTime.FromFileTimeUtc turns these 64-bit values into a DateTime.
		/// </summary>
		public long NotBefore;
		public long NotAfter;
		public CRYPT_DATA_BLOB Subject;
		public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
		public CRYPT_BIT_BLOB IssuerUniqueId;
		public CRYPT_BIT_BLOB SubjectUniqueId;
		public int cExtension;
		public IntPtr rgExtension;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_CONTEXT
	{
		public int dwCertEncodingType;
		public IntPtr pbCertEncoded;
		public int cbCertEncoded;
		/// <summary>
		/// Points to the certificate's CERT_INFO; read it with Marshal.PtrToStructure and do not
		/// free it.
		/// </summary>
		public IntPtr pCertInfo;
		public IntPtr hCertStore;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_EXTENSION
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string pszObjId;
		/// <summary>
		/// A plain bool marshals as a 4-byte Win32 BOOL, which keeps this layout aligned with the
		/// native struct.
		/// </summary>
		public bool fCritical;
		public CRYPT_DATA_BLOB Value;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_EXTENSIONS
	{
		public int cExtension;
		public IntPtr rgExtension;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_ENHKEY_USAGE
	{
		public int cUsageIdentifier;
		public IntPtr rgpszUsageIdentifier;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_REQUEST_INFO
	{
		public int dwVersion;
		public CRYPT_DATA_BLOB Subject;
		public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
		public int cAttribute;
		public IntPtr rgAttribute;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_NAME_INFO
	{
		public int cRDN;
		public IntPtr rgRDN;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_RDN
	{
		public int cRDNAttr;
		public IntPtr rgRDNAttr;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_RDN_ATTR
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string pszObjId;
		public int dwValueType;
		public CRYPT_DATA_BLOB Value;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_ALT_NAME_INFO
	{
		public int cAltEntry;
		public IntPtr rgAltEntry;
	}

	/// <summary>
	/// Only the RFC 822 name of the entry's union is read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_ALT_NAME_ENTRY
	{
		/// <summary>
		/// The string below holds a name only when this choice equals CERT_ALT_NAME_RFC822_NAME
		/// (2); for other choices the native union holds different data.
		/// </summary>
		public int dwAltNameChoice;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszRfc822Name;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_USAGE_MATCH
	{
		public int dwType;
		public CERT_ENHKEY_USAGE Usage;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_CHAIN_PARA
	{
		/// <summary>
		/// Like every cbSize field here, this must be set to Marshal.SizeOf of the struct before
		/// the call.
		/// </summary>
		public int cbSize;
		public CERT_USAGE_MATCH RequestedUsage;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_CHAIN_POLICY_PARA
	{
		public int cbSize;
		public int dwFlags;
		public IntPtr pvExtraPolicyPara;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SSL_EXTRA_CERT_CHAIN_POLICY_PARA
	{
		public int cbSize;
		public int dwAuthType;
		public int fdwChecks;
		/// <summary>
		/// A native pointer to a wide string, so the caller allocates it and frees it after the
		/// call.
		/// </summary>
		public IntPtr pwszServerName;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CERT_CHAIN_POLICY_STATUS
	{
		public int cbSize;
		/// <summary>
		/// Zero when the chain passes the policy; otherwise it holds the error number.
		/// </summary>
		public int dwError;
		public int lChainIndex;
		public int lElementIndex;
		public IntPtr pvExtraPolicyStatus;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_DECRYPT_MESSAGE_PARA
	{
		public int cbSize;
		public int dwMsgAndCertEncodingType;
		public int cCertStore;
		public IntPtr rghCertStore;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_ENCRYPT_MESSAGE_PARA
	{
		public int cbSize;
		public int dwMsgEncodingType;
		public IntPtr hCryptProv;
		public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
		public IntPtr pvEncryptionAuxInfo;
		public int dwFlags;
		public int dwInnerContentType;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_VERIFY_MESSAGE_PARA
	{
		public int cbSize;
		public int dwMsgAndCertEncodingType;
		public IntPtr hCryptProv;
		public IntPtr pfnGetSignerCertificate;
		public IntPtr pvGetArg;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_SIGN_MESSAGE_PARA
	{
		public int cbSize;
		public int dwMsgEncodingType;
		public IntPtr pSigningCert;
		public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
		public IntPtr pvHashAuxInfo;
		public int cMsgCert;
		public IntPtr rgpMsgCert;
		public int cMsgCrl;
		public IntPtr rgpMsgCrl;
		public int cAuthAttr;
		public IntPtr rgAuthAttr;
		public int cUnauthAttr;
		public IntPtr rgUnauthAttr;
		public int dwFlags;
		public int dwInnerContentType;
	}

	/// <summary>
	/// Native memory for the CryptoAPI calls, freed on Dispose.
	/// </summary>
	internal class CryptData : IDisposable
	{
		/// <summary>
		/// An empty CryptData has a zero pointer and size, so Dispose on it does nothing.
		/// </summary>
		public CryptData()
		{
			this.Data = IntPtr.Zero;
			this.DataSize = 0;
		}

		public CryptData(int size) : this()
		{
			this.Allocate(size);
		}

		public void Allocate(int size)
		{
			// Frees any earlier block first, so calling Allocate again does not leak; the new
			// block is not zeroed.
			this.Free();
			this.Data = Marshal.AllocHGlobal(size);
			this.DataSize = size;
		}

		/// <summary>
		/// Takes the stream's bytes from its position on.
		/// </summary>
		public void FromStream(Stream stream)
		{
			// The buffer holds only what is left after the position; a 10-byte stream at position
			// 4 gives 6 bytes.
			byte[] bytes = new byte[stream.Length - stream.Position];
			stream.Read(bytes, 0, bytes.Length);
			this.Allocate(bytes.Length);
			Marshal.Copy(bytes, 0, this.Data, bytes.Length);
		}

		/// <summary>
		/// Counts only the first size bytes from now on.
		/// </summary>
		public void Reduce(int size)
		{
			// Only lowers the count and keeps the allocation; Free still releases the whole block.
			// For example, after Allocate(256) and a native call that wrote 40 bytes, Reduce(40)
			// makes the conversion copy 40 bytes, while Reduce(300) is ignored.
			if (size < this.DataSize)
			{
				this.DataSize = size;
			}
		}

		private void Free()
		{
			// The zero check lets Free and Dispose run more than once without a double free.
			if (this.Data != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this.Data);
				this.Data = IntPtr.Zero;
				this.DataSize = 0;
			}
		}

		public void Dispose()
		{
			this.Free();
		}

		public static explicit operator BinaryData(CryptData data)
		{
			// Copies DataSize bytes, so a zero size gives an empty array. The CryptData still owns
			// its native block and must still be disposed.
			byte[] bytes = new byte[data.DataSize];
			if (data.DataSize > 0)
			{
				Marshal.Copy(data.Data, bytes, 0, data.DataSize);
			}
			return new BinaryData(bytes);
		}

		public IntPtr Data { get; private set; }

		public int DataSize { get; private set; }
	}

	/// <summary>
	/// Bytes copied out of native memory.
	/// </summary>
	internal class BinaryData
	{
		public BinaryData(byte[] bytes)
		{
			this.Bytes = bytes;
		}

		public byte[] Bytes { get; }
	}

	internal sealed class Utils
	{
		private Utils()
		{
		}

		/// <summary>
		/// Two upper-case hex digits a byte, in stored order.
		/// </summary>
		public static string BytesToHex(BinaryData data)
		{
			// Bytes 0x0A and 0xFF give "0AFF".
			return BitConverter.ToString(data.Bytes).Replace("-", string.Empty);
		}
	}

	/// <summary>
	/// The kernel32 calls CryptWin32 uses to read system error texts.
	/// </summary>
	internal sealed class Win32
	{
		/// <summary>
		/// The system error number for a buffer that is too small for the result.
		/// </summary>
		public const int ERROR_INSUFFICIENT_BUFFER = 122;

		private Win32()
		{
		}

		/// <summary>
		/// SetLastError = true lets Marshal.GetLastWin32Error read the failure code after the call.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr GetModuleHandleA(string moduleName);

		/// <summary>
		/// HandleRef keeps the owner of the module handle alive until the native call returns.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int FormatMessageA(int flags, HandleRef source, int messageId, int languageId,
			System.Text.StringBuilder buffer, int size, IntPtr arguments);
	}
}
