using System;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.Sspi {
	/// <summary>
	/// This class contains definitions for the external security subsystems.
	/// </summary>
	public enum SspiReturnCode : int
	{
		/// <summary>
		/// No error.
		/// </summary>
		OK = 0,

		/// <summary>
		/// Error during the auth.
		/// </summary>
		Error,

		/// <summary>
		/// Need to reauth.
		/// </summary>
		ReAuthNeeded,

		/// <summary>
		/// Token is ready to sent; still need to continue in auth phase.
		/// </summary>
		AuthContinueNeeded,

		/// <summary>
		/// Server asks to send the auth data.
		/// </summary>
		AuthDataNeeded,

		/// <summary>
		/// Client asks to provide more auth data.
		/// </summary>
		AuthMoreDataNeeded,

		/// <summary>
		/// Server asks the client to complete the auth token.
		/// </summary>
		CompleteNeeded,

		/// <summary>
		/// Server asks the client to continue the auth.
		/// </summary>
		ContinueNeeded,

		/// <summary>
		/// Server asks the client to close the security context.
		/// </summary>
		ClosingNeeded,

		/// <summary>
		/// Server asks the client to provide more data to encode.
		/// </summary>
		MoreDataNeeded,

		/// <summary>
		/// Sits between MoreDataNeeded and ContinueAndMoreDataNeeded; adding members before it
		/// shifts every later numeric value.
		/// </summary>
		EncodeNeeded,

		/// <summary>
		/// Client asks to continue the auth and provide more data.
		///</summary>
		ContinueAndMoreDataNeeded,

		/// <summary>
		/// Need a client (user) credential to continue.
		/// </summary>
		CredentialNeeded
	}

	/// <summary>
	/// This class contains definitions for external security needs.
	/// </summary>
	internal enum AuthTypes : long
	{
		/// <summary>
		/// Get the package for client side.
		/// </summary>
		AUTHTYPE_CLIENT = 1,

		/// <summary>
		/// Get the package for server side.
		/// </summary>
		AUTHTYPE_SERVER = 2
	}

	/// <summary>
	/// Declared as long, so the values must be narrowed to 32 bits where native buffer descriptors
	/// take them.
	/// </summary>
	internal enum SecBufferType : long
	{
		/// <summary>
		/// Empty buffer.
		/// </summary>
		SECBUFFER_EMPTY = 0,					// Undefined, replaced by provider

		/// <summary>
		/// Data buffer.
		/// </summary>
		SECBUFFER_DATA = 1,						// Packet data

		/// <summary>
		/// Security token.
		/// </summary>
		SECBUFFER_TOKEN = 2,					// Security token

		/// <summary>
		/// Parameters.
		/// </summary>
		SECBUFFER_PKG_PARAMS = 3,				// Package specific parameters

		/// <summary>
		/// Missing data buffer.
		/// </summary>
		SECBUFFER_MISSING = 4,					// Missing Data indicator

		/// <summary>
		/// Extra data buffer.
		/// </summary>
		SECBUFFER_EXTRA = 5,					// Extra data

		/// <summary>
		/// Stream trailer data.
		/// </summary>
		SECBUFFER_STREAM_TRAILER = 6,			// Security Trailer

		/// <summary>
		/// Stream heade data.
		/// </summary>
		SECBUFFER_STREAM_HEADER = 7,			// Security Header

		/// <summary>
		/// Negotiation info data.
		/// </summary>
		SECBUFFER_NEGOTIATION_INFO = 8			// Hints from the negotiation pkg
	}

	/// <summary>
	/// Bits requested from the client-side context call; the matching granted bits come back in
	/// ClientContextRet.
	/// </summary>
	[Flags]
	internal enum ClientContextReq : long
	{
		ISC_REQ_DELEGATE = 0x00000001L,
		ISC_REQ_MUTUAL_AUTH = 0x00000002L,
		ISC_REQ_REPLAY_DETECT = 0x00000004L,
		ISC_REQ_SEQUENCE_DETECT = 0x00000008L,
		ISC_REQ_CONFIDENTIALITY = 0x00000010L,
		ISC_REQ_USE_SESSION_KEY = 0x00000020L,
		ISC_REQ_PROMPT_FOR_CREDS = 0x00000040L,
		ISC_REQ_USE_SUPPLIED_CREDS = 0x00000080L,
		ISC_REQ_ALLOCATE_MEMORY = 0x00000100L,
		ISC_REQ_USE_DCE_STYLE = 0x00000200L,
		ISC_REQ_DATAGRAM = 0x00000400L,
		ISC_REQ_CONNECTION = 0x00000800L,
		ISC_REQ_CALL_LEVEL = 0x00001000L,
		/// <summary>
		/// From here the request and return flags differ: ISC_RET_CALL_LEVEL is 0x2000, not 0x1000,
		/// so do not map one enum onto the other by value.
		/// </summary>
		ISC_REQ_EXTENDED_ERROR = 0x00004000L,
		ISC_REQ_STREAM = 0x00008000L,
		ISC_REQ_INTEGRITY = 0x00010000L,
		ISC_REQ_IDENTIFY = 0x00020000L,
		ISC_REQ_NULL_SESSION = 0x00040000L,
	}

	[Flags]
	internal enum ClientContextRet : long
	{
		ISC_RET_DELEGATE = 0x00000001L,
		ISC_RET_MUTUAL_AUTH = 0x00000002L,
		ISC_RET_REPLAY_DETECT = 0x00000004L,
		ISC_RET_SEQUENCE_DETECT = 0x00000008L,
		ISC_RET_CONFIDENTIALITY = 0x00000010L,
		ISC_RET_USE_SESSION_KEY = 0x00000020L,
		ISC_RET_USED_COLLECTED_CREDS = 0x00000040L,
		ISC_RET_USED_SUPPLIED_CREDS = 0x00000080L,
		ISC_RET_ALLOCATED_MEMORY = 0x00000100L,
		ISC_RET_USED_DCE_STYLE = 0x00000200L,
		ISC_RET_DATAGRAM = 0x00000400L,
		ISC_RET_CONNECTION = 0x00000800L,
		ISC_RET_INTERMEDIATE_RETURN = 0x00001000L,
		ISC_RET_CALL_LEVEL = 0x00002000L,
		ISC_RET_EXTENDED_ERROR = 0x00004000L,
		ISC_RET_STREAM = 0x00008000L,
		ISC_RET_INTEGRITY = 0x00010000L,
		ISC_RET_IDENTIFY = 0x00020000L,
		ISC_RET_NULL_SESSION = 0x00040000L,
		ISC_RET_MANUAL_CRED_VALIDATION = 0x00080000L,
		ISC_RET_RESERVED1 = 0x00100000L,
		ISC_RET_FRAGMENT_ONLY = 0x00200000L
	};

	/// <summary>
	/// Each protocol version has separate server and client bits; a client selection must use only
	/// the client bits.
	/// </summary>
	[Flags]
	internal enum SChannelProtocols : long
	{
		SP_PROT_SSL2_SERVER		= 0x00000004L,
		SP_PROT_SSL2_CLIENT		= 0x00000008L,
		SP_PROT_SSL3_SERVER		= 0x00000010L,
		SP_PROT_SSL3_CLIENT		= 0x00000020L,
		SP_PROT_TLS1_SERVER		= 0x00000040L,
		SP_PROT_TLS1_CLIENT		= 0x00000080L,
		SP_PROT_TLS1_1_SERVER	= 0x00000100L, 
		SP_PROT_TLS1_1_CLIENT	= 0x00000200L, 
		SP_PROT_TLS1_2_SERVER	= 0x00000400L,
		SP_PROT_TLS1_2_CLIENT	= 0x00000800L,
		SP_PROT_TLS1_3_SERVER	= 0x00001000L,
		SP_PROT_TLS1_3_CLIENT	= 0x00002000L,
	}



	/// <summary>
	/// Library-level protocol choice, not provider values; each bit has to be translated into the
	/// SChannelProtocols bit for the right side.
	/// </summary>
	[Flags]
	public enum TlsFlags : int
	{
		None		= 0x0000000,
		UseSSL2		= 0x0000001,
		UseSSL3		= 0x0000002,
		UseTLS		= 0x0000004,
		UseTLS11	= 0x0000008,
		UseTLS12	= 0x0000010,
		UseTLS13	= 0x0000020,
		/// <summary>
		/// Not a protocol: the peer certificate passes whatever its chain status.
		/// </summary>
		IgnoreInvalidCertificate = 0x0000040
	}

	/// <summary>
	/// Bit values equal the SECURITY_IGNORE_FLAGS constants, so they can be passed through
	/// unchanged.
	/// </summary>
	[Flags]
	public enum CertificateVerifyFlags : long
	{
		None						= 0x000000000,
		IgnoreRevocation			= 0x000000080,
		IgnoreUnknownAuthority		= 0x000000100,
		IgnoreWrongUsage			= 0x000000200,
		IgnoreCommonNameInvalid		= 0x000001000,
		IgnoreDateInvalid			= 0x000002000,
		/// <summary>
		/// Covers every bit in the low 16, including the individual ignore flags above it.
		/// </summary>
		IgnoreChainPolicyErrors		= 0x00000ffff
	}

	/// <summary>
	/// Credential options for the secure channel provider; manual and automatic validation are
	/// separate bits and only one should be set.
	/// </summary>
	[Flags]
	internal enum SChannelCredFlags : long
	{
		SCH_CRED_NO_SYSTEM_MAPPER			= 0x00000002,
		SCH_CRED_NO_SERVERNAME_CHECK		= 0x00000004,
		SCH_CRED_MANUAL_CRED_VALIDATION		= 0x00000008,
		SCH_CRED_NO_DEFAULT_CREDS			= 0x00000010,
		SCH_CRED_AUTO_CRED_VALIDATION		= 0x00000020,
		SCH_CRED_USE_DEFAULT_CREDS			= 0x00000040,
		SCH_SEND_ROOT_CERT					= 0x00040000,
		SCH_USE_STRONG_CRYPTO				= 0x00400000
	}

	/// <summary>
	/// Attribute codes for QueryContextAttributes; each code needs the overload whose output
	/// matches it.
	/// </summary>
	internal enum ContextAttributes : long
	{
		SECPKG_ATTR_REMOTE_CERT_CONTEXT = 0x53,
		/// <summary>
		/// Pair with the overload taking SecPkgContext_StreamSizes; the remote certificate code
		/// uses the IntPtr overload.
		/// </summary>
		SECPKG_ATTR_STREAM_SIZES = 0x04
	}

	/// <summary>
	/// Server-side request flags; several bits differ from the client values, such as
	/// ASC_REQ_STREAM being 0x10000.
	/// </summary>
	[Flags]
	internal enum ServerContextReq : long
	{
		ASC_REQ_DELEGATE            = 0x00000001L,
		ASC_REQ_MUTUAL_AUTH         = 0x00000002L,
		ASC_REQ_REPLAY_DETECT       = 0x00000004L,
		ASC_REQ_SEQUENCE_DETECT     = 0x00000008L,
		ASC_REQ_CONFIDENTIALITY     = 0x00000010L,
		ASC_REQ_USE_SESSION_KEY     = 0x00000020L,
		ASC_REQ_ALLOCATE_MEMORY     = 0x00000100L,
		ASC_REQ_USE_DCE_STYLE       = 0x00000200L,
		ASC_REQ_DATAGRAM            = 0x00000400L,
		ASC_REQ_CONNECTION          = 0x00000800L,
		ASC_REQ_CALL_LEVEL          = 0x00001000L,
		ASC_REQ_EXTENDED_ERROR      = 0x00008000L,
		ASC_REQ_STREAM              = 0x00010000L,
		ASC_REQ_INTEGRITY           = 0x00020000L,
		ASC_REQ_LICENSING           = 0x00040000L,
		ASC_REQ_IDENTIFY            = 0x00080000L,
		ASC_REQ_ALLOW_NULL_SESSION  = 0x00100000L,
		ASC_REQ_ALLOW_NON_USER_LOGONS=0x00200000L,
		ASC_REQ_ALLOW_CONTEXT_REPLAY= 0x00400000L,
		ASC_REQ_FRAGMENT_TO_FIT     = 0x00800000L,
		/// <summary>
		/// Out of numeric order but valid; it sits below ASC_REQ_EXTENDED_ERROR in value.
		/// </summary>
		ASC_REQ_FRAGMENT_SUPPLIED   = 0x00002000L,
		ASC_REQ_NO_TOKEN            = 0x01000000L
	}
		
	/// <summary>
	/// Bits granted by the server-side accept call, read back through the attributes output.
	/// </summary>
	[Flags]
	internal enum ServerContextRet : long
	{
		ASC_RET_DELEGATE			= 0x00000001L,
		ASC_RET_MUTUAL_AUTH			= 0x00000002L,
		ASC_RET_REPLAY_DETECT		= 0x00000004L,
		ASC_RET_SEQUENCE_DETECT		= 0x00000008L,
		ASC_RET_CONFIDENTIALITY		= 0x00000010L,
		ASC_RET_USE_SESSION_KEY		= 0x00000020L,
		ASC_RET_ALLOCATED_MEMORY	= 0x00000100L,
		ASC_RET_USED_DCE_STYLE		= 0x00000200L,
		ASC_RET_DATAGRAM			= 0x00000400L,
		ASC_RET_CONNECTION			= 0x00000800L,
		ASC_RET_CALL_LEVEL			= 0x00002000L,
		ASC_RET_THIRD_LEG_FAILED	= 0x00004000L,
		ASC_RET_EXTENDED_ERROR		= 0x00008000L,
		ASC_RET_STREAM				= 0x00010000L,
		ASC_RET_INTEGRITY			= 0x00020000L,
		ASC_RET_LICENSING			= 0x00040000L,
		ASC_RET_IDENTIFY			= 0x00080000L,
		ASC_RET_NULL_SESSION		= 0x00100000L,
		ASC_RET_ALLOW_NON_USER_LOGONS=0x00200000L,
		ASC_RET_ALLOW_CONTEXT_REPLAY= 0x00400000L,
		ASC_RET_FRAGMENT_ONLY		= 0x00800000L,
		ASC_RET_NO_TOKEN			= 0x01000000L
	}

	/// <summary>
	/// Indicates to whom a credential applies.
	/// </summary>
	/// <remarks>
	/// To initialize a security context, an application must first obtain a 
	/// handle to the account or user credentials by using the 
	/// <see cref="ISspiInterface.AcquireCredentialsHandle"/> function. 
	/// To obtain a handle to the credentials associated with the currently logged-on user, 
	/// use <see cref="SECPKG_CRED_OUTBOUND"/>. 
	/// </remarks>
	[Flags]
	public enum CredentialUseFlags : long
	{
		/// <summary>
		/// Validates an inbound credential.
		/// </summary>
		SECPKG_CRED_INBOUND = 0x00000001,

		/// <summary>
		/// Validates an outbound credential.
		/// </summary>
		SECPKG_CRED_OUTBOUND = 0x00000002,

		/// <summary>
		/// Validates a credential for both inbound and outbound use.
		/// </summary>
		SECPKG_CRED_BOTH = SECPKG_CRED_INBOUND | SECPKG_CRED_OUTBOUND
	}

	/// <summary>
	/// Provider call table; each method returns the provider status code, with zero meaning
	/// success.
	/// </summary>
	internal interface ISspiInterface
	{
		/// <summary>
		/// Overload passing an explicit user identity for negotiated authentication.
		/// </summary>
		int AcquireCredentialsHandle(
			string principal,
			string moduleName,
			int usage,
			int logonID,
			ref AuthIdentity authdata,
			int keyCallback,
			int keyArgument,
			[In, Out] ref SecurityHandle handle,
			[In, Out] ref long timestamp);

		/// <summary>
		/// Overload for no explicit identity, passing IntPtr.Zero so the current logon credentials
		/// are used.
		/// </summary>
		int AcquireCredentialsHandle(
			string principal,
			string moduleName,
			int usage,
			int logonID,
			IntPtr authData,
			int keyCallback,
			int keyArgument,
			[In, Out] ref SecurityHandle handle,
			[In, Out] ref long timestamp);

		/// <summary>
		/// Overload taking secure channel credentials for encrypted connections.
		/// </summary>
		int AcquireCredentialsHandle(
			string principal,
			string moduleName,
			int usage,
			int logonID,
			ref SChannelCred authdata,
			int keyCallback,
			int keyArgument,
			[In, Out] ref SecurityHandle handle,
			[In, Out] ref long timestamp);

		int ApplyControlToken(
			ref SecurityHandle contextHandle,
			ref SecBufferDesc input);

		int CompleteAuthToken(
			ref SecurityHandle contextHandle,
			ref SecBufferDesc token);

		int DecryptMessage(
			ref SecurityHandle contextHandle,
			ref SecBufferDesc message,
			int messageSeqNo,
			IntPtr pfQOP);

		int DeleteSecurityContext(
			ref SecurityHandle handle);

		int EncryptMessage(
			ref SecurityHandle contextHandle,
			int qualityOfProtection,
			ref SecBufferDesc input,
			int sequenceNumber);

		int EnumerateSecurityPackages(
			out int pkgnum,
			out IntPtr arrayptr);

		/// <summary>
		/// Releases memory the provider allocated, as from EnumerateSecurityPackages or calls made
		/// with the allocate memory request flag.
		/// </summary>
		int FreeContextBuffer(
			IntPtr contextBuffer);

		int FreeCredentialsHandle(
			ref SecurityHandle handle);

		/// <summary>
		/// First call form with no existing context and no input token.
		/// </summary>
		int InitializeSecurityContext(
			ref SecurityHandle credentialHandle,
			IntPtr context,
			string targetName,
			int requirements,
			int reservedI,
			int endianness,
			IntPtr inputBuffer,
			int reservedII,
			ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);

		/// <summary>
		/// Later call form carrying the existing context and the token received from the peer.
		/// </summary>
		int InitializeSecurityContext(
			ref SecurityHandle credentialHandle,
			ref SecurityHandle context,
			string targetName,
			int requirements,
			int reservedI,
			int endianness,
			ref SecBufferDesc inputBuffer,
			int reservedII,
			ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);

		/// <summary>
		/// Target name passed as a pointer so a null target can be given.
		/// </summary>
		int InitializeSecurityContext(
			ref SecurityHandle credentialHandle,
			ref SecurityHandle context,
			IntPtr targetName,
			int requirements,
			int reservedI,
			int endianness,
			IntPtr inputBuffer,
			int reservedII,
			ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			ref long timestamp);

		/// <summary>
		/// Used for attributes whose result is a pointer.
		/// </summary>
		int QueryContextAttributes(
			ref SecurityHandle ContextHandle,
			int ulAttribute,
			ref IntPtr name);

		int QueryContextAttributes(
			ref SecurityHandle ContextHandle,
			int ulAttribute,
			ref SecPkgContext_StreamSizes name);

		int QueryCredentialAttributes(
			ref SecurityHandle phContext,
			int attribute,
			IntPtr buffer);

		/// <summary>
		/// Seal and unseal share their argument layout with EncryptMessage and DecryptMessage.
		/// </summary>
		int SealMessage(
			ref SecurityHandle contextHandle,
			int qualityOfProtection,
			ref SecBufferDesc input,
			int sequenceNumber);

		int UnsealMessage(
			ref SecurityHandle contextHandle,
			ref SecBufferDesc message,
			int messageSeqNo,
			IntPtr pfQOP);

		int ImpersonateSecurityContext(
			ref SecurityHandle contextHandle);

		/// <summary>
		/// Must follow every ImpersonateSecurityContext so the thread regains its own identity.
		/// </summary>
		int RevertSecurityContext(
			ref SecurityHandle contextHandle);



		/// <summary>
		/// Later server call with an existing context and the client token.
		/// </summary>
		int AcceptSecurityContext(
			ref SecurityHandle credentialHandle,
			ref SecurityHandle context,
			ref SecBufferDesc inputBuffer,
			int requirements,
			int targetDataRep,
			ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);

		/// <summary>
		/// First server call form with neither a context nor input.
		/// </summary>
		int AcceptSecurityContext(
			ref SecurityHandle credentialHandle,
			IntPtr context,
			IntPtr inputBuffer,
			int requirements,
			int targetDataRep,
			[In, Out] ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);

		/// <summary>
		/// First server call with the client's first token but no context yet.
		/// </summary>
		int AcceptSecurityContext(
			ref SecurityHandle credentialHandle,
			IntPtr context,
			ref SecBufferDesc inputBuffer,
			int requirements,
			int targetDataRep,
			ref SecurityHandle newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);

		/// <summary>
		/// Output context is passed as a pointer, so no new handle is returned to the caller.
		/// </summary>
		int AcceptSecurityContext(
			ref SecurityHandle credentialHandle,
			ref SecurityHandle context,
			IntPtr inputBuffer,
			int requirements,
			int targetDataRep,
			IntPtr newContext,
			ref SecBufferDesc outputBuffer,
			ref int attributes,
			[In, Out] ref long timestamp);


	}

}
