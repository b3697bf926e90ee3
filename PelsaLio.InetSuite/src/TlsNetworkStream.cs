/*
 * Layers TLS over the base NetworkStream, using an SSPI object that InitClientSession or
 * InitServerSession creates, so callers exchange plaintext while the base stream carries handshake
 * tokens and encrypted records. The field sspiResult acts as the state of a handshake-and-record
 * state machine, and every step branches on it. Read hands incoming bytes to AfterRead, which
 * either feeds them to Authenticate for another handshake step or decrypts them. Write encrypts
 * data in batches through WriteBuffer, or runs Authenticate when a handshake is pending. When a
 * step cannot finish, SetNextAction tells the caller whether to read or write next.
 */
using System;
using System.IO;
using System.Globalization;
using PelsaLio.InetSuite.Sspi;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents a TLS network stream
	/// </summary>
	public class TlsNetworkStream : NetworkStream
	{

		#region CONSTRUCTOR

		/// <summary>
		/// Instantiates a new instance of the TlsNetworkStream class
		/// </summary>
		public TlsNetworkStream() : base()
		{
			// readData keeps decrypted bytes when Read is called without a destination, writeData
			// holds one outgoing record until the base stream accepts all of it, and sspiBuffer
			// collects incoming ciphertext or holds an outgoing handshake or close token.
			readData = new MemoryStream();
			writeData = new MemoryStream();
			sspiBuffer = new MemoryStream();

			tlsFlags = TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12;
			sendRootCertificate = false;
			useStrongCryptoAlgorithms = false;
			requireClientCertificate = false;
			// A client session started without an explicit TargetName passes these
			// invariant-culture tick digits to the SSPI as its target name.
			targetName = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
			securityPackage = "";
		}

		#endregion

		#region PRIVATE CODE

		private Stream readData;
		private Stream writeData;
		private Stream sspiBuffer;
		private TlsSspi sspi;
		/// <summary>
		/// The last SSPI return code; Authenticate, AfterRead, WriteBuffer, Read, Write and
		/// GetPacketSize all choose their path from it.
		/// </summary>
		private SspiReturnCode sspiResult;
		/// <summary>
		/// The cached TLS header plus trailer size; zero means it is not known yet, so
		/// GetPacketSize queries it again.
		/// </summary>
		private int packetSize;
		/// <summary>
		/// Set by InitClientSession and by a ReAuthNeeded result; the next Write then runs a
		/// handshake step instead of sending data.
		/// </summary>
		private bool needAuthenticate;
		/// <summary>
		/// The plaintext size of the record now in writeData, kept across calls so a retried send
		/// advances the source position by the right amount.
		/// </summary>
		private int writeSize;

		private bool peerVerified;
		private CertificateVerifyFlags certificateFlags;
		private CertificateChainVerifyFlags certChainFlags;
		private int certChainRetrievalTimeout;
		private string targetName;
		private TlsFlags tlsFlags;
		private bool requireClientCertificate;
		/// <summary>
		/// Counted only by the UpdateProgress override, reset by InitProgress and checked by
		/// IsProceedLimit.
		/// </summary>
		private long encryptedBytesProceed;
		private string securityPackage;

		private bool sendRootCertificate;
		private bool useStrongCryptoAlgorithms;

		/// <summary>
		/// Runs one handshake step: GenContext consumes sspiBuffer and may leave an outgoing token
		/// in it. Destination receives any application data that arrived together with the final
		/// handshake bytes.
		/// </summary>
		private void Authenticate(Stream destination)
		{
			try
			{
				// Forces GetPacketSize to query StreamSizes again for the context this step
				// produces.
				this.packetSize = 0;

				GetCertificateEventArgs e = new GetCertificateEventArgs();
				// The first attempt has no certificate from the GetCertificate handler; only a
				// CredentialNeeded answer raises the event and retries with the third argument set
				// to true.
				this.sspiResult = this.Sspi.GenContext(this.sspiBuffer, e.ExtraCerts, false);
				if (this.sspiResult == SspiReturnCode.CredentialNeeded)
				{
					if (this.GetCertificate != null)
					{
						this.GetCertificate(this, e);
					}
					if (e.Certificate != null)
					{
						e.ExtraCerts.Add(e.Certificate);
					}
					this.sspiResult = this.Sspi.GenContext(this.sspiBuffer, e.ExtraCerts, true);
				}

				// Still needing credentials after the retry, because there is no handler or no
				// certificate, is fatal for the handshake.
				if (this.sspiResult == SspiReturnCode.CredentialNeeded)
				{
					throw new SocketError("Error querying local certificate", -1);
				}

				// Both codes come after the context is set up, so the peer certificate is checked
				// once here before any data is decrypted or the stream is reported ready.
				if ((this.sspiResult == SspiReturnCode.OK) || (this.sspiResult == SspiReturnCode.EncodeNeeded))
				{
					this.DoVerifyPeer();
				}

				// WriteBuffer sends sspiBuffer unencrypted because sspiResult is
				// AuthContinueNeeded at that moment. Switching to AuthDataNeeded afterwards makes
				// AfterRead replace, not append, on the next read.
				if (this.sspiResult == SspiReturnCode.AuthContinueNeeded)
				{
					if (!this.WriteBuffer(null, 0))
					{
						this.SetNextAction(NetworkStreamAction.Write);
					}
					this.sspiResult = SspiReturnCode.AuthDataNeeded;
				}
				else if (this.sspiResult == SspiReturnCode.EncodeNeeded)
				{
					// With sspiResult at EncodeNeeded, AfterRead skips its merge cases and
					// decrypts the bytes left in sspiBuffer straight into destination.
					this.AfterRead(this.sspiBuffer, destination);
					if ((this.sspiResult != SspiReturnCode.MoreDataNeeded) && (this.sspiResult != SspiReturnCode.ClosingNeeded))
					{
						this.sspiResult = SspiReturnCode.OK;
					}
				}
				else if (this.sspiResult == SspiReturnCode.OK)
				{
					// On a completed server handshake, the final token is still pending.
					// sspiResult is briefly set to AuthContinueNeeded only so that WriteBuffer
					// sends sspiBuffer unencrypted.
					if (this.Sspi is TlsServerSspi)
					{
						this.sspiResult = SspiReturnCode.AuthContinueNeeded;
						if (!this.WriteBuffer(null, 0))
						{
							this.SetNextAction(NetworkStreamAction.Write);
						}
						this.sspiResult = SspiReturnCode.OK;
					}
				}
			}
			finally
			{
				// This also runs when an exception escapes. The AuthDataNeeded set above counts as
				// an error here, which empties sspiBuffer after its token has already moved into
				// writeData.
				bool errorResult = (this.sspiResult != SspiReturnCode.OK) &&
						(this.sspiResult != SspiReturnCode.AuthContinueNeeded) &&
						(this.sspiResult != SspiReturnCode.AuthMoreDataNeeded) &&
						(this.sspiResult != SspiReturnCode.MoreDataNeeded);

				if (errorResult)
				{
					this.sspiBuffer.SetLength(0);
				}
			}

			// ClosingNeeded counts as ready so the base stream can still act on a close request
			// that arrives right after the handshake.
			if ((this.sspiResult == SspiReturnCode.OK) || (this.sspiResult == SspiReturnCode.ClosingNeeded))
			{
				this.DoStreamReady();
			}
		}

		/// <summary>
		/// Merges freshly read bytes into sspiBuffer according to sspiResult, then either continues
		/// the handshake or decrypts the buffered records into destination.
		/// </summary>
		private void AfterRead(Stream buffer, Stream destination)
		{
			switch (this.sspiResult)
			{
				case SspiReturnCode.OK:
				case SspiReturnCode.AuthDataNeeded:
					// A new token or record starts here, so earlier buffer contents are replaced
					// and reading restarts at zero.
					this.sspiBuffer.SetLength(0);
					StreamUtils.Copy(buffer, sspiBuffer, buffer.Length);
					this.sspiBuffer.Position = 0;
					if (this.sspiResult == SspiReturnCode.AuthDataNeeded)
					{
						this.Authenticate(destination);
						return;
					}
					break;
				case SspiReturnCode.AuthMoreDataNeeded:
				case SspiReturnCode.MoreDataNeeded:
					// Partial input is appended without losing the read position. For example, 10
					// buffered bytes at position 4 plus 20 new bytes give 30 bytes, still at
					// position 4.
					long position = this.sspiBuffer.Position;
					this.sspiBuffer.Position = this.sspiBuffer.Length;
					StreamUtils.Copy(buffer, sspiBuffer, buffer.Length);
					this.sspiBuffer.Position = position;
					if (this.sspiResult == SspiReturnCode.AuthMoreDataNeeded)
					{
						this.Authenticate(destination);
						return;
					}
					break;
			}

			// sspiBuffer is passed both as the input and as the third argument.
			this.sspiResult = this.Sspi.Decrypt(sspiBuffer, destination, this.sspiBuffer);
			switch (this.sspiResult)
			{
				case SspiReturnCode.OK:
					this.sspiBuffer.SetLength(0);
					break;
				// A renegotiation request clears the buffer and defers the handshake to the next
				// Write, which Read schedules.
				case SspiReturnCode.ReAuthNeeded:
					this.sspiBuffer.SetLength(0);
					this.needAuthenticate = true;
					break;
				// Remapped so the next read appends to the bytes that are kept in sspiBuffer
				// instead of replacing them.
				case SspiReturnCode.ContinueAndMoreDataNeeded:
					this.sspiResult = SspiReturnCode.MoreDataNeeded;
					break;
			}

			if (this.sspiResult == SspiReturnCode.ClosingNeeded)
			{
				this.needClose = true;
			}
		}

		/// <summary>
		/// Sends one record and returns whether the base stream wrote all of it. When writeData is
		/// empty it is filled first: data from buffer is encrypted, or, during a handshake or close
		/// or with no buffer, the token in sspiBuffer is moved unencrypted. A partial send leaves
		/// writeData as it is, so WriteBuffer(null, 0) resends the same record later.
		/// </summary>
		private bool WriteBuffer(Stream buffer, int bufferSize)
		{
			if (this.writeData.Length == 0)
			{
				if ((this.sspiResult != SspiReturnCode.CompleteNeeded) &&
					(this.sspiResult != SspiReturnCode.AuthContinueNeeded) &&
					(buffer != null))
				{
					using (MemoryStream encrypted = new MemoryStream())
					{
						this.Sspi.Encrypt(buffer, encrypted, bufferSize);
						StreamUtils.Copy(encrypted, writeData, encrypted.Length);
					}
				}
				else
				{
					StreamUtils.Copy(sspiBuffer, writeData, sspiBuffer.Length);
					this.sspiBuffer.SetLength(0);
				}
				// Rewinds so base.Write starts at the first byte of the new record.
				this.writeData.Position = 0;
			}

			bool result = base.Write(writeData);

			if (result && (this.writeData != null))
			{
				this.writeData.SetLength(0);
			}

			return result;
		}

		private void DoUpdateProgress(long bytesProceed)
		{
			base.UpdateProgress(bytesProceed);
		}

		private void DoStreamReady()
		{
			base.StreamReady();
		}

		/// <summary>
		/// Clearing peerVerified makes the next session verify its peer again.
		/// </summary>
		private void FreeSspi()
		{
			if (this.sspi != null)
			{
				this.sspi.Dispose();
				this.sspi = null;
			}
			this.peerVerified = false;
		}

		/// <summary>
		/// The first verdict comes from Sspi.Certified, and a VerifyPeer handler may overrule it
		/// through e.Verified. A final false throws SocketError with the SSPI status message and
		/// code.
		/// </summary>
		private void DoVerifyPeer()
		{
			if (this.peerVerified)
			{
				return;
			}

			this.peerVerified = this.Sspi.Certified;

			string errorMessage = SspiError.GetSspiErrorMessage(this.Sspi.StatusCode);

			VerifyPeerEventArgs e = new VerifyPeerEventArgs(this.Sspi.PeerCertificate, errorMessage, this.Sspi.StatusCode, this.peerVerified);
			VerifyPeerEventHandler eventHandler = VerifyPeer;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}

			this.peerVerified = e.Verified;

			if (!this.peerVerified)
			{
				throw new SocketError(errorMessage, this.Sspi.StatusCode);
			}
		}

		/// <summary>
		/// Known only after the context is set up (sspiResult OK). An SspiError leaves 0, so the
		/// next call tries again.
		/// </summary>
		private int GetPacketSize()
		{
			if ((this.packetSize == 0) && (this.sspiResult == SspiReturnCode.OK))
			{
				try
				{
					this.packetSize = this.Sspi.StreamSizes.cbHeader + this.Sspi.StreamSizes.cbTrailer;
				}
				catch (SspiError)
				{
				}
			}
			return this.packetSize;
		}

		#endregion

		#region EVENTS

		/// <summary>
		/// Raised when a certificate is required.
		/// </summary>
		public GetCertificateEventHandler GetCertificate;

		/// <summary>
		/// Raised when the peer identity has been verified.
		/// </summary>
		public VerifyPeerEventHandler VerifyPeer;

		#endregion

		#region IMPLEMENTATION

		/// <summary>
		/// Correctly disposes the stream buffers
		/// </summary>
		/// <param name="disposing">Determines whether the object is being disposed</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The three buffers are created and nulled together, so one null check covers them
				// all.
				if (this.readData != null)
				{
					this.readData.Close();
					this.writeData.Close();
					this.sspiBuffer.Close();
				}
				this.FreeSspi();
			}
			this.readData = null;
			this.writeData = null;
			this.sspiBuffer = null;
			this.sspi = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Is executed when the stream is ready for communication
		/// </summary>
		public override void StreamReady()
		{
		}

		/// <summary>
		/// Copies all SSL settings to a specified object
		/// </summary>
		/// <param name="destination">Where to copy</param>
		public override void CopyTo(NetworkStream destination)
		{
			// Settings go to the destination's fields, not through its setters, so an SSPI that
			// already exists there keeps its old values until the next Init*Session.
			base.CopyTo(destination);

			if (destination is TlsNetworkStream)
			{
				TlsNetworkStream stream = (TlsNetworkStream)destination;
				stream.targetName = this.TargetName;
				stream.certificateFlags = this.CertificateFlags;
				stream.certChainFlags = this.CertChainFlags;
				stream.certChainRetrievalTimeout = this.CertChainRetrievalTimeout;
				stream.tlsFlags = this.TlsFlags;
				stream.sendRootCertificate = this.SendRootCertificate;
				stream.useStrongCryptoAlgorithms = this.UseStrongCryptoAlgorithms;
				stream.requireClientCertificate = this.RequireClientCertificate;
				stream.securityPackage = this.SecurityPackage;
			}
		}

		/// <summary>
		/// Closes the SSL session
		/// </summary>
		/// <param name="notifyPeer">Whether or not send the close command</param>
		public override void Close(bool notifyPeer)
		{
			// EndSession puts a close token in sspiBuffer. On CompleteNeeded, WriteBuffer sends it
			// unencrypted. Errors from ending or sending are swallowed, so the state is always
			// reset below.
			this.ClearNextAction();
			this.sspiResult = SspiReturnCode.OK;
			this.sspiBuffer.SetLength(0);
			if (this.sspi != null)
			{
				try
				{
					this.sspiResult = this.Sspi.EndSession(sspiBuffer);
				}
				catch (SspiError)
				{
				}

				try
				{
					if (notifyPeer && (this.sspiResult == SspiReturnCode.CompleteNeeded))
					{
						if (!this.WriteBuffer(null, 0))
						{
							this.SetNextAction(NetworkStreamAction.Write);
						}
					}
				}
				catch (SocketError)
				{
				}
			}
			this.needAuthenticate = false;
			this.sspiResult = SspiReturnCode.OK;
		}

		/// <summary>
		/// Reads the SSL stream
		/// </summary>
		/// <param name="data">Where to write the result</param>
		public override bool Read(Stream data)
		{
			// Reads ciphertext from the base stream and decrypts it into data. With a null data,
			// plaintext goes to readData and HasReadData reports it, and a later Read with a
			// destination receives it before any new network read. Returns the base read's
			// completion flag.
			try
			{
				bool isCompleted = true;
				long oldPosition = -1;
				if (data != null && data.CanSeek)
				{
					oldPosition = data.Position;
				}
				try
				{
					this.ClearNextAction();
					if ((this.readData.Length > 0) && (data != null))
					{
						StreamUtils.Copy(readData, data, 0);
						this.readData.SetLength(0);
					}
					else
					{
						bool useReadData = (data == null);
						if (useReadData)
						{
							data = this.readData;
						}
						using (Stream buffer = new MemoryStream())
						{
							isCompleted = base.Read(buffer);
							if (buffer.Length > 0)
							{
								buffer.Position = 0;
								AfterRead(buffer, data);
							}
						}
					}
					this.HasReadData = (this.readData.Length > 0);

					// A ReAuthNeeded result schedules a Write so that Write runs Authenticate. Any
					// other unfinished state asks for more input.
					if (this.sspiResult == SspiReturnCode.ReAuthNeeded)
					{
						this.SetNextAction(NetworkStreamAction.Write);
					}
					else if ((this.sspiResult != SspiReturnCode.OK) && (this.sspiResult != SspiReturnCode.Error) && (this.sspiResult != SspiReturnCode.ClosingNeeded))
					{
						this.SetNextAction(NetworkStreamAction.Read);
					}
				}
				finally
				{
					if (oldPosition > -1)
					{
						// Progress is the growth of a seekable destination. For example, starting
						// at position 100 and ending at length 160 reports 60 bytes. It goes to
						// the base counter directly, bypassing the override below.
						this.DoUpdateProgress(data.Length - oldPosition);
					}
				}
				return isCompleted;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Writes the data to the SSL stream
		/// </summary>
		/// <param name="data">What to write</param>
		public override bool Write(Stream data)
		{
			// Runs a pending handshake step, sends data in batch-sized records, or, with null
			// data, flushes the pending record or token.
			try
			{
				ClearNextAction();

				bool isCompleted = true;
				if (needAuthenticate)
				{
					needAuthenticate = false;
					Authenticate(null);
					if (sspiResult != SspiReturnCode.OK)
					{
						SetNextAction(NetworkStreamAction.Read);
					}
				}
				else if (data != null)
				{
					// Each pass encrypts at most Connection.BatchSize bytes. For example, 10000
					// remaining with a BatchSize of 4096 gives a 4096-byte record. A failed send
					// ends the loop, and the next call resends writeData before it advances by the
					// saved writeSize.
					while (isCompleted && (data.Position < data.Length))
					{
						if (writeData.Length == 0)
						{
							writeSize = (int)(data.Length - data.Position);
							if (writeSize > this.Connection.BatchSize)
							{
								writeSize = this.Connection.BatchSize;
							}
							isCompleted = WriteBuffer(data, writeSize);
							if (isCompleted)
							{
								DoUpdateProgress(writeSize);
								data.Position = data.Position + writeSize;
							}
						}
						else
						{
							isCompleted = WriteBuffer(null, 0);
							if (isCompleted)
							{
								DoUpdateProgress(writeSize);
								data.Position += writeSize;
							}
						}
					}
				}
				else
				{
					isCompleted = WriteBuffer(null, 0);
					if (!isCompleted)
					{
						SetNextAction(NetworkStreamAction.Write);
					}
				}
				return isCompleted;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Obtains the read buffer size
		/// </summary>
		/// <returns>Number of bytes</returns>
		public override int GetReadBatchSize()
		{
			// Adds the TLS per-record overhead so one read batch can hold a full record.
			return base.GetReadBatchSize() + GetPacketSize();
		}

		/// <summary>
		/// Obtains the write buffer size
		/// </summary>
		/// <returns>Number of bytes</returns>
		public override int GetWriteBatchSize()
		{
			return base.GetWriteBatchSize() + GetPacketSize();
		}

		/// <summary>
		/// Determines whether to disconnect due to reaching the limit or not
		/// </summary>
		/// <returns></returns>
		public override bool IsProceedLimit()
		{
			// Also stops once the encrypted byte count reaches Connection.BytesToProceed. For
			// example, a limit of 1000 is met when encryptedBytesProceed is 1000; -1 disables this
			// check.
			return base.IsProceedLimit() || ((this.Connection.BytesToProceed > -1) && (this.Connection.BytesToProceed <= encryptedBytesProceed));
		}

		/// <summary>
		/// Resets the byte counter
		/// </summary>
		public override void InitProgress()
		{
			base.InitProgress();
			encryptedBytesProceed = 0;
		}

		/// <summary>
		/// Increases the byte counter
		/// </summary>
		/// <param name="bytesProceed">Bytes to proceed</param>
		public override void UpdateProgress(long bytesProceed)
		{
			// Counts only into encryptedBytesProceed and does not call the base method.
			this.encryptedBytesProceed += bytesProceed;
		}

		/// <summary>
		/// Prepares the stream for a SSL session
		/// </summary>
		public override void InitClientSession()
		{
			// The client sends the first handshake token, so the first Write runs Authenticate and
			// a Write is scheduled.
			this.FreeSspi();
			TlsClientSspi clientSspi = new TlsClientSspi();
			this.sspi = clientSspi;
			clientSspi.TargetName = this.TargetName;
			clientSspi.CertificateFlags = this.CertificateFlags;
			clientSspi.CertChainFlags = this.CertChainFlags;
			clientSspi.CertChainRetrievalTimeout = this.CertChainRetrievalTimeout;
			clientSspi.TlsFlags = this.TlsFlags;
			clientSspi.SendRootCertificate = this.SendRootCertificate;
			clientSspi.UseStrongCryptoAlgorithms = this.UseStrongCryptoAlgorithms;
			clientSspi.SecurityPackage = this.SecurityPackage;

			this.sspiBuffer.SetLength(0);
			this.needAuthenticate = true;
			
			this.SetNextAction(NetworkStreamAction.Write);
		}

		/// <summary>
		/// Prepares the stream for server SSL session
		/// </summary>
		public override void InitServerSession()
		{
			this.FreeSspi();
			TlsServerSspi serverSspi = new TlsServerSspi();
			this.sspi = serverSspi;
			serverSspi.RequireClientCertificate = this.RequireClientCertificate;
			serverSspi.CertificateFlags = this.CertificateFlags;
			serverSspi.CertChainFlags = this.CertChainFlags;
			serverSspi.CertChainRetrievalTimeout = this.CertChainRetrievalTimeout;
			serverSspi.TlsFlags = this.TlsFlags;
			serverSspi.SendRootCertificate = this.SendRootCertificate;
			serverSspi.UseStrongCryptoAlgorithms = this.UseStrongCryptoAlgorithms;
			serverSspi.SecurityPackage = this.SecurityPackage;

			this.sspiBuffer.SetLength(0);
			// Sets up the server to wait for the client's token: the first AfterRead takes the
			// incoming bytes fresh and calls Authenticate.
			this.sspiResult = SspiReturnCode.AuthDataNeeded;
			this.needAuthenticate = false;

			this.SetNextAction(NetworkStreamAction.Read);
		}

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Returns the underlying SSPI implementation (read-only)
		/// </summary>
		public TlsSspi Sspi
		{
			get
			{
				return this.sspi;
			}
		}

		/// <summary>
		/// Specifies the server's name
		/// </summary>
		public string TargetName
		{
			get
			{
				return this.targetName;
			}
			set
			{
				this.targetName = value;
				// TargetName reaches only a client SSPI; a server SSPI ignores it.
				if ((this.sspi != null) && (this.sspi is TlsClientSspi))
				{
					((TlsClientSspi)this.sspi).TargetName = this.targetName;
				}
			}
		}

		/// <summary>
		/// Indicates how peer certificate is to be verified
		/// </summary>
		public CertificateVerifyFlags CertificateFlags
		{
			get
			{
				return this.certificateFlags;
			}
			set
			{
				this.certificateFlags = value;
				// This setter and the matching setters below store the value and pass it to any
				// live SSPI, so changes apply to the current session as well as to later ones.
				if (this.sspi != null)
				{
					this.sspi.CertificateFlags = this.certificateFlags;
				}
			}
		}

		/// <summary>
		/// Indicates how a certificate chain is to be verified
		/// </summary>
		public CertificateChainVerifyFlags CertChainFlags
		{
			get
			{
				return this.certChainFlags;
			}
			set
			{
				this.certChainFlags = value;
				if (this.sspi != null)
				{
					this.sspi.CertChainFlags = this.certChainFlags;
				}
			}
		}

		/// <summary>
		/// Certificate chain retrieval timeout
		/// </summary>
		public int CertChainRetrievalTimeout
		{
			get { return this.certChainRetrievalTimeout; }
			set 
			{
				this.certChainRetrievalTimeout = value;
				if (this.sspi != null)
				{
					this.sspi.CertChainRetrievalTimeout = this.certChainRetrievalTimeout;
				}
			}
		}

		/// <summary>
		/// Indicates which SSL/TLS protocol is being used
		/// </summary>
		public TlsFlags TlsFlags
		{
			get
			{
				return this.tlsFlags;
			}
			set
			{
				this.tlsFlags = value;
				if (this.sspi != null)
				{
					this.sspi.TlsFlags = this.tlsFlags;
				}
			}
		}

		/// <summary>
		/// Specifies whether or not to transfer root certificate to the peer
		/// </summary>
		public bool SendRootCertificate
		{
			get
			{
				return this.sendRootCertificate;
			}
			set
			{
				this.sendRootCertificate = value;
				if (this.sspi != null)
				{
					this.sspi.SendRootCertificate = this.sendRootCertificate;
				}
			}
		}

		/// <summary>
		/// Specifies whether or not to use only strong cryptography algorithms
		/// </summary>
		public bool UseStrongCryptoAlgorithms
		{
			get
			{
				return this.useStrongCryptoAlgorithms;
			}
			set
			{
				this.useStrongCryptoAlgorithms = value;
				if (this.sspi != null)
				{
					this.sspi.UseStrongCryptoAlgorithms = this.useStrongCryptoAlgorithms;
				}
			}
		}
	
		/// <summary>
		/// Identifies whether the SSPI-layer is expecting client certificate
		/// </summary>
		public bool RequireClientCertificate
		{
			get
			{
				return this.requireClientCertificate;
			}
			set
			{
				this.requireClientCertificate = value;
				// RequireClientCertificate reaches only a server SSPI; a client SSPI ignores it.
				if ((this.sspi != null) && (this.sspi is TlsServerSspi))
				{
					((TlsServerSspi)this.sspi).RequireClientCertificate = this.requireClientCertificate;
				}
			}
		}

		/// <summary>
		/// Specifies the SSPI security package that is to be used to acquire credentials
		/// </summary>
		public string SecurityPackage
		{
			get
			{
				return this.securityPackage;
			}
			set
			{
				this.securityPackage = value;
				if (this.sspi != null)
				{
					this.sspi.SecurityPackage = this.securityPackage;
				}
			}
		}

		#endregion

	}
}
