/*
 * Runs a TLS session on the Windows security provider through the ISspiInterface held in Api. An
 * abstract base is shared by a client and a server subclass, which differ in the handshake call
 * they make and in whether they demand the peer's certificate. A caller repeats GenContext,
 * feeding peer bytes in and sending the token it leaves in the stream, until it returns OK or
 * EncodeNeeded. Encrypt and Decrypt then use the context the handshake built, and EndSession
 * produces the close-notify token. The credentials and context handles are shared by all these
 * steps and freed by Dispose, and pendingInput carries unconsumed peer bytes into the next
 * GenContext or Decrypt call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PelsaLio.InetSuite.CryptApi;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// A TLS session over the Windows Schannel provider: the handshake (GenContext), record
	/// encryption and decryption, and the close-notify token. Every provider call that fails,
	/// and the provider's absence (no secur32.dll, as under Mono), ends in SspiError.
	/// </summary>
	public abstract class TlsSspi : IDisposable
	{
		/// <summary>
		/// Used as the package name whenever SecurityPackage is empty.
		/// </summary>
		internal const string SchannelPackage = "Microsoft Unified Security Protocol Provider";
		private const int SECBUFFER_VERSION = 0;
		private const int SECPKG_CRED_INBOUND = 1;
		private const int SECPKG_CRED_OUTBOUND = 2;
		/// <summary>
		/// Written as a four-byte token by EndSession, so that ApplyControlToken starts the
		/// shutdown of the context.
		/// </summary>
		private const int SCHANNEL_SHUTDOWN = 1;
		/// <summary>
		/// VerifyPeer uses these values for dwAuthType and picks the peer's side: a server checks a
		/// client certificate, and a client checks a server certificate.
		/// </summary>
		private const int AUTHTYPE_CLIENT = 1;
		private const int AUTHTYPE_SERVER = 2;

		/// <summary>
		/// Static, so every session shares one provider binding; being internal, it can be
		/// reassigned within the assembly.
		/// </summary>
		internal static ISspiInterface Api = new Secur32();

		/// <summary>
		/// Both handles start empty. AcquireCredentials fills credentials, the first NextToken call
		/// fills context, and Dispose frees both.
		/// </summary>
		internal SecurityHandle credentials;
		internal SecurityHandle context;
		/// <summary>
		/// Peer bytes held between calls. TakeInput puts them in front of the next input and then
		/// clears them.
		/// </summary>
		private byte[] pendingInput;

		protected TlsSspi()
		{
			// Defaults to TLS 1.0 through 1.2. The empty SecurityPackage means the Schannel
			// package is used.
			this.TlsFlags = TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12;
			this.SecurityPackage = string.Empty;
			this.StatusCode = 0;
			this.Certified = false;
		}

		~TlsSspi()
		{
			// Releases the provider handles when Dispose was never called; Dispose suppresses this
			// finalizer once it has run.
			Dispose(false);
		}

		/// <summary>
		/// Runs a provider call; a missing provider library becomes SspiError.
		/// </summary>
		internal static int Call(Func<int> call)
		{
			try
			{
				return call();
			}
			catch (DllNotFoundException ex)
			{
				throw new SspiError(SspiError.ProviderNotAvailable, SspiError.ProviderNotAvailableCode, ex);
			}
			catch (EntryPointNotFoundException ex)
			{
				throw new SspiError(SspiError.ProviderNotAvailable, SspiError.ProviderNotAvailableCode, ex);
			}
		}

		/// <summary>
		/// Translates the library's protocol choice into the provider's bits for one side. No
		/// protocol bit gives 0, which lets the provider use its default protocols.
		/// </summary>
		internal static int GetProtocols(TlsFlags flags, bool server)
		{
			// Each requested protocol adds the server or client bit of that version. For example,
			// UseTLS11 | UseTLS12 on a client gives SP_PROT_TLS1_1_CLIENT | SP_PROT_TLS1_2_CLIENT.
			// Other flags, such as IgnoreInvalidCertificate, play no part here.
			SChannelProtocols result = 0;
			if ((flags & TlsFlags.UseSSL2) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_SSL2_SERVER : SChannelProtocols.SP_PROT_SSL2_CLIENT;
			}
			if ((flags & TlsFlags.UseSSL3) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_SSL3_SERVER : SChannelProtocols.SP_PROT_SSL3_CLIENT;
			}
			if ((flags & TlsFlags.UseTLS) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_TLS1_SERVER : SChannelProtocols.SP_PROT_TLS1_CLIENT;
			}
			if ((flags & TlsFlags.UseTLS11) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_TLS1_1_SERVER : SChannelProtocols.SP_PROT_TLS1_1_CLIENT;
			}
			if ((flags & TlsFlags.UseTLS12) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_TLS1_2_SERVER : SChannelProtocols.SP_PROT_TLS1_2_CLIENT;
			}
			if ((flags & TlsFlags.UseTLS13) != 0)
			{
				result |= server ? SChannelProtocols.SP_PROT_TLS1_3_SERVER : SChannelProtocols.SP_PROT_TLS1_3_CLIENT;
			}
			return (int)result;
		}

		/// <summary>
		/// Chooses the credential direction, the protocol bits and the policy auth type, and
		/// decides whether GenContext must wait for a certificate before its first provider call.
		/// </summary>
		protected abstract bool IsServer { get; }

		/// <summary>
		/// One handshake call of the side: InitializeSecurityContext or AcceptSecurityContext.
		/// </summary>
		internal abstract int NextToken(ref SecBufferDesc input, bool hasInput, ref SecBufferDesc output, ref int attributes);

		/// <summary>
		/// Acquires Schannel credentials with the certificates given, the protocols of TlsFlags
		/// and the verify options.
		/// </summary>
		protected void AcquireCredentials(CertificateList certificates)
		{
			// Frees any earlier credentials first, so calling again with certificates replaces the
			// handle.
			this.FreeCredentials();
			SChannelCred cred = new SChannelCred();
			cred.dwVersion = SChannelCred.SCHANNEL_CRED_VERSION;
			cred.grbitEnabledProtocols = GetProtocols(this.TlsFlags, this.IsServer);
			// Manual validation leaves the chain check to VerifyPeer after the handshake.
			// No-default-creds keeps the provider from choosing a client certificate on its own.
			SChannelCredFlags flags = SChannelCredFlags.SCH_CRED_MANUAL_CRED_VALIDATION | SChannelCredFlags.SCH_CRED_NO_DEFAULT_CREDS;
			if (this.SendRootCertificate)
			{
				flags |= SChannelCredFlags.SCH_SEND_ROOT_CERT;
			}
			if (this.UseStrongCryptoAlgorithms)
			{
				flags |= SChannelCredFlags.SCH_USE_STRONG_CRYPTO;
			}
			cred.dwFlags = (int)flags;

			int count = (certificates == null) ? 0 : certificates.Count;
			// Math.Max reserves one slot when count is 0, for example 8 bytes on a 64-bit process.
			// In that case paCred stays IntPtr.Zero and the block goes unused. The finally frees
			// the block whether or not acquisition succeeds.
			IntPtr certArray = Marshal.AllocHGlobal(Math.Max(1, count) * IntPtr.Size);
			try
			{
				for (int i = 0; i < count; i++)
				{
					// Stores each certificate's native context pointer at offset i times the
					// pointer size.
					Marshal.WriteIntPtr(certArray, i * IntPtr.Size, certificates[i].ContextPtr);
				}
				cred.cCreds = count;
				cred.paCred = (count > 0) ? certArray : IntPtr.Zero;
				string package = StringUtils.IsEmpty(this.SecurityPackage) ? SchannelPackage : this.SecurityPackage;
				int usage = this.IsServer ? SECPKG_CRED_INBOUND : SECPKG_CRED_OUTBOUND;
				long timestamp = 0;
				SecurityHandle handle = new SecurityHandle();
				// The field is assigned only after success, so a failed call leaves credentials
				// empty, as FreeCredentials left them.
				int status = Call(() => Api.AcquireCredentialsHandle(null, package, usage, 0, ref cred, 0, 0, ref handle, ref timestamp));
				if (status != SspiError.SEC_E_OK)
				{
					throw new SspiError(status);
				}
				this.credentials = handle;
			}
			finally
			{
				Marshal.FreeHGlobal(certArray);
			}
		}

		/// <summary>
		/// One step of the handshake. buffer holds the peer's bytes from its position on, and
		/// afterwards the token to send (from position 0). CredentialNeeded asks for the local
		/// certificate, which comes with useCertificates and extraCerts on the next call; a server
		/// asks for it on its first step. Bytes the provider did not consume are kept for the next call.
		/// </summary>
		public SspiReturnCode GenContext(Stream buffer, CertificateList extraCerts, bool useCertificates)
		{
			// Input is taken before the credential check, so that on CredentialNeeded the same
			// bytes can go back into pendingInput and be replayed.
			byte[] input = this.TakeInput(buffer);
			// Credentials are acquired on the first step, and again whenever useCertificates is
			// set; in that case extraCerts are used.
			if (this.credentials.IsEmpty || useCertificates)
			{
				// Returns without calling the provider, keeping the client's first message in
				// pendingInput for the call that supplies the certificate.
				if (this.IsServer && !useCertificates)
				{
					this.pendingInput = input;
					return SspiReturnCode.CredentialNeeded;
				}
				this.AcquireCredentials(useCertificates ? extraCerts : null);
			}

			// Input slot 1 starts empty; the provider can mark it SECBUFFER_EXTRA when it leaves
			// bytes unconsumed. The output token is allocated by the provider because of the
			// ALLOCATE_MEMORY requirement.
			using (SecBuffers inBuffers = new SecBuffers(2))
			using (SecBuffers outBuffers = new SecBuffers(1))
			{
				inBuffers.Set(0, SecBufferType.SECBUFFER_TOKEN, input);
				inBuffers.Set(1, SecBufferType.SECBUFFER_EMPTY, null);
				outBuffers.Set(0, SecBufferType.SECBUFFER_TOKEN, null);
				SecBufferDesc inDesc = inBuffers.Desc;
				SecBufferDesc outDesc = outBuffers.Desc;
				int attributes = 0;
				// hasInput is false on a client's first call, before any server data exists.
				int status = this.NextToken(ref inDesc, input.Length > 0, ref outDesc, ref attributes);

				if (status == SspiError.SEC_E_INCOMPLETE_MESSAGE)
				{
					// The record is not complete yet. The unconsumed input is put back into buffer
					// from position 0, and pendingInput stays empty.
					WriteOutput(buffer, input);
					return SspiReturnCode.AuthMoreDataNeeded;
				}
				// The peer asked for a certificate these credentials lack. The input is kept for
				// the retry with useCertificates set.
				if (status == SspiError.SEC_I_INCOMPLETE_CREDENTIALS)
				{
					this.pendingInput = input;
					return SspiReturnCode.CredentialNeeded;
				}
				if ((status != SspiError.SEC_E_OK) && (status != SspiError.SEC_I_CONTINUE_NEEDED))
				{
					throw new SspiError(status);
				}

				// Bytes after the message the provider used, possibly null. They start the next
				// handshake message, or after the last step the first application record.
				byte[] extra = inBuffers.GetExtra(1, input);
				byte[] token = outBuffers.GetProviderData(0);
				WriteOutput(buffer, token);

				if (status == SspiError.SEC_I_CONTINUE_NEEDED)
				{
					this.pendingInput = extra;
					return SspiReturnCode.AuthContinueNeeded;
				}

				// Runs once the handshake completes. A bad chain does not throw; it shows only in
				// Certified and StatusCode.
				this.VerifyPeer();
				// With no final token to send but trailing peer bytes, those bytes go back to the
				// caller in buffer with EncodeNeeded. Otherwise they wait in pendingInput for
				// Decrypt.
				if ((extra != null) && (token.Length == 0))
				{
					WriteOutput(buffer, extra);
					return SspiReturnCode.EncodeNeeded;
				}
				this.pendingInput = extra;
				return SspiReturnCode.OK;
			}
		}

		/// <summary>
		/// Checks the peer's certificate chain with the SSL policy: CertificateFlags name the checks
		/// to skip and a client checks TargetName; IgnoreInvalidCertificate lets any chain pass.
		/// </summary>
		private void VerifyPeer()
		{
			IntPtr certContext = IntPtr.Zero;
			int status = Call(() => Api.QueryContextAttributes(ref this.context, (int)ContextAttributes.SECPKG_ATTR_REMOTE_CERT_CONTEXT, ref certContext));
			bool ignoreInvalid = (this.TlsFlags & TlsFlags.IgnoreInvalidCertificate) != 0;
			// With no peer certificate, a server counts as certified unless it requires one, and a
			// client counts as certified only with IgnoreInvalidCertificate. For example, a server
			// without RequireClientCertificate whose client sent nothing ends up with Certified
			// true and StatusCode 0.
			if ((status != SspiError.SEC_E_OK) || (certContext == IntPtr.Zero))
			{
				this.PeerCertificate = null;
				this.StatusCode = 0;
				this.Certified = this.IsServer ? !this.RequiresPeerCertificate : ignoreInvalid;
				return;
			}

			this.PeerCertificate = new Certificate(certContext);
			CERT_CHAIN_PARA chainPara = new CERT_CHAIN_PARA();
			chainPara.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_PARA));
			IntPtr chain = IntPtr.Zero;
			bool passed = false;
			// Builds the chain with CertChainFlags and no extra store. On failure the Win32 error
			// is recorded and passed stays false.
			if (!CryptWin32.CertGetCertificateChain(0, certContext, 0, IntPtr.Zero, ref chainPara, (int)this.CertChainFlags, 0, ref chain))
			{
				this.StatusCode = CryptWin32.GetLastError();
			}
			else
			{
				SSL_EXTRA_CERT_CHAIN_POLICY_PARA sslPara = new SSL_EXTRA_CERT_CHAIN_POLICY_PARA();
				sslPara.cbSize = Marshal.SizeOf(typeof(SSL_EXTRA_CERT_CHAIN_POLICY_PARA));
				sslPara.dwAuthType = this.IsServer ? AUTHTYPE_CLIENT : AUTHTYPE_SERVER;
				sslPara.fdwChecks = (int)this.CertificateFlags;
				// The cast yields null for a server, so only a client passes a name to the policy.
				sslPara.pwszServerName = Marshal.StringToHGlobalUni((this as TlsClientSspi)?.TargetName);
				IntPtr extraPara = Marshal.AllocHGlobal(sslPara.cbSize);
				try
				{
					Marshal.StructureToPtr(sslPara, extraPara, false);
					CERT_CHAIN_POLICY_PARA policyPara = new CERT_CHAIN_POLICY_PARA();
					policyPara.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_PARA));
					policyPara.pvExtraPolicyPara = extraPara;
					CERT_CHAIN_POLICY_STATUS policyStatus = new CERT_CHAIN_POLICY_STATUS();
					policyStatus.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_STATUS));
					passed = CryptWin32.CertVerifyCertificateChainPolicy(CryptWin32.CERT_CHAIN_POLICY_SSL, chain, ref policyPara, ref policyStatus);
					// The call's return only says whether the policy ran. The verdict is
					// policyStatus.dwError, where 0 means the chain passed.
					this.StatusCode = passed ? policyStatus.dwError : CryptWin32.GetLastError();
				}
				finally
				{
					// The chain, the marshalled structure and the name string are freed even if
					// the policy call throws.
					CryptWin32.CertFreeCertificateChain(chain);
					Marshal.FreeHGlobal(extraPara);
					Marshal.FreeHGlobal(sslPara.pwszServerName);
				}
			}
			// Example: passed true with dwError CERT_E_EXPIRED gives Certified false unless
			// IgnoreInvalidCertificate is set, and StatusCode keeps the code in both cases.
			this.Certified = (passed && (this.StatusCode == 0)) || ignoreInvalid;
		}

		/// <summary>
		/// TlsServerSspi overrides this with RequireClientCertificate. It is read only in
		/// VerifyPeer's no-certificate case.
		/// </summary>
		protected virtual bool RequiresPeerCertificate
		{
			get { return false; }
		}

		/// <summary>
		/// Encrypts size bytes of source from its position into TLS records written to
		/// destination, which is left at position 0.
		/// </summary>
		public SspiReturnCode Encrypt(Stream source, Stream destination, int size)
		{
			// The sizes are queried from the current context on each call, so they reflect the
			// negotiated session.
			SecPkgContext_StreamSizes sizes = this.StreamSizes;
			while (size > 0)
			{
				// Each record carries at most cbMaximumMessage bytes. For example, 40000 bytes
				// with a 16384 maximum become records of 16384, 16384 and 7232 bytes.
				int chunk = Math.Min(size, sizes.cbMaximumMessage);
				byte[] data = new byte[chunk];
				// Read may return fewer bytes than asked, so chunk becomes the count actually
				// read. A read of 0 ends the loop, leaving the rest of size unencrypted.
				chunk = source.Read(data, 0, chunk);
				if (chunk <= 0)
				{
					break;
				}
				using (SecBuffers buffers = new SecBuffers(4))
				{
					// Header and trailer arrays are sized from StreamSizes, so the provider
					// encrypts in place around the data buffer.
					buffers.Set(0, SecBufferType.SECBUFFER_STREAM_HEADER, new byte[sizes.cbHeader]);
					buffers.Set(1, SecBufferType.SECBUFFER_DATA, data, chunk);
					buffers.Set(2, SecBufferType.SECBUFFER_STREAM_TRAILER, new byte[sizes.cbTrailer]);
					buffers.Set(3, SecBufferType.SECBUFFER_EMPTY, null);
					SecBufferDesc desc = buffers.Desc;
					int status = Call(() => Api.EncryptMessage(ref this.context, 0, ref desc, 0));
					if (status != SspiError.SEC_E_OK)
					{
						throw new SspiError(status);
					}
					// Only the first three buffers are copied out: header, encrypted data and
					// trailer, in the order they form one record.
					for (int i = 0; i < 3; i++)
					{
						byte[] part = buffers.GetData(i);
						destination.Write(part, 0, part.Length);
					}
				}
				size -= chunk;
			}
			// Rewound so the caller reads the records from the start.
			destination.Position = 0;
			return SspiReturnCode.OK;
		}

		/// <summary>
		/// Decrypts the records of source from its position into destination. Bytes of an
		/// incomplete record, or those that follow a renegotiation request, are left in extra.
		/// </summary>
		public SspiReturnCode Decrypt(Stream source, Stream destination, Stream extra)
		{
			// Any bytes the handshake's last step left in pendingInput come first.
			byte[] input = this.TakeInput(source);
			// Each pass decrypts one record. The SECBUFFER_EXTRA bytes become the next pass's
			// input, so one call drains several records.
			while (input != null && input.Length > 0)
			{
				using (SecBuffers buffers = new SecBuffers(4))
				{
					buffers.Set(0, SecBufferType.SECBUFFER_DATA, input);
					buffers.Set(1, SecBufferType.SECBUFFER_EMPTY, null);
					buffers.Set(2, SecBufferType.SECBUFFER_EMPTY, null);
					buffers.Set(3, SecBufferType.SECBUFFER_EMPTY, null);
					SecBufferDesc desc = buffers.Desc;
					int status = Call(() => Api.DecryptMessage(ref this.context, ref desc, 0, IntPtr.Zero));
					// The partial record goes to extra rather than pendingInput. Plaintext from
					// earlier records in this call is already in destination.
					if (status == SspiError.SEC_E_INCOMPLETE_MESSAGE)
					{
						WriteOutput(extra, input);
						return SspiReturnCode.MoreDataNeeded;
					}
					if (status == SspiError.SEC_I_CONTEXT_EXPIRED)
					{
						return SspiReturnCode.ClosingNeeded;
					}
					if ((status != SspiError.SEC_E_OK) && (status != SspiError.SEC_I_RENEGOTIATE))
					{
						throw new SspiError(status);
					}
					// DecryptMessage relabels the buffers, so Find looks them up by type instead
					// of by index.
					byte[] data = buffers.Find(SecBufferType.SECBUFFER_DATA);
					if (data != null)
					{
						destination.Write(data, 0, data.Length);
					}
					input = buffers.Find(SecBufferType.SECBUFFER_EXTRA);
					// After a renegotiation request, decryption stops and the remaining bytes are
					// handed back in extra, which is replaced even when no bytes remain.
					if (status == SspiError.SEC_I_RENEGOTIATE)
					{
						WriteOutput(extra, input ?? new byte[0]);
						return SspiReturnCode.ReAuthNeeded;
					}
				}
			}
			return SspiReturnCode.OK;
		}

		/// <summary>
		/// Writes the close-notify token to destination; CompleteNeeded says there is one to send.
		/// </summary>
		public SspiReturnCode EndSession(Stream destination)
		{
			// With no handshake started there is nothing to close, and destination is left
			// untouched.
			if (this.context.IsEmpty)
			{
				return SspiReturnCode.OK;
			}
			using (SecBuffers control = new SecBuffers(1))
			{
				// This only marks the context for shutdown. The alert itself comes from the
				// handshake call that follows.
				control.Set(0, SecBufferType.SECBUFFER_TOKEN, BitConverter.GetBytes(SCHANNEL_SHUTDOWN));
				SecBufferDesc desc = control.Desc;
				int status = Call(() => Api.ApplyControlToken(ref this.context, ref desc));
				if (status != SspiError.SEC_E_OK)
				{
					throw new SspiError(status);
				}
			}
			using (SecBuffers inBuffers = new SecBuffers(1))
			using (SecBuffers outBuffers = new SecBuffers(1))
			{
				inBuffers.Set(0, SecBufferType.SECBUFFER_EMPTY, null);
				outBuffers.Set(0, SecBufferType.SECBUFFER_TOKEN, null);
				SecBufferDesc inDesc = inBuffers.Desc;
				SecBufferDesc outDesc = outBuffers.Desc;
				int attributes = 0;
				// The subclass's handshake call with empty input now produces the close-notify
				// alert. SEC_I_CONTEXT_EXPIRED is accepted here as a normal end.
				int status = this.NextToken(ref inDesc, false, ref outDesc, ref attributes);
				if ((status != SspiError.SEC_E_OK) && (status != SspiError.SEC_I_CONTEXT_EXPIRED))
				{
					throw new SspiError(status);
				}
				byte[] token = outBuffers.GetProviderData(0);
				WriteOutput(destination, token);
				// destination is replaced even when the token is empty.
				return (token.Length > 0) ? SspiReturnCode.CompleteNeeded : SspiReturnCode.OK;
			}
		}

		public SecPkgContext_StreamSizes StreamSizes
		{
			get
			{
				SecPkgContext_StreamSizes sizes = new SecPkgContext_StreamSizes();
				// Asks the provider for the header, trailer and maximum message sizes of this
				// context.
				int status = Call(() => Api.QueryContextAttributes(ref this.context, (int)ContextAttributes.SECPKG_ATTR_STREAM_SIZES, ref sizes));
				if (status != SspiError.SEC_E_OK)
				{
					throw new SspiError(status);
				}
				return sizes;
			}
		}

		internal static byte[] ReadInput(Stream stream)
		{
			// Reads from the position to the end in a single Read; Length needs a seekable stream.
			byte[] result = new byte[stream.Length - stream.Position];
			stream.Read(result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Reads the input of stream from its position, after the bytes kept from the last call.
		/// </summary>
		private byte[] TakeInput(Stream stream)
		{
			byte[] input = ReadInput(stream);
			if (this.pendingInput != null)
			{
				// Example: 5 kept bytes and 20 new bytes give a 25-byte array with the kept bytes
				// first.
				byte[] joined = new byte[this.pendingInput.Length + input.Length];
				Buffer.BlockCopy(this.pendingInput, 0, joined, 0, this.pendingInput.Length);
				Buffer.BlockCopy(input, 0, joined, this.pendingInput.Length, input.Length);
				input = joined;
				// Cleared so the same bytes are never prepended twice.
				this.pendingInput = null;
			}
			return input;
		}

		internal static void WriteOutput(Stream stream, byte[] data)
		{
			// Truncates first so the stream holds only data, then rewinds it for the reader.
			stream.SetLength(0);
			stream.Write(data, 0, data.Length);
			stream.Position = 0;
		}

		private void FreeCredentials()
		{
			if (!this.credentials.IsEmpty)
			{
				// The returned status is not checked; the field is reset to an empty handle after
				// the call.
				Call(() => Api.FreeCredentialsHandle(ref this.credentials));
				this.credentials = new SecurityHandle();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// SspiError from a missing provider is swallowed here, so neither Dispose nor the
			// finalizer raises it.
			try
			{
				// The context is deleted before the credentials it was built from are freed.
				if (!this.context.IsEmpty)
				{
					Call(() => Api.DeleteSecurityContext(ref this.context));
					this.context = new SecurityHandle();
				}
				this.FreeCredentials();
			}
			catch (SspiError)
			{
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Set by VerifyPeer; false until a handshake has completed.
		/// </summary>
		public bool Certified { get; protected set; }

		/// <summary>
		/// 0 when the chain passed the policy; otherwise the chain-building error, or the policy's
		/// error.
		/// </summary>
		public int StatusCode { get; protected set; }

		public Certificate PeerCertificate { get; protected set; }

		/// <summary>
		/// Passed to the SSL policy as fdwChecks, naming the checks to skip.
		/// </summary>
		public CertificateVerifyFlags CertificateFlags { get; set; }

		public CertificateChainVerifyFlags CertChainFlags { get; set; }

		public int CertChainRetrievalTimeout { get; set; }

		/// <summary>
		/// AcquireCredentials reads the protocol bits, so a change takes effect the next time
		/// credentials are acquired. VerifyPeer reads IgnoreInvalidCertificate.
		/// </summary>
		public TlsFlags TlsFlags { get; set; }

		public bool SendRootCertificate { get; set; }

		public bool UseStrongCryptoAlgorithms { get; set; }

		public string SecurityPackage { get; set; }
	}

	/// <summary>
	/// The client side of a TLS session; TargetName is the server name the certificate must
	/// carry.
	/// </summary>
	public class TlsClientSspi : TlsSspi
	{
		/// <summary>
		/// Asks for sequence and replay detection, confidentiality, extended errors,
		/// provider-allocated output and stream mode.
		/// </summary>
		private const int Requirements = (int)(ClientContextReq.ISC_REQ_SEQUENCE_DETECT | ClientContextReq.ISC_REQ_REPLAY_DETECT |
			ClientContextReq.ISC_REQ_CONFIDENTIALITY | ClientContextReq.ISC_REQ_EXTENDED_ERROR |
			ClientContextReq.ISC_REQ_ALLOCATE_MEMORY | ClientContextReq.ISC_REQ_STREAM);

		protected override bool IsServer
		{
			get { return false; }
		}

		internal override int NextToken(ref SecBufferDesc input, bool hasInput, ref SecBufferDesc output, ref int attributes)
		{
			SecBufferDesc inDesc = input;
			SecBufferDesc outDesc = output;
			int attrs = 0;
			long timestamp = 0;
			int status;
			// The first call passes no old context and no input, because the client speaks first.
			// Later calls pass the context as both the old and the new handle, along with the
			// server's bytes.
			if (this.context.IsEmpty)
			{
				SecurityHandle newContext = new SecurityHandle();
				status = Call(() => Api.InitializeSecurityContext(ref this.credentials, IntPtr.Zero, this.TargetName, Requirements,
					0, 0, IntPtr.Zero, 0, ref newContext, ref outDesc, ref attrs, ref timestamp));
				// The handle is stored whatever the status, so Dispose sees whatever the provider
				// returned.
				this.context = newContext;
			}
			else
			{
				status = Call(() => Api.InitializeSecurityContext(ref this.credentials, ref this.context, this.TargetName, Requirements,
					0, 0, ref inDesc, 0, ref this.context, ref outDesc, ref attrs, ref timestamp));
			}
			attributes = attrs;
			return status;
		}

		public string TargetName { get; set; }
	}

	/// <summary>
	/// The server side of a TLS session; the server certificate comes from GetCertificate.
	/// </summary>
	public class TlsServerSspi : TlsSspi
	{
		private const int Requirements = (int)(ServerContextReq.ASC_REQ_SEQUENCE_DETECT | ServerContextReq.ASC_REQ_REPLAY_DETECT |
			ServerContextReq.ASC_REQ_CONFIDENTIALITY | ServerContextReq.ASC_REQ_EXTENDED_ERROR |
			ServerContextReq.ASC_REQ_ALLOCATE_MEMORY | ServerContextReq.ASC_REQ_STREAM);

		protected override bool IsServer
		{
			get { return true; }
		}

		protected override bool RequiresPeerCertificate
		{
			get { return this.RequireClientCertificate; }
		}

		internal override int NextToken(ref SecBufferDesc input, bool hasInput, ref SecBufferDesc output, ref int attributes)
		{
			SecBufferDesc inDesc = input;
			SecBufferDesc outDesc = output;
			int attrs = 0;
			long timestamp = 0;
			// Mutual authentication is requested only when RequireClientCertificate is set, which
			// makes the server ask the client for a certificate.
			int requirements = Requirements | (this.RequireClientCertificate ? (int)ServerContextReq.ASC_REQ_MUTUAL_AUTH : 0);
			int status;
			if (this.context.IsEmpty)
			{
				SecurityHandle newContext = new SecurityHandle();
				// Unlike the client, the server's first call already passes input, which holds the
				// client's first message.
				status = Call(() => Api.AcceptSecurityContext(ref this.credentials, IntPtr.Zero, ref inDesc, requirements,
					0, ref newContext, ref outDesc, ref attrs, ref timestamp));
				this.context = newContext;
			}
			else
			{
				status = Call(() => Api.AcceptSecurityContext(ref this.credentials, ref this.context, ref inDesc, requirements,
					0, ref this.context, ref outDesc, ref attrs, ref timestamp));
			}
			attributes = attrs;
			return status;
		}

		/// <summary>
		/// Read on each handshake step, and by VerifyPeer when the client sent no certificate.
		/// </summary>
		public bool RequireClientCertificate { get; set; }
	}
}
