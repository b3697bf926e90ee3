/*
 * The server side of an SSPI logon, one round at a time. GenChallenge is called once for each
 * token the client sends: the first call acquires inbound credentials, the first token creates the
 * security context, and later tokens continue that same context until the package reports
 * completion. The finished context is what ImpersonateUser and RevertUser act on. Dispose deletes
 * the context, then frees the credentials, and ignores SspiError.
 */
using System;
using System.IO;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// The server side of an NTLM (or other SSPI package) logon: it answers the client's tokens
	/// and, once the logon is done, can run code as the client's Windows user.
	/// </summary>
	public class NtAuthServerSspi : IDisposable
	{
		private const int SECPKG_CRED_INBOUND = 1;
		private const int Requirements = (int)(ServerContextReq.ASC_REQ_CONNECTION | ServerContextReq.ASC_REQ_ALLOCATE_MEMORY);

		/// <summary>
		/// Both handles stay empty until acquired, and Dispose sets them back to empty.
		/// </summary>
		private SecurityHandle credentials;
		private SecurityHandle context;

		/// <summary>
		/// Takes the client's token from buffer. True when the logon is complete; otherwise the
		/// challenge to send back is left in buffer, from position 0.
		/// </summary>
		public bool GenChallenge(string package, Stream buffer)
		{
			// Credentials are acquired only on the first call and are reused for every later token
			// of the logon.
			if (this.credentials.IsEmpty)
			{
				long expiry = 0;
				SecurityHandle handle = new SecurityHandle();
				int result = TlsSspi.Call(() => TlsSspi.Api.AcquireCredentialsHandle(null, package, SECPKG_CRED_INBOUND, 0,
					IntPtr.Zero, 0, 0, ref handle, ref expiry));
				if (result != SspiError.SEC_E_OK)
				{
					throw new SspiError(result);
				}
				this.credentials = handle;
			}

			byte[] input = TlsSspi.ReadInput(buffer);
			using (SecBuffers inBuffers = new SecBuffers(1))
			using (SecBuffers outBuffers = new SecBuffers(1))
			{
				inBuffers.Set(0, SecBufferType.SECBUFFER_TOKEN, input);
				outBuffers.Set(0, SecBufferType.SECBUFFER_TOKEN, null);
				SecBufferDesc inDesc = inBuffers.Desc;
				SecBufferDesc outDesc = outBuffers.Desc;
				int attributes = 0;
				long timestamp = 0;
				int status;
				// An empty context means this is the client's first token, so a null context is
				// passed and the new handle is kept.
				if (this.context.IsEmpty)
				{
					SecurityHandle newContext = new SecurityHandle();
					status = TlsSspi.Call(() => TlsSspi.Api.AcceptSecurityContext(ref this.credentials, IntPtr.Zero, ref inDesc,
						Requirements, 0, ref newContext, ref outDesc, ref attributes, ref timestamp));
					this.context = newContext;
				}
				else
				{
					// Later rounds pass the same context handle as both the input and the output.
					status = TlsSspi.Call(() => TlsSspi.Api.AcceptSecurityContext(ref this.credentials, ref this.context, ref inDesc,
						Requirements, 0, ref this.context, ref outDesc, ref attributes, ref timestamp));
				}
				// SEC_I_CONTINUE_NEEDED means another round trip is needed; any other status
				// except SEC_E_OK throws.
				if ((status != SspiError.SEC_E_OK) && (status != SspiError.SEC_I_CONTINUE_NEEDED))
				{
					throw new SspiError(status);
				}
				// The output token is written in both cases, so a completed logon can still leave
				// a token in buffer.
				TlsSspi.WriteOutput(buffer, outBuffers.GetProviderData(0));
				return status == SspiError.SEC_E_OK;
			}
		}

		public void ImpersonateUser()
		{
			// Needs a context that has completed the logon; RevertUser undoes it.
			int status = TlsSspi.Call(() => TlsSspi.Api.ImpersonateSecurityContext(ref this.context));
			if (status != SspiError.SEC_E_OK)
			{
				throw new SspiError(status);
			}
		}

		public void RevertUser()
		{
			int status = TlsSspi.Call(() => TlsSspi.Api.RevertSecurityContext(ref this.context));
			if (status != SspiError.SEC_E_OK)
			{
				throw new SspiError(status);
			}
		}

		public void Dispose()
		{
			try
			{
				// The context is deleted before the credentials it was made from are freed.
				if (!this.context.IsEmpty)
				{
					TlsSspi.Call(() => TlsSspi.Api.DeleteSecurityContext(ref this.context));
					this.context = new SecurityHandle();
				}
				if (!this.credentials.IsEmpty)
				{
					TlsSspi.Call(() => TlsSspi.Api.FreeCredentialsHandle(ref this.credentials));
					this.credentials = new SecurityHandle();
				}
			}
			catch (SspiError)
			{
			}
		}
	}
}
