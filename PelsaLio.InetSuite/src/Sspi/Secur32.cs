/*
 * Declares the SSPI structures in their native field order and a class that hands each
 * ISspiInterface call to the matching secur32.dll export. Each public method returns the native
 * status code unchanged. Nothing here checks that code, so the caller decides what a result means.
 * Where the native parameter is pointer-sized, int arguments are widened with new IntPtr(int), so
 * 0 becomes a null pointer. Several overloads bind the same export with different parameter types,
 * so that an optional argument can be passed either as IntPtr.Zero or as a structure by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// A security handle (SecHandle/CredHandle/CtxtHandle) of the provider.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SecurityHandle
	{
		/// <summary>
		/// Both parts are pointer-sized, matching the ULONG_PTR fields of the native handle.
		/// </summary>
		public IntPtr LowPart;
		public IntPtr HighPart;

		/// <summary>
		/// default(SecurityHandle) is empty, so a handle that was never filled in tests as empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return (this.LowPart == IntPtr.Zero) && (this.HighPart == IntPtr.Zero); }
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SecBuffer
	{
		/// <summary>
		/// Byte count, buffer type (a SecBufferType value) and data pointer, in the native order
		/// that SecBuffers relies on when it steps through an array.
		/// </summary>
		public int cbBuffer;
		public int BufferType;
		public IntPtr pvBuffer;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SecBufferDesc
	{
		/// <summary>
		/// pBuffers points at cBuffers consecutive SecBuffer entries in unmanaged memory.
		/// </summary>
		public int ulVersion;
		public int cBuffers;
		public IntPtr pBuffers;
	}

	/// <summary>
	/// The Schannel credential description (SCHANNEL_CRED, version 4).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SChannelCred
	{
		/// <summary>
		/// dwVersion is set to this value to tell Schannel which layout of the structure it is
		/// given.
		/// </summary>
		public const int SCHANNEL_CRED_VERSION = 4;

		public int dwVersion;
		/// <summary>
		/// cCreds is the count of certificate contexts in the array that paCred points at; 0 and a
		/// null pointer give none.
		/// </summary>
		public int cCreds;
		public IntPtr paCred;
		public IntPtr hRootStore;
		public int cMappers;
		public IntPtr aphMappers;
		public int cSupportedAlgs;
		public IntPtr palgSupportedAlgs;
		/// <summary>
		/// A bit mask of the TLS/SSL protocol versions that may be negotiated.
		/// </summary>
		public int grbitEnabledProtocols;
		public int dwMinimumCipherStrength;
		public int dwMaximumCipherStrength;
		public int dwSessionLifespan;
		public int dwFlags;
		public int dwCredFormat;
	}

	/// <summary>
	/// A user name, domain and password (SEC_WINNT_AUTH_IDENTITY_W).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct AuthIdentity
	{
		/// <summary>
		/// The value for Flags that tells the provider the strings are UTF-16, which
		/// CharSet.Unicode on this struct makes them.
		/// </summary>
		public const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;

		public string User;
		/// <summary>
		/// Each length counts characters, not bytes, and leaves out the terminating null.
		/// </summary>
		public int UserLength;
		public string Domain;
		public int DomainLength;
		public string Password;
		public int PasswordLength;
		public int Flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SecPkgContext_StreamSizes
	{
		/// <summary>
		/// cbHeader and cbTrailer are the bytes to reserve before and after the data in one
		/// encrypted message; cbMaximumMessage is the largest payload one EncryptMessage call
		/// takes. The structure is filled through the QueryContextAttributes overload that takes it
		/// by reference.
		/// </summary>
		public int cbHeader;
		public int cbTrailer;
		public int cbMaximumMessage;
		public int cBuffers;
		public int cbBlockSize;
	}

	/// <summary>
	/// The provider calls, imported from secur32.dll. Where that library does not exist, as
	/// under Mono, the first call throws DllNotFoundException, which TlsSspi turns into SspiError.
	/// </summary>
	internal sealed class Secur32 : ISspiInterface
	{
		/// <summary>
		/// Every import below names this library, so all of them resolve from the same module.
		/// </summary>
		private const string Secur32Dll = "secur32.dll";

		[DllImport(Secur32Dll, EntryPoint = "AcquireCredentialsHandleW", CharSet = CharSet.Unicode)]
		private static extern int NativeAcquireCredentialsHandle(string principal, string moduleName, int usage, IntPtr logonID, ref AuthIdentity authdata, IntPtr keyCallback, IntPtr keyArgument, ref SecurityHandle handle, ref long timestamp);

		/// <summary>
		/// The overload for packages that take a user name and password, such as NTLM. logonID,
		/// keyCallback and keyArgument are widened to pointers; passing 0 gives null.
		/// </summary>
		public int AcquireCredentialsHandle(string principal, string moduleName, int usage, int logonID, ref AuthIdentity authdata, int keyCallback, int keyArgument, ref SecurityHandle handle, ref long timestamp)
		{
			return NativeAcquireCredentialsHandle(principal, moduleName, usage, new IntPtr(logonID), ref authdata, new IntPtr(keyCallback), new IntPtr(keyArgument), ref handle, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcquireCredentialsHandleW", CharSet = CharSet.Unicode)]
		private static extern int NativeAcquireCredentialsHandle(string principal, string moduleName, int usage, IntPtr logonID, IntPtr authData, IntPtr keyCallback, IntPtr keyArgument, ref SecurityHandle handle, ref long timestamp);

		/// <summary>
		/// Passing IntPtr.Zero as authData asks for the credentials of the current logon.
		/// </summary>
		public int AcquireCredentialsHandle(string principal, string moduleName, int usage, int logonID, IntPtr authData, int keyCallback, int keyArgument, ref SecurityHandle handle, ref long timestamp)
		{
			return NativeAcquireCredentialsHandle(principal, moduleName, usage, new IntPtr(logonID), authData, new IntPtr(keyCallback), new IntPtr(keyArgument), ref handle, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcquireCredentialsHandleW", CharSet = CharSet.Unicode)]
		private static extern int NativeAcquireCredentialsHandle(string principal, string moduleName, int usage, IntPtr logonID, ref SChannelCred authdata, IntPtr keyCallback, IntPtr keyArgument, ref SecurityHandle handle, ref long timestamp);

		/// <summary>
		/// The overload for Schannel, which takes an SChannelCred instead of a user identity.
		/// </summary>
		public int AcquireCredentialsHandle(string principal, string moduleName, int usage, int logonID, ref SChannelCred authdata, int keyCallback, int keyArgument, ref SecurityHandle handle, ref long timestamp)
		{
			return NativeAcquireCredentialsHandle(principal, moduleName, usage, new IntPtr(logonID), ref authdata, new IntPtr(keyCallback), new IntPtr(keyArgument), ref handle, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "ApplyControlToken", CharSet = CharSet.Unicode)]
		private static extern int NativeApplyControlToken(ref SecurityHandle contextHandle, ref SecBufferDesc input);

		/// <summary>
		/// Passes a control token in the input descriptor to an existing context.
		/// </summary>
		public int ApplyControlToken(ref SecurityHandle contextHandle, ref SecBufferDesc input)
		{
			return NativeApplyControlToken(ref contextHandle, ref input);
		}

		[DllImport(Secur32Dll, EntryPoint = "CompleteAuthToken", CharSet = CharSet.Unicode)]
		private static extern int NativeCompleteAuthToken(ref SecurityHandle contextHandle, ref SecBufferDesc token);

		/// <summary>
		/// Completes a token that the package asked the caller to finish before sending it.
		/// </summary>
		public int CompleteAuthToken(ref SecurityHandle contextHandle, ref SecBufferDesc token)
		{
			return NativeCompleteAuthToken(ref contextHandle, ref token);
		}

		[DllImport(Secur32Dll, EntryPoint = "DecryptMessage", CharSet = CharSet.Unicode)]
		private static extern int NativeDecryptMessage(ref SecurityHandle contextHandle, ref SecBufferDesc message, int messageSeqNo, IntPtr pfQOP);

		/// <summary>
		/// Decrypts in place: the provider rewrites the types and sizes of the entries in the
		/// descriptor, so the caller reads the result from the same SecBuffers. pfQOP may be
		/// IntPtr.Zero.
		/// </summary>
		public int DecryptMessage(ref SecurityHandle contextHandle, ref SecBufferDesc message, int messageSeqNo, IntPtr pfQOP)
		{
			return NativeDecryptMessage(ref contextHandle, ref message, messageSeqNo, pfQOP);
		}

		[DllImport(Secur32Dll, EntryPoint = "DeleteSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeDeleteSecurityContext(ref SecurityHandle handle);

		/// <summary>
		/// The handle is passed by reference, as the native call takes a pointer to it.
		/// </summary>
		public int DeleteSecurityContext(ref SecurityHandle handle)
		{
			return NativeDeleteSecurityContext(ref handle);
		}

		[DllImport(Secur32Dll, EntryPoint = "EncryptMessage", CharSet = CharSet.Unicode)]
		private static extern int NativeEncryptMessage(ref SecurityHandle contextHandle, int qualityOfProtection, ref SecBufferDesc input, int sequenceNumber);

		/// <summary>
		/// Encrypts in place in the buffers of the descriptor, which the caller sizes from
		/// SecPkgContext_StreamSizes.
		/// </summary>
		public int EncryptMessage(ref SecurityHandle contextHandle, int qualityOfProtection, ref SecBufferDesc input, int sequenceNumber)
		{
			return NativeEncryptMessage(ref contextHandle, qualityOfProtection, ref input, sequenceNumber);
		}

		[DllImport(Secur32Dll, EntryPoint = "EnumerateSecurityPackagesW", CharSet = CharSet.Unicode)]
		private static extern int NativeEnumerateSecurityPackages(out int pkgnum, out IntPtr arrayptr);

		/// <summary>
		/// arrayptr receives an array the provider allocates, which is released with
		/// FreeContextBuffer.
		/// </summary>
		public int EnumerateSecurityPackages(out int pkgnum, out IntPtr arrayptr)
		{
			return NativeEnumerateSecurityPackages(out pkgnum, out arrayptr);
		}

		[DllImport(Secur32Dll, EntryPoint = "FreeContextBuffer", CharSet = CharSet.Unicode)]
		private static extern int NativeFreeContextBuffer(IntPtr contextBuffer);

		/// <summary>
		/// Only for memory the provider allocated; memory from Marshal.AllocHGlobal is freed with
		/// FreeHGlobal instead, as SecBuffers.Dispose does.
		/// </summary>
		public int FreeContextBuffer(IntPtr contextBuffer)
		{
			return NativeFreeContextBuffer(contextBuffer);
		}

		[DllImport(Secur32Dll, EntryPoint = "FreeCredentialsHandle", CharSet = CharSet.Unicode)]
		private static extern int NativeFreeCredentialsHandle(ref SecurityHandle handle);

		/// <summary>
		/// Releases a credential handle obtained from AcquireCredentialsHandle.
		/// </summary>
		public int FreeCredentialsHandle(ref SecurityHandle handle)
		{
			return NativeFreeCredentialsHandle(ref handle);
		}

		[DllImport(Secur32Dll, EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
		private static extern int NativeInitializeSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, string targetName, int requirements, int reservedI, int endianness, IntPtr inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// The overload for the first call of a handshake: context and inputBuffer are pointers, so
		/// IntPtr.Zero passes no existing context and no input. reservedI and reservedII are passed
		/// through as given.
		/// </summary>
		public int InitializeSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, string targetName, int requirements, int reservedI, int endianness, IntPtr inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeInitializeSecurityContext(ref credentialHandle, context, targetName, requirements, reservedI, endianness, inputBuffer, reservedII, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
		private static extern int NativeInitializeSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, string targetName, int requirements, int reservedI, int endianness, ref SecBufferDesc inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// The overload for later calls: the context from the previous call and the peer's token in
		/// inputBuffer are both passed by reference, and newContext and outputBuffer receive the
		/// updated context and the next token.
		/// </summary>
		public int InitializeSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, string targetName, int requirements, int reservedI, int endianness, ref SecBufferDesc inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeInitializeSecurityContext(ref credentialHandle, ref context, targetName, requirements, reservedI, endianness, ref inputBuffer, reservedII, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
		private static extern int NativeInitializeSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, IntPtr targetName, int requirements, int reservedI, int endianness, IntPtr inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// Like the overload above, but the target name is a pointer, so IntPtr.Zero passes no
		/// target name.
		/// </summary>
		public int InitializeSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, IntPtr targetName, int requirements, int reservedI, int endianness, IntPtr inputBuffer, int reservedII, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeInitializeSecurityContext(ref credentialHandle, ref context, targetName, requirements, reservedI, endianness, inputBuffer, reservedII, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "QueryContextAttributesW", CharSet = CharSet.Unicode)]
		private static extern int NativeQueryContextAttributes(ref SecurityHandle ContextHandle, int ulAttribute, ref IntPtr name);

		/// <summary>
		/// For attributes the provider returns as a single pointer-sized value.
		/// </summary>
		public int QueryContextAttributes(ref SecurityHandle ContextHandle, int ulAttribute, ref IntPtr name)
		{
			return NativeQueryContextAttributes(ref ContextHandle, ulAttribute, ref name);
		}

		[DllImport(Secur32Dll, EntryPoint = "QueryContextAttributesW", CharSet = CharSet.Unicode)]
		private static extern int NativeQueryContextAttributes(ref SecurityHandle ContextHandle, int ulAttribute, ref SecPkgContext_StreamSizes name);

		/// <summary>
		/// For the stream sizes, which the provider writes into the structure passed by reference.
		/// </summary>
		public int QueryContextAttributes(ref SecurityHandle ContextHandle, int ulAttribute, ref SecPkgContext_StreamSizes name)
		{
			return NativeQueryContextAttributes(ref ContextHandle, ulAttribute, ref name);
		}

		[DllImport(Secur32Dll, EntryPoint = "QueryCredentialAttributesW", CharSet = CharSet.Unicode)]
		private static extern int NativeQueryCredentialAttributes(ref SecurityHandle phContext, int attribute, IntPtr buffer);

		/// <summary>
		/// buffer points at memory the caller provides for the attribute's value.
		/// </summary>
		public int QueryCredentialAttributes(ref SecurityHandle phContext, int attribute, IntPtr buffer)
		{
			return NativeQueryCredentialAttributes(ref phContext, attribute, buffer);
		}

		[DllImport(Secur32Dll, EntryPoint = "SealMessage", CharSet = CharSet.Unicode)]
		private static extern int NativeSealMessage(ref SecurityHandle contextHandle, int qualityOfProtection, ref SecBufferDesc input, int sequenceNumber);

		/// <summary>
		/// Same parameter layout as EncryptMessage, bound to the SealMessage export.
		/// </summary>
		public int SealMessage(ref SecurityHandle contextHandle, int qualityOfProtection, ref SecBufferDesc input, int sequenceNumber)
		{
			return NativeSealMessage(ref contextHandle, qualityOfProtection, ref input, sequenceNumber);
		}

		[DllImport(Secur32Dll, EntryPoint = "UnsealMessage", CharSet = CharSet.Unicode)]
		private static extern int NativeUnsealMessage(ref SecurityHandle contextHandle, ref SecBufferDesc message, int messageSeqNo, IntPtr pfQOP);

		/// <summary>
		/// Same parameter layout as DecryptMessage, bound to the UnsealMessage export.
		/// </summary>
		public int UnsealMessage(ref SecurityHandle contextHandle, ref SecBufferDesc message, int messageSeqNo, IntPtr pfQOP)
		{
			return NativeUnsealMessage(ref contextHandle, ref message, messageSeqNo, pfQOP);
		}

		[DllImport(Secur32Dll, EntryPoint = "ImpersonateSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeImpersonateSecurityContext(ref SecurityHandle contextHandle);

		/// <summary>
		/// Impersonation applies to the calling thread.
		/// </summary>
		public int ImpersonateSecurityContext(ref SecurityHandle contextHandle)
		{
			return NativeImpersonateSecurityContext(ref contextHandle);
		}

		[DllImport(Secur32Dll, EntryPoint = "RevertSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeRevertSecurityContext(ref SecurityHandle contextHandle);

		/// <summary>
		/// Ends the impersonation begun by ImpersonateSecurityContext, and is called on the same
		/// thread.
		/// </summary>
		public int RevertSecurityContext(ref SecurityHandle contextHandle)
		{
			return NativeRevertSecurityContext(ref contextHandle);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcceptSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeAcceptSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, ref SecBufferDesc inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// The server-side overload for later handshake rounds: the existing context and the
		/// client's token in inputBuffer are both passed by reference.
		/// </summary>
		public int AcceptSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, ref SecBufferDesc inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeAcceptSecurityContext(ref credentialHandle, ref context, ref inputBuffer, requirements, targetDataRep, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcceptSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeAcceptSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, IntPtr inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// Passes neither a context nor input when both are IntPtr.Zero.
		/// </summary>
		public int AcceptSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, IntPtr inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeAcceptSecurityContext(ref credentialHandle, context, inputBuffer, requirements, targetDataRep, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcceptSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeAcceptSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, ref SecBufferDesc inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// The server's first round: no context yet (IntPtr.Zero), while the client's first token
		/// comes in inputBuffer.
		/// </summary>
		public int AcceptSecurityContext(ref SecurityHandle credentialHandle, IntPtr context, ref SecBufferDesc inputBuffer, int requirements, int targetDataRep, ref SecurityHandle newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeAcceptSecurityContext(ref credentialHandle, context, ref inputBuffer, requirements, targetDataRep, ref newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

		[DllImport(Secur32Dll, EntryPoint = "AcceptSecurityContext", CharSet = CharSet.Unicode)]
		private static extern int NativeAcceptSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, IntPtr inputBuffer, int requirements, int targetDataRep, IntPtr newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp);

		/// <summary>
		/// An existing context with no input, and newContext as a pointer, so IntPtr.Zero receives
		/// no new handle while outputBuffer still receives a token.
		/// </summary>
		public int AcceptSecurityContext(ref SecurityHandle credentialHandle, ref SecurityHandle context, IntPtr inputBuffer, int requirements, int targetDataRep, IntPtr newContext, ref SecBufferDesc outputBuffer, ref int attributes, ref long timestamp)
		{
			return NativeAcceptSecurityContext(ref credentialHandle, ref context, inputBuffer, requirements, targetDataRep, newContext, ref outputBuffer, ref attributes, ref timestamp);
		}

	}
}
