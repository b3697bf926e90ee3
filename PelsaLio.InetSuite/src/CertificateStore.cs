/*
 * Wraps a Windows CryptoAPI certificate store in a designer component that keeps certificates in
 * the Items list and creates, signs, imports, exports, verifies and installs them. Opening a store
 * enumerates its certificates into Items through InternalLoad, CER imports add to the same list,
 * and PFX and PKCS#7 message imports drop duplicates by issuer and serial number. Certificate and
 * request creation share one pipeline: CreateContext opens or creates the key container named by
 * KeyName, GetPublicKeyInfo exports its public key, FillCertInfo stamps validity and algorithm,
 * and SignAndEncodeCert or SignAndEncodeRequest produce the encoded bytes. The CSP, ProviderType,
 * KeyType, KeyLength, validity and usage properties are shared settings these paths read, and an
 * empty KeyName is replaced by a generated name that later calls reuse.
 */
using PelsaLio.InetSuite.CryptApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite {

	/// <summary>
	/// Holds one optional open store handle plus the in-memory Items list, which can also hold
	/// certificates that are not in that store, such as PFX or message imports; created and signed
	/// certificates are returned without being added to Items.
	/// </summary>
	[ToolboxBitmap(typeof(CertificateStore), "Resources.CertificateStore.bmp")]
	public class CertificateStore : System.ComponentModel.Component {
		/// <summary>
		/// Native handle of the store opened by Open, or IntPtr.Zero when none is open; CloseStore
		/// releases it, and Install and IsInstalled use it in preference to opening StoreName
		/// themselves.
		/// </summary>
		private IntPtr storeHandle;

		/// <summary>
		/// Appends every certificate of hStore to Items without clearing them first, so repeated
		/// loads accumulate. With removeDuplicates set, a certificate whose serial number and
		/// issuer already match an item, whether from an earlier load or from earlier in this
		/// enumeration, is disposed instead of added.
		/// </summary>
		private void InternalLoad(IntPtr hStore, bool removeDuplicates) {
			IntPtr hCert = IntPtr.Zero;
			do {
				// Passing the previous context continues the enumeration, and
				// CertEnumCertificatesInStore releases that previous context itself; IntPtr.Zero
				// comes back after the last certificate, which ends the loop.
				hCert = CryptWin32.CertEnumCertificatesInStore(hStore, hCert);
				if (hCert != IntPtr.Zero) {
					var cert = new Certificate(hCert);
					try {
						if (removeDuplicates && (this.FindBySerialNo(cert.SerialNumber, cert.IssuedBy) != null)) {
							cert.Dispose();
							cert = null;
						}

						if (cert != null) {
							this.Items.Add(cert);
						}
					} catch {
						if (cert != null) {
							cert.Dispose();
						}

						throw;
					}
				}
			} while (hCert != IntPtr.Zero);
		}

		/// <summary>
		/// Builds a certificate from raw encoded bytes, adds it to Items and returns it; callers
		/// run any text decoding first. The bytes are copied into unmanaged memory through
		/// CryptData, which is released when the method returns.
		/// </summary>
		private Certificate InternalImportCER(byte[] bytes) {
			using (CryptData data = new CryptData()) {
				data.FromBytes(bytes);
				var cert = new Certificate(data.Data, data.DataSize);
				this.Items.Add(cert);
				return cert;
			}
		}

		/// <summary>
		/// Returns a managed copy of the certificate's encoded bytes exactly as held in its
		/// context, cbCertEncoded bytes long, with no text encoding applied.
		/// </summary>
		private byte[] InternalExportCER(Certificate certificate) {
			var bytes = new byte[certificate.Context.cbCertEncoded];
			Marshal.Copy(certificate.Context.pbCertEncoded, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// Issues a certificate for a request: the request's signature is checked against the
		/// public key it carries, its subject becomes the new subject, and its extensions are used
		/// unless KeyUsage or EnhancedKeyUsage produce some. The public key placed in the
		/// certificate and the private key binding come from InternalCreateSigned, which takes them
		/// from the KeyName container rather than from the request.
		/// </summary>
		private Certificate InternalSignCSR(Certificate issuer, byte[] request, string serialNumber) {
			using (CryptData data = new CryptData()) {
				data.FromBytes(request);

				int cbSize = 0;
				// The first call passes a null output buffer so CryptDecodeObject only reports in
				// cbSize how many bytes the decoded request info needs.
				if (!CryptWin32.CryptDecodeObject(
								CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								new IntPtr(CryptWin32.X509_CERT_REQUEST_TO_BE_SIGNED),
								data.Data,
								data.DataSize,
								0,
								IntPtr.Zero,
								ref cbSize)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptDecodeObject"), CryptWin32.GetLastError());
				}

				// The second call decodes into a buffer of that size; the CERT_REQUEST_INFO read
				// from it holds pointers into the same buffer, so reqInfo is usable only while
				// reqData is alive.
				using (CryptData reqData = new CryptData(cbSize)) {
					CryptWin32.CryptDecodeObject(
									CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
									new IntPtr(CryptWin32.X509_CERT_REQUEST_TO_BE_SIGNED),
									data.Data,
									data.DataSize,
									0,
									reqData.Data,
									ref cbSize);

					CERT_REQUEST_INFO reqInfo = (CERT_REQUEST_INFO)Marshal.PtrToStructure(reqData.Data, typeof(CERT_REQUEST_INFO));

					HCRYPTPROV context = HCRYPTPROV.Zero;
					HCRYPTKEY key = HCRYPTKEY.Zero;
					try {
						// This context serves only the signature check; InternalCreateSigned opens
						// its own. When KeyName is empty this call generates the name and a new
						// key, so the later call opens that same container.
						this.CreateContext(ref context, ref key);

						// The full signed request in data is passed, together with the public key
						// taken from the request itself.
						if (!CryptWin32.CryptVerifyCertificateSignature(
										context,
										CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
										data.Data,
										data.DataSize,
										ref reqInfo.SubjectPublicKeyInfo)) {
							throw new CryptError(CryptWin32.GetLastErrorText("CryptVerifyCertificateSignature"), CryptWin32.GetLastError());
						}

						// Extensions built from KeyUsage and EnhancedKeyUsage take precedence:
						// when there are any, the request's own extension attribute is ignored.
						using (CertificateExtensions extensions = new CertificateExtensions()) {
							this.GetExtensions(extensions);

							if (extensions.Count > 0) {
								return this.InternalCreateSigned(issuer, reqInfo.Subject, serialNumber, extensions.Extension, extensions.Count);
							}
						}

						// Otherwise the extensions the requester placed in the request's extension
						// attribute are reused; the DataSize check separates a decoded attribute
						// from the untouched buffer returned when the attribute is missing.
						using (CryptData extAttr = this.GetExtensionAttribute(ref reqInfo)) {
							if (extAttr.DataSize > 0) {
								var data1 = (CERT_EXTENSIONS)Marshal.PtrToStructure(extAttr.Data, typeof(CERT_EXTENSIONS));
								return this.InternalCreateSigned(issuer, reqInfo.Subject, serialNumber, data1.rgExtension, data1.cExtension);
							}
						}

						// With no extensions from either source, the certificate is issued without
						// any.
						return this.InternalCreateSigned(issuer, reqInfo.Subject, serialNumber, IntPtr.Zero, 0);
					} finally {
						if (key != HCRYPTKEY.Zero) {
							CryptWin32.CryptDestroyKey(key);
						}

						if (context != HCRYPTPROV.Zero) {
							CryptWin32.CryptReleaseContext(context, 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds and signs a certificate whose issuer name is taken from the issuer certificate
		/// and whose signature is made with that certificate's private key. The subject public key
		/// is exported from the KeyName container opened by CreateContext, and the result is bound
		/// to that container with SetPrivateKey. The subject blob and extension array are
		/// referenced by pointer, so they must stay valid until signing finishes.
		/// </summary>
		private Certificate InternalCreateSigned(Certificate issuer, CRYPT_DATA_BLOB subject, string serialNumber, IntPtr extensions, int extensionCount) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			Certificate cert = null;
			try {
				this.CreateContext(ref context, ref key);

				CERT_INFO certInfo = new CERT_INFO();
				// The serial blob points into snData, so signing has to happen inside this using
				// block.
				using (CryptData snData = this.GetSerialNumberData(serialNumber)) {
					certInfo.SerialNumber.pbData = snData.Data;
					certInfo.SerialNumber.cbData = snData.DataSize;

					// The Subject blob read here points into the issuer certificate's memory, so
					// the issuer must stay undisposed during this call; that name becomes the new
					// Issuer field.
					var issuerInfo = (CERT_INFO)Marshal.PtrToStructure(issuer.Context.pCertInfo, typeof(CERT_INFO));
					this.FillCertInfo(ref certInfo, subject, issuerInfo.Subject);

					// KeyType is cast straight to the CryptoAPI key spec, both for exporting the
					// public key and for binding the private key.
					ALG_ID alg = (ALG_ID)this.KeyType;
					using (CryptData pubData = this.GetPublicKeyInfo(context, alg)) {
						certInfo.SubjectPublicKeyInfo = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pubData.Data, typeof(CERT_PUBLIC_KEY_INFO));

						HCRYPTPROV issuerContext = HCRYPTPROV.Zero;
						ALG_ID issuerAlg = ALG_ID.NONE;
						// Throws CryptError when the issuer has no accessible private key; on
						// success issuerAlg holds the key spec the issuer's key actually uses, and
						// that spec is passed to SignAndEncodeCert.
						this.GetCertificatePrivateKey(issuer.ContextPtr, ref issuerContext, ref issuerAlg);

						// Extensions are set after FillCertInfo because FillCertInfo clears them.
						certInfo.rgExtension = extensions;
						certInfo.cExtension = extensionCount;

						using (CryptData encData = this.SignAndEncodeCert(issuerContext, issuerAlg, ref certInfo)) {
							cert = new Certificate(encData.Data, encData.DataSize);
							try {
								// Associates the new certificate with the KeyName container; if
								// that fails the certificate is disposed and the error propagates,
								// while the finally block still releases the context.
								cert.SetPrivateKey(this.KeyName, this.CSP, this.ProviderType, (int)this.KeyType);
							} catch (Exception) {
								if (cert != null) {
									cert.Dispose();
								}

								throw;
							}
						}
					}
				}
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}

			return cert;
		}

		/// <summary>
		/// Finds the request attribute with this OID and decodes its value as CERT_EXTENSIONS into
		/// the returned buffer, size first and then data. The caller owns and disposes the result;
		/// when the attribute is absent the buffer comes back with nothing allocated, and on any
		/// failure it is disposed here before the exception continues.
		/// </summary>
		private CryptData GetExtensionAttribute(ref CERT_REQUEST_INFO reqInfo) {
			var extAttr = new CryptData();
			try {
				IntPtr pAttr = CryptWin32.CertFindAttribute("1.3.6.1.4.1.311.2.1.14", reqInfo.cAttribute, reqInfo.rgAttribute);
				if (pAttr != IntPtr.Zero) {
					var attr = (CRYPT_ATTRIBUTE)Marshal.PtrToStructure(pAttr, typeof(CRYPT_ATTRIBUTE));
					// Only the first entry of the attribute's value array is decoded.
					var extValue = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(attr.rgValue, typeof(CRYPT_DATA_BLOB));

					int cbData = 0;
					if (!CryptWin32.CryptDecodeObject(
									CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
									"1.3.6.1.4.1.311.2.1.14",
									extValue.pbData,
									extValue.cbData,
									0,
									IntPtr.Zero,
									ref cbData)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptDecodeObject"), CryptWin32.GetLastError());
					}

					extAttr.Allocate(cbData);
					if (!CryptWin32.CryptDecodeObject(
									CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
									"1.3.6.1.4.1.311.2.1.14",
									extValue.pbData,
									extValue.cbData,
									0,
									extAttr.Data,
									ref cbData)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptDecodeObject"), CryptWin32.GetLastError());
					}
					// The buffer is cut to the byte count the second call reports, which can be
					// smaller than the first estimate; the other size-then-fill helpers do the
					// same.
					extAttr.Reduce(cbData);
				}

				return extAttr;
			} catch (Exception) {
				if (extAttr != null) {
					extAttr.Dispose();
				}

				throw;
			}
		}

		/// <summary>
		/// Exports the KeyType key of container name as an unencrypted PRIVATEKEYBLOB, since no
		/// export key is given; CryptExportKey fails, and CryptError is thrown, when the key was
		/// not created exportable. Both handles are released in the finally block whether or not
		/// the export succeeds.
		/// </summary>
		private byte[] InternalExportKey(string name) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			try {
				if (!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, 0)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

				if (!CryptWin32.CryptGetUserKey(context, (ALG_ID)this.KeyType, ref key)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptGetUserKey"), CryptWin32.GetLastError());
				}

				int cbData = 0;
				if (!CryptWin32.CryptExportKey(key, HCRYPTKEY.Zero, (int)CRYPT.PRIVATEKEYBLOB, 0, new IntPtr(0), ref cbData)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptExportKey"), CryptWin32.GetLastError());
				}

				using (CryptData data = new CryptData(cbData)) {
					if (!CryptWin32.CryptExportKey(key, HCRYPTKEY.Zero, (int)CRYPT.PRIVATEKEYBLOB, 0, data.Data, ref cbData)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptExportKey"), CryptWin32.GetLastError());
					}

					data.Reduce(cbData);
					return data.ToBytes();
				}
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// Imports a key blob into container name, opening the container or creating it when
		/// opening fails. A container that already holds a KeyType key is rejected with code -3, so
		/// an existing key is not replaced. The imported key stays in the container after its
		/// handle is destroyed.
		/// </summary>
		private void InternalImportKey(string name, byte[] bytes) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY existKey = HCRYPTKEY.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			try {
				// Short-circuit order: the second call, which creates the container, runs only
				// when opening an existing one fails.
				if (!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, 0) &&
					!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, CryptApi.CryptWin32.CRYPT_NEWKEYSET)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

				if (CryptWin32.CryptGetUserKey(context, (ALG_ID)this.KeyType, ref existKey)) {
					throw new CryptError("A key with such name already exists", -3);
				}

				using (CryptData data = new CryptData()) {
					data.FromBytes(bytes);
					// existKey is still zero here because the lookup failed, so the blob is
					// imported without a decryption key, matching the unencrypted blob
					// InternalExportKey produces.
					if (!CryptWin32.CryptImportKey(context, data.Data, data.DataSize, existKey, 1, ref key)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptImportKey"), CryptWin32.GetLastError());
					}
				}
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (existKey != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(existKey);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// Generates a new exportable key pair of keySpec in the context's container and returns
		/// its handle; the caller destroys the handle while the key itself stays in the container.
		/// </summary>
		private HCRYPTKEY GenerateKey(HCRYPTPROV context, ALG_ID keySpec) {
			// CryptGenKey reads the key size in bits from the upper 16 bits of the flags; the
			// default 1024 gives 1024 << 16 = 0x04000000, combined with the exportable bit.
			int flags = (this.KeyLength << 16) | CryptApi.CryptWin32.CRYPT_EXPORTABLE;

			HCRYPTKEY key = HCRYPTKEY.Zero;
			if (!CryptWin32.CryptGenKey(context, keySpec, flags, ref key)) {
				throw new CryptError(CryptWin32.GetLastErrorText("CryptGenKey"), CryptWin32.GetLastError());
			}

			return key;
		}

		/// <summary>
		/// Opens the container named by KeyName, or, when KeyName is empty, invents a name, creates
		/// the container and generates its key. Only the generating branch returns a key handle;
		/// otherwise key stays zero and the container's existing key is used through the context.
		/// The caller releases both handles, and because KeyName is written back, the next call
		/// opens the same container.
		/// </summary>
		private void CreateContext(ref HCRYPTPROV context, ref HCRYPTKEY key) {
			if (StringUtils.IsEmpty(this.KeyName)) {
				// The name is an uppercase GUID in braces, for example
				// {0F8FAD5B-D9CB-469F-A165-70867728950E}.
				this.KeyName = "{" + StringUtils.UpperCase(Guid.NewGuid().ToString()) + "}";

				if (!CryptWin32.CryptAcquireContext(ref context, this.KeyName, this.CSP, this.ProviderType, CryptApi.CryptWin32.CRYPT_NEWKEYSET)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

				key = this.GenerateKey(context, (ALG_ID)this.KeyType);

			} else {
				if (!CryptWin32.CryptAcquireContext(ref context, this.KeyName, this.CSP, this.ProviderType, 0)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}
			}
		}

		/// <summary>
		/// Converts an X.500 distinguished-name string such as "CN=Test, O=Example" into an encoded
		/// name blob the caller owns. CertStrToNameW is called once for the size and once to fill;
		/// a string it cannot parse throws CryptError, and the buffer is disposed before the
		/// exception leaves.
		/// </summary>
		private CryptData GenerateSubject(string subject) {
			var data = new CryptData();
			try {
				int cbName = 0;

				if (!CryptWin32.CertStrToNameW(
								CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								subject,
								CryptApi.CryptWin32.CERT_X500_NAME_STR,
								IntPtr.Zero,
								IntPtr.Zero,
								ref cbName,
								IntPtr.Zero)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertStrToNameW"), CryptWin32.GetLastError());
				}

				data.Allocate(cbName);

				if (!CryptWin32.CertStrToNameW(
								CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								subject,
								CryptApi.CryptWin32.CERT_X500_NAME_STR,
								IntPtr.Zero,
								data.Data,
								ref cbName,
								IntPtr.Zero)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertStrToNameW"), CryptWin32.GetLastError());
				}
				data.Reduce(cbName);

				return data;
			} catch (Exception) {
				if (data != null) {
					data.Dispose();
				}

				throw;
			}
		}

		/// <summary>
		/// Fills the fields shared by both certificate creation paths: validity from ValidFrom and
		/// ValidTo, subject and issuer blobs, version 3 and SHA-1 with RSA. The blobs are copied by
		/// pointer only, so their buffers must outlive the signing call, and the extension fields
		/// and unique ids are cleared, so anything set there earlier is lost.
		/// </summary>
		private void FillCertInfo(ref CERT_INFO certInfo, CRYPT_DATA_BLOB subject, CRYPT_DATA_BLOB issuer) {
			// ToFileTime converts the local DateTime to a UTC file time, the form CERT_INFO keeps
			// validity in.
			certInfo.NotBefore = this.ValidFrom.ToFileTime();
			certInfo.NotAfter = this.ValidTo.ToFileTime();

			certInfo.Subject.cbData = subject.cbData;
			certInfo.Subject.pbData = subject.pbData;

			certInfo.Issuer.cbData = issuer.cbData;
			certInfo.Issuer.pbData = issuer.pbData;

			certInfo.dwVersion = CryptWin32.CERT_V3;
			certInfo.SignatureAlgorithm.pszObjId = CryptWin32.SZ_OID_RSA_SHA1RSA;
			certInfo.SignatureAlgorithm.Parameters.cbData = 0;

			certInfo.cExtension = 0;
			certInfo.rgExtension = IntPtr.Zero;

			certInfo.IssuerUniqueId.cbData = 0;
			certInfo.SubjectUniqueId.cbData = 0;
		}

		/// <summary>
		/// Exports the public key of the context's keySpec key as a CERT_PUBLIC_KEY_INFO in a
		/// buffer the caller owns; callers read the structure straight out of it, and its pointers
		/// reach into that same buffer, so it must stay alive until signing is done.
		/// </summary>
		private CryptData GetPublicKeyInfo(HCRYPTPROV context, ALG_ID alg) {
			var data = new CryptData();
			try {
				int cbInfo = 0;
				if (!CryptWin32.CryptExportPublicKeyInfo(
								context,
								alg,
								CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								IntPtr.Zero,
								ref cbInfo)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptExportPublicKeyInfo"), CryptWin32.GetLastError());
				}

				data.Allocate(cbInfo);
				if (!CryptWin32.CryptExportPublicKeyInfo(
								context,
								alg,
								CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								data.Data,
								ref cbInfo)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptExportPublicKeyInfo"), CryptWin32.GetLastError());
				}

				data.Reduce(cbInfo);

				return data;
			} catch (Exception) {
				if (data != null) {
					data.Dispose();
				}

				throw;
			}
		}

		/// <summary>
		/// Signs certInfo with the context's key and returns the encoded certificate in a buffer
		/// the caller owns. The structure is copied into unmanaged memory so that a pointer to its
		/// SignatureAlgorithm field can be passed alongside it; the sizing call and the filling
		/// call use the same copy.
		/// </summary>
		private CryptData SignAndEncodeCert(HCRYPTPROV context, ALG_ID alg, ref CERT_INFO certInfo) {
			var data = new CryptData();
			try {
				int cb = 0;

				int X509_CERT_TO_BE_SIGNED = 1;
				int X509_CERT = 2;

				IntPtr pCertInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_INFO)));
				try {
					Marshal.StructureToPtr(certInfo, pCertInfo, false);

					// OffsetOf gives the field's byte offset in the marshalled layout; adding it
					// to the block address points at SignatureAlgorithm inside the copy.
					IntPtr pSignAlg = Marshal.OffsetOf(typeof(CERT_INFO), "SignatureAlgorithm");
					pSignAlg = new IntPtr(pCertInfo.ToInt64() + pSignAlg.ToInt64());

					if (!CryptWin32.CryptSignAndEncodeCertificate(
									context,
									alg,
									X509_CERT_TO_BE_SIGNED,
									X509_CERT,
									pCertInfo,
									pSignAlg,
									IntPtr.Zero,
									IntPtr.Zero,
									ref cb)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptSignAndEncodeCertificate"), CryptWin32.GetLastError());
					}

					data.Allocate(cb);

					if (!CryptWin32.CryptSignAndEncodeCertificate(
									context,
									alg,
									X509_CERT_TO_BE_SIGNED,
									X509_CERT,
									pCertInfo,
									pSignAlg,
									IntPtr.Zero,
									data.Data,
									ref cb)) {
						throw new CryptError(CryptWin32.GetLastErrorText("CryptSignAndEncodeCertificate"), CryptWin32.GetLastError());
					}

					data.Reduce(cb);

				} finally {
					// The unmanaged copy is read back into certInfo before it is freed, on success
					// or failure, so the caller's struct reflects what the API left there.
					certInfo = (CERT_INFO)Marshal.PtrToStructure(pCertInfo, typeof(CERT_INFO));
					Marshal.FreeHGlobal(pCertInfo);
				}

				return data;
			} catch (Exception) {
				if (data != null) {
					data.Dispose();
				}

				throw;
			}
		}

		/// <summary>
		/// Signs and encodes a certificate request with the context's key, size first and then
		/// data, using X509 encoding only; the structures are passed by reference, so reqInfo's
		/// blobs and attribute array must stay valid for the call.
		/// </summary>
		private CryptData SignAndEncodeRequest(HCRYPTPROV context, ALG_ID alg, ref CERT_REQUEST_INFO reqInfo, ref CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm) {
			var data = new CryptData();
			try {
				int cb = 0;

				if (!CryptWin32.CryptSignAndEncodeCertificate(
								context,
								alg,
								CryptWin32.X509_ASN_ENCODING,
								CryptWin32.X509_CERT_REQUEST_TO_BE_SIGNED,
								ref reqInfo,
								ref signatureAlgorithm,
								IntPtr.Zero,
								IntPtr.Zero,
								ref cb)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptSignAndEncodeCertificate"), CryptWin32.GetLastError());
				}

				data.Allocate(cb);

				if (!CryptWin32.CryptSignAndEncodeCertificate(
								context,
								alg,
								CryptWin32.X509_ASN_ENCODING,
								CryptWin32.X509_CERT_REQUEST_TO_BE_SIGNED,
								ref reqInfo,
								ref signatureAlgorithm,
								IntPtr.Zero,
								data.Data,
								ref cb)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptSignAndEncodeCertificate"), CryptWin32.GetLastError());
				}

				data.Reduce(cb);

				return data;
			} catch (Exception) {
				if (data != null) {
					data.Dispose();
				}

				throw;
			}
		}

		/// <summary>
		/// Writes the encoded request raw or through CryptEncoder as a certificate request; nothing
		/// is written when the result is null or empty.
		/// </summary>
		private void SaveCSR(byte[] encodedRequest, Stream stream, bool base64Encode) {
			byte[] buffer = encodedRequest;
			if (base64Encode) {
				buffer = CryptEncoder.EncodeToBytes(buffer, CryptDataType.CertificateRequest);
			}

			if (buffer != null && buffer.Length > 0) {
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Derives a serial from the clock: the 64-bit tick count is truncated to its low 32 bits,
		/// made non-negative and formatted as uppercase hex with at least one digit, so 305419896
		/// gives "12345678". Math.Abs throws OverflowException if the truncated value is
		/// int.MinValue.
		/// </summary>
		private string GenerateSerialNumber() {
			int SN = (int)DateTime.Now.Ticks;
			SN = Math.Abs(SN);

			return SN.ToString("X1");
		}

		/// <summary>
		/// Turns a hex serial string into the serial blob CERT_INFO expects, generating one for an
		/// empty or blank string. The bytes are reversed because CryptoAPI keeps integers
		/// little-endian: "0A1B" becomes 0x0A,0x1B and then 0x1B,0x0A. The int overloads pass
		/// decimal text here, which is read as hex digits, so 12 becomes the serial 0x12.
		/// </summary>
		private CryptData GetSerialNumberData(string serialNumber) {
			var data = new CryptData();
			try {
				string serial = StringUtils.Trim(serialNumber);
				if (StringUtils.IsEmpty(serial)) {
					serial = this.GenerateSerialNumber();
				}
				byte[] bytes = Utils.HexToBytes(serial);
				Array.Reverse(bytes);
				data.FromBytes(bytes);

				return data;
			} catch (Exception) {
				data.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Acquires the provider holding the certificate's private key; alg goes in as the key spec
		/// and is replaced by the spec the provider reports for that key. Throws CryptError when
		/// the certificate has no usable private key.
		/// </summary>
		private void GetCertificatePrivateKey(IntPtr certificate, ref HCRYPTPROV context, ref ALG_ID alg) {
			int dwKeySpec = (int)alg;
			bool isCallerFreed = false;

			if (!CryptWin32.CryptAcquireCertificatePrivateKey(
							certificate,
							1,
							IntPtr.Zero,
							ref context,
							ref dwKeySpec,
							ref isCallerFreed)) {
				throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireCertificatePrivateKey"), CryptWin32.GetLastError());
			}

			alg = (ALG_ID)dwKeySpec;
		}

		/// <summary>
		/// Builds the trust chain for certificate, with hStore as an extra store searched for
		/// issuers and CertChainFlags applied. Each element is wrapped in a new Certificate,
		/// appended to certificateList and reported through CertificateVerified with its own error
		/// and info status; the overall status goes to trustStatus and trustInfo. The chain context
		/// is freed in the finally block, even when an event handler throws.
		/// </summary>
		private void GetCertificateChain(IntPtr hStore, Certificate certificate, ref int trustStatus, ref int trustInfo, CertificateList certificateList) {
			var ppChainContext = IntPtr.Zero;

			try {
				var chainPara = new CERT_CHAIN_PARA();
				chainPara.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_PARA));

				if (!CryptWin32.CertGetCertificateChain(0, certificate.ContextPtr, 0, hStore, ref chainPara, (int)this.CertChainFlags, 0, ref ppChainContext)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertGetCertificateChain"), CryptWin32.GetLastError());
				}

				var chainContext = (CERT_CHAIN_CONTEXT)Marshal.PtrToStructure(ppChainContext, typeof(CERT_CHAIN_CONTEXT));
				// Chains and elements are walked from the last index down; element 0 of a simple
				// chain is the end certificate, so the list runs from the root toward the end
				// certificate.
				for (var i = chainContext.cChain - 1; i >= 0; i--) {
					var simpleChain = (CERT_SIMPLE_CHAIN)Marshal.PtrToStructure(Marshal.ReadIntPtr(chainContext.rgpChain, i * IntPtr.Size), typeof(CERT_SIMPLE_CHAIN));

					for (var j = simpleChain.cElement - 1; j >= 0; j--) {
						var element = (CERT_CHAIN_ELEMENT)Marshal.PtrToStructure(Marshal.ReadIntPtr(simpleChain.rgpElement, j * IntPtr.Size), typeof(CERT_CHAIN_ELEMENT));
						var cert = new Certificate(element.pCertContext);
						certificateList.Add(cert);

						var e = new CertificateVerifiedEventArgs(cert, element.TrustStatus.dwErrorStatus, element.TrustStatus.dwInfoStatus);
						this.OnCertificateVerified(e);
					}

				}

				// An error status of zero means no trust errors were found, which is what Verify
				// tests.
				trustStatus = chainContext.TrustStatus.dwErrorStatus;
				trustInfo = chainContext.TrustStatus.dwInfoStatus;

			} finally {
				if (ppChainContext != IntPtr.Zero) {
					CryptWin32.CertFreeCertificateChain(ppChainContext);
				}
			}
		}

		/// <summary>
		/// Closes the open store and zeroes the handle, so a second call does nothing.
		/// </summary>
		private void CloseStore() {
			if (this.storeHandle != IntPtr.Zero) {

				CertificateStoreWin32.CertCloseStore(this.storeHandle, 0);
				this.storeHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Collects the extensions added to created certificates and requests: key usage when
		/// KeyUsage is positive and enhanced key usage when the array is non-empty; with the
		/// defaults none are added.
		/// </summary>
		private void GetExtensions(CertificateExtensions extensions) {
			if (this.KeyUsage > 0) {
				extensions.Add(new KeyUsageExtension(this.KeyUsage));
			}

			if (this.EnhancedKeyUsage != null && this.EnhancedKeyUsage.Length > 0) {
				extensions.Add(new EnhancedKeyUsageExtension(this.EnhancedKeyUsage));
			}
		}

		/// <summary>
		/// Trims whitespace and leading zeros so serials compare by value: " 00A1 " becomes "A1",
		/// while null and "000" both give "".
		/// </summary>
		private string NormalizeSerial(string serialNumber) {
			return (serialNumber?.Trim() ?? "").TrimStart('0');
		}

		/// <summary>
		/// Raises CertificateVerified through the component's handler list, once per chain element;
		/// a subclass can override it to observe each element.
		/// </summary>
		protected virtual void OnCertificateVerified(CertificateVerifiedEventArgs e) {
			((CertificateVerifiedEventHandler)Events[certificateVerified])?.Invoke(this, e);
		}

		/// <summary>
		/// Key identifying the CertificateVerified handlers in Component.Events.
		/// </summary>
		static readonly object certificateVerified = new object();

		public event CertificateVerifiedEventHandler CertificateVerified {
			add { Events.AddHandler(certificateVerified, value); }
			remove { Events.RemoveHandler(certificateVerified, value); }
		}

		/// <summary>
		/// Items is disposed only on an explicit Dispose, while the native store is closed in both
		/// paths because it is an unmanaged handle.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.Items != null) {
					this.Items.Dispose();
					this.Items = null;
				}
			}

			this.CloseStore();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets defaults matching the DefaultValue attributes: the current user's MY store, the
		/// default RSA provider, a 1024-bit key exchange key and an empty KeyName, so the first
		/// creation generates a container. No store is opened here, and ValidFrom and ValidTo are
		/// fixed at construction, to now and one year later.
		/// </summary>
		public CertificateStore() { 
			this.Items = new CertificateList(true);
			this.storeHandle = IntPtr.Zero;
			this.StoreName = "MY";
			this.StoreLocation = CertificateStoreLocation.CurrentUser;
			this.CSP = CryptWin32.MS_DEF_PROV;
			this.ProviderType = CryptWin32.PROV_RSA_FULL;
			this.KeyLength = 1024;
			this.KeyName = "";
			this.KeyType = CertificateKeyType.KeyExchange;
			this.ValidFrom = DateTime.Now;
			this.ValidTo = DateTime.Now.AddYears(1);
			this.CertChainFlags = CertificateChainVerifyFlags.None;
			this.KeyUsage = 0;
			this.EnhancedKeyUsage = null;
		}

		//
		// Open and close a certificate store
		//

		public void Open(string storeName) {
			// Closing first clears Items and releases any previous handle. CertOpenSystemStoreA
			// opens a current-user system store by name; when it fails no exception is thrown and
			// Items simply stays empty.
			this.Close();

			this.StoreName = storeName;
			this.StoreLocation = CertificateStoreLocation.CurrentUser;

			this.storeHandle = CertificateStoreWin32.CertOpenSystemStoreA(HCRYPTPROV.Zero, this.StoreName);
			if (this.storeHandle != IntPtr.Zero) {
				this.InternalLoad(this.storeHandle, false);
			}
		}

		/// <summary>
		/// Opens the named system store with storeLocation passed as the open flags and loads its
		/// certificates; a failed open also leaves Items empty without an exception.
		/// </summary>
		public void Open(string storeName, CertificateStoreLocation storeLocation) {
			this.Close();

			this.StoreName = storeName;
			this.StoreLocation = storeLocation;

			this.storeHandle = CertificateStoreWin32.CertOpenStore(CryptWin32.CERT_STORE_PROV_SYSTEM, CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING, HCRYPTPROV.Zero, (int)this.StoreLocation, this.StoreName);
			if (this.storeHandle != IntPtr.Zero) {
				this.InternalLoad(this.storeHandle, false);
			}
		}

		/// <summary>
		/// Adopts a handle opened elsewhere; this component closes it in Close, in the next Open
		/// and in Dispose, so the caller must not close it too.
		/// </summary>
		public void Open(IntPtr storeHandle) {
			this.Close();

			this.StoreName = "";
			this.StoreLocation = CertificateStoreLocation.CurrentUser;

			this.storeHandle = storeHandle;
			if (this.storeHandle != IntPtr.Zero) {
				this.InternalLoad(this.storeHandle, false);
			}
		}

		/// <summary>
		/// Empties Items and releases the store; the component can be opened again afterwards.
		/// </summary>
		public void Close() {
			this.Items.Clear();
			this.CloseStore();
		}

		//
		// Create, Export, and Sign certificates
		//

		public Certificate CreateSelfSigned(string subject, int serialNumber) {
			// A zero or negative number selects a generated serial; otherwise its decimal text is
			// passed on.
			if (serialNumber <= 0) {
				return CreateSelfSigned(subject, "");
			} else {
				return CreateSelfSigned(subject, serialNumber.ToString());
			}
		}

		/// <summary>
		/// Creates a certificate signed by its own key: the subject name serves as issuer too, and
		/// the key comes from the KeyName container, created with a new key when KeyName is empty.
		/// The result is bound to that container and returned without being added to Items or
		/// installed. The nested using blocks keep the subject, serial, public key and extension
		/// buffers alive until SignAndEncodeCert finishes, since certInfo points into them.
		/// </summary>
		public Certificate CreateSelfSigned(string subject, string serialNumber) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			Certificate cert = null;
			try {
				this.CreateContext(ref context, ref key);

				using (CryptData subjData = this.GenerateSubject(subject)) {
					CERT_INFO certInfo = new CERT_INFO();

					using (CryptData snData = this.GetSerialNumberData(serialNumber)) {
						certInfo.SerialNumber.pbData = snData.Data;
						certInfo.SerialNumber.cbData = snData.DataSize;

						CRYPT_DATA_BLOB data = new CRYPT_DATA_BLOB();
						data.cbData = subjData.DataSize;
						data.pbData = subjData.Data;

						this.FillCertInfo(ref certInfo, data, data);

						ALG_ID alg = (ALG_ID)this.KeyType;
						using (CryptData pubData = this.GetPublicKeyInfo(context, alg)) {
							certInfo.SubjectPublicKeyInfo = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pubData.Data, typeof(CERT_PUBLIC_KEY_INFO));

							using (CertificateExtensions extensions = new CertificateExtensions()) {
								this.GetExtensions(extensions);

								if (extensions.Count > 0) {
									certInfo.rgExtension = extensions.Extension;
									certInfo.cExtension = extensions.Count;
								}

								using (CryptData encData = this.SignAndEncodeCert(context, alg, ref certInfo)) {
									cert = new Certificate(encData.Data, encData.DataSize);
									try {
										cert.SetPrivateKey(this.KeyName, this.CSP, this.ProviderType, (int)alg);
									} catch (Exception) {
										if (cert != null) {
											cert.Dispose();
										}

										throw;
									}
								}
							}
						}
					}
				}
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}

			return cert;
		}

		/// <summary>
		/// Same serial rule as the self-signed overload: zero or negative means generated.
		/// </summary>
		public Certificate CreateSigned(Certificate issuer, string subject, int serialNumber) {
			if (serialNumber <= 0) {
				return CreateSigned(issuer, subject, "");
			} else {
				return CreateSigned(issuer, subject, serialNumber.ToString());
			}
		}

		/// <summary>
		/// Issues a certificate for subject signed by issuer, whose private key must be accessible.
		/// The encoded subject and extension list sit in using blocks around InternalCreateSigned,
		/// which refers to both by pointer.
		/// </summary>
		public Certificate CreateSigned(Certificate issuer, string subject, string serialNumber) {
			using (CryptData subjData = this.GenerateSubject(subject)) {
				CRYPT_DATA_BLOB data = new CRYPT_DATA_BLOB();
				data.cbData = subjData.DataSize;
				data.pbData = subjData.Data;

				using (CertificateExtensions extensions = new CertificateExtensions()) {
					this.GetExtensions(extensions);

					if (extensions.Count > 0) {
						return this.InternalCreateSigned(issuer, data, serialNumber, extensions.Extension, extensions.Count);

					} else {
						return this.InternalCreateSigned(issuer, data, serialNumber, IntPtr.Zero, 0);
					}
				}
			}
		}

		/// <summary>
		/// Creates or overwrites requestFile and writes the request base64 encoded.
		/// </summary>
		public void CreateCSR(string subject, string requestFile) {
			using (Stream csrFile = new FileStream(requestFile, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				this.CreateCSR(subject, csrFile, true);
			}
		}

		/// <summary>
		/// Writes a certificate request for subject signed with the KeyName container's key,
		/// creating container and key when KeyName is empty. That KeyName must be kept, because
		/// ImportSignedCSR binds the issued certificate to the container it names. Extensions
		/// travel as one encoded attribute, and the attribute and its data stay alive in using
		/// blocks until the request is signed.
		/// </summary>
		public void CreateCSR(string subject, Stream request, bool base64Encode) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			try {
				this.CreateContext(ref context, ref key);

				using (CryptData subData = this.GenerateSubject(subject)) {
					CERT_REQUEST_INFO reqInfo = new CERT_REQUEST_INFO();
					reqInfo.dwVersion = CryptWin32.CERT_V3;
					reqInfo.Subject.cbData = subData.DataSize;
					reqInfo.Subject.pbData = subData.Data;
					reqInfo.cAttribute = 0;
					reqInfo.rgAttribute = IntPtr.Zero;

					ALG_ID alg = (ALG_ID)this.KeyType;
					using (CryptData pubData = this.GetPublicKeyInfo(context, alg)) {
						reqInfo.SubjectPublicKeyInfo = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pubData.Data, typeof(CERT_PUBLIC_KEY_INFO));

						CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm = new CRYPT_ALGORITHM_IDENTIFIER();
						signatureAlgorithm.pszObjId = CryptWin32.SZ_OID_RSA_SHA1RSA;
						signatureAlgorithm.Parameters.cbData = 0;

						using (CertificateExtensions extensions = new CertificateExtensions()) {
							this.GetExtensions(extensions);

							using (CryptData extAttrData = new CryptData()) {
								using (CryptAttribute attr = new CryptAttribute()) {

									// Without extensions the request carries no attributes.
									if (extensions.Count > 0) {
										CERT_EXTENSIONS exts = new CERT_EXTENSIONS();
										exts.rgExtension = extensions.Extension;
										exts.cExtension = extensions.Count;

										int cb = 0;
										// Size-then-fill encoding of the extension list under the
										// attribute's OID.
										if (!CryptWin32.CryptEncodeObject(
														CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
														"1.3.6.1.4.1.311.2.1.14",
														ref exts,
														IntPtr.Zero,
														ref cb)) {
											throw new CryptError(CryptWin32.GetLastErrorText("CryptEncodeObject"), CryptWin32.GetLastError());
										}

										extAttrData.Allocate(cb);
										if (!CryptWin32.CryptEncodeObject(
														CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
														"1.3.6.1.4.1.311.2.1.14",
														ref exts,
														extAttrData.Data,
														ref cb)) {
											throw new CryptError(CryptWin32.GetLastErrorText("CryptEncodeObject"), CryptWin32.GetLastError());
										}
										extAttrData.Reduce(cb);

										attr.SetAttribute("1.3.6.1.4.1.311.2.1.14", extAttrData);
										reqInfo.cAttribute = 1;
										reqInfo.rgAttribute = attr.GetAttribute();
									}

									using (CryptData encData = this.SignAndEncodeRequest(context, alg, ref reqInfo, ref signatureAlgorithm)) {
										this.SaveCSR(encData.ToBytes(), request, base64Encode);
									}
								}
							}
						}
					}
				}
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// The file overloads open requestFile read-only and hand the stream to the matching stream
		/// overload.
		/// </summary>
		public Certificate SignCSR(Certificate issuer, string requestFile, int serialNumber) {
			using (Stream csrFile = new FileStream(requestFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				return this.SignCSR(issuer, csrFile, serialNumber);
			}
		}

		public Certificate SignCSR(Certificate issuer, string requestFile, string serialNumber) {
			using (Stream csrFile = new FileStream(requestFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				return this.SignCSR(issuer, csrFile, serialNumber);
			}
		}

		/// <summary>
		/// Zero or negative serial means generated, as in CreateSelfSigned.
		/// </summary>
		public Certificate SignCSR(Certificate issuer, Stream request, int serialNumber) {
			if (serialNumber <= 0) {
				return SignCSR(issuer, request, "");
			} else {
				return SignCSR(issuer, request, serialNumber.ToString());
			}
		}

		/// <summary>
		/// Reads everything from the current position to the end, so the stream must support Length
		/// and Position; an empty remainder returns null instead of throwing. The bytes go through
		/// CryptEncoder.DecodeBytes before InternalSignCSR decodes the request.
		/// </summary>
		public Certificate SignCSR(Certificate issuer, Stream request, string serialNumber) {
			int bytesRead = (int)(request.Length - request.Position);
			if (bytesRead <= 0) {
				return null;
			}
			var buffer = new byte[bytesRead];
			request.Read(buffer, 0, bytesRead);
			buffer = CryptEncoder.DecodeBytes(buffer);

			return InternalSignCSR(issuer, buffer, serialNumber);
		}

		//
		// Import, and Export certificates
		//

		public void ImportFromPFX(string fileName, string password) {
			// Imports with MakeExportable so the private keys loaded from the file can be exported
			// again.
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				this.ImportFromPFX(file, password, CertificateImportFlags.MakeExportable);
			}
		}

		public void ImportFromPFX(string fileName, string password, CertificateImportFlags flags) {
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				this.ImportFromPFX(file, password, flags);
			}
		}

		/// <summary>
		/// Loads the PFX into a temporary store and copies its certificates into Items with
		/// duplicates dropped; the temporary handle is closed afterwards while the loaded wrappers
		/// stay in Items.
		/// </summary>
		public void ImportFromPFX(Stream stream, string password, CertificateImportFlags flags) {
			using (CryptData data = new CryptData()) {
				data.FromStream(stream);

				var bytes = new CRYPT_DATA_BLOB();
				bytes.pbData = data.Data;
				bytes.cbData = data.DataSize;

				// An empty password is tried first as a string and then as a null pointer, because
				// files protected with an empty password and with none are not opened by the same
				// argument.
				var hStore = CryptWin32.PFXImportCertStore(ref bytes, password, (int)flags);
				if (hStore == IntPtr.Zero && StringUtils.IsEmpty(password)) {
					hStore = CryptWin32.PFXImportCertStore(ref bytes, IntPtr.Zero, (int)flags);
				}
				if (hStore == IntPtr.Zero) {
					throw new CryptError(CryptWin32.GetLastErrorText("PFXImportCertStore"), CryptWin32.GetLastError());
				}

				try {
					this.InternalLoad(hStore, true);
				} finally {
					CertificateStoreWin32.CertCloseStore(hStore, 0);
				}
			}
		}

		public void ImportFromCER(string fileName) {
			using (Stream inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				this.ImportFromCER(inputFile);
			}
		}

		/// <summary>
		/// Reads the rest of the stream, passes it through CryptEncoder.DecodeBytes and adds the
		/// certificate to Items; an empty stream is ignored without error.
		/// </summary>
		public void ImportFromCER(Stream stream) {
			var bytesRead = (int)(stream.Length - stream.Position);
			if (bytesRead <= 0) {
				return;
			}
			var buffer = new byte[bytesRead];
			stream.Read(buffer, 0, bytesRead);
			buffer = CryptEncoder.DecodeBytes(buffer);
			this.InternalImportCER(buffer);
		}

		public void ImportSignedCSR(string fileName) {
			using (Stream csrFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				this.ImportSignedCSR(csrFile);
			}
		}

		/// <summary>
		/// Like ImportFromCER, but the imported certificate is also bound to the KeyName container,
		/// so KeyName must still name the container whose key signed the request.
		/// </summary>
		public void ImportSignedCSR(Stream stream) {
			var bytesRead = (int)(stream.Length - stream.Position);
			if (bytesRead <= 0) {
				return;
			}
			var buffer = new byte[bytesRead];
			stream.Read(buffer, 0, bytesRead);
			buffer = CryptEncoder.DecodeBytes(buffer);
			this.InternalImportCER(buffer).SetPrivateKey(this.KeyName, this.CSP, this.ProviderType, (int)this.KeyType);
		}

		public void ImportFromMessage(string fileName) {
			using (Stream inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				this.ImportFromMessage(inputFile);
			}
		}

		public void ImportFromMessage(Stream stream) {
			using (var data = new CryptData()) {
				data.FromStream(stream);
				ImportFromMessage(data);
			}
		}

		/// <summary>
		/// Opens a store over the certificates carried in the signed message in data, loads them
		/// into Items with duplicates dropped and closes the store; a message that cannot be parsed
		/// throws CryptError.
		/// </summary>
		public void ImportFromMessage(CryptData data) {
			IntPtr hStore = CryptWin32.CryptGetMessageCertificates(
							CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
							HCRYPTPROV.Zero,
							0,
							data.Data,
							data.DataSize);

			if (hStore == IntPtr.Zero) {
				throw new CryptError(CryptWin32.GetLastErrorText("CryptGetMessageCertificates"), CryptWin32.GetLastError());
			}

			try {
				this.InternalLoad(hStore, true);
			} finally {
				CertificateStoreWin32.CertCloseStore(hStore, 0);
			}
		}

		public void ExportToPFX(Certificate certificate, string fileName, string password) {
			using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				this.ExportToPFX(certificate, file, password, false);
			}
		}

		public void ExportToPFX(Certificate certificate, string fileName, string password, bool includeAll) {
			using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				this.ExportToPFX(certificate, file, password, includeAll);
			}
		}

		/// <summary>
		/// Adds each listed certificate to hStore and throws at the first failure; certificates
		/// added before it stay in the store.
		/// </summary>
		private void AddCertificatesToStore(IntPtr hStore, CertificateList certificateList) {
			foreach (Certificate cert in certificateList) {
				if (!CryptWin32.CertAddCertificateContextToStore(hStore, cert.ContextPtr, 1, IntPtr.Zero)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertAddCertificateContextToStore"), CryptWin32.GetLastError());
				}
			}
		}

		/// <summary>
		/// Builds a temporary in-memory store and exports it as PFX with private keys. A null
		/// certificate exports every item; with includeAll the certificate's chain, built against
		/// its own store, is exported, otherwise the certificate alone. The output size comes from
		/// a first call with a null buffer, and the memory store is closed whatever happens.
		/// </summary>
		public void ExportToPFX(Certificate certificate, Stream stream, string password, bool includeAll) {
			IntPtr hStore = CertificateStoreWin32.CertOpenStore(CertificateStoreWin32.CERT_STORE_PROV_MEMORY, 0, HCRYPTPROV.Zero, 0, IntPtr.Zero);
			if (hStore == IntPtr.Zero) {
				throw new CryptError(CryptWin32.GetLastErrorText("CertOpenStore"), CryptWin32.GetLastError());
			}

			try {
				if (certificate != null) {
					if (includeAll) {
						int trustStatus = 0;
						int trustInfo = 0;
						using (var chain = new CertificateList(true)) {
							GetCertificateChain(certificate.Context.hCertStore, certificate, ref trustStatus, ref trustInfo, chain);
							AddCertificatesToStore(hStore, chain);
						}
					} else {
						if (!CryptWin32.CertAddCertificateContextToStore(hStore, certificate.ContextPtr, 1, IntPtr.Zero)) {
							throw new CryptError(CryptWin32.GetLastErrorText("CertAddCertificateContextToStore"), CryptWin32.GetLastError());
						}
					}
				} else {
					AddCertificatesToStore(hStore, this.Items);
				}

				var bytes = new CRYPT_DATA_BLOB();
				bytes.pbData = IntPtr.Zero;
				bytes.cbData = 0;
				if (!CryptWin32.PFXExportCertStoreEx(hStore, ref bytes, password, IntPtr.Zero, CryptWin32.EXPORT_PRIVATE_KEYS)) {
					throw new CryptError(CryptWin32.GetLastErrorText("PFXExportCertStoreEx"), CryptWin32.GetLastError());
				}

				using (CryptData data = new CryptData(bytes.cbData)) {
					bytes.pbData = data.Data;
					if (!CryptWin32.PFXExportCertStoreEx(hStore, ref bytes, password, IntPtr.Zero, CryptWin32.EXPORT_PRIVATE_KEYS)) {
						throw new CryptError(CryptWin32.GetLastErrorText("PFXExportCertStoreEx"), CryptWin32.GetLastError());
					}
					data.Reduce(bytes.cbData);
					data.ToStream(stream);
				}
			} finally {
				CertificateStoreWin32.CertCloseStore(hStore, 0);
			}
		}

		public void ExportToCER(Certificate certificate, string fileName) {
			using (Stream outputFile = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				this.ExportToCER(certificate, outputFile, true);
			}
		}

		/// <summary>
		/// Writes the encoded certificate raw or base64 encoded through CryptEncoder; an empty
		/// result writes nothing.
		/// </summary>
		public void ExportToCER(Certificate certificate, Stream stream, bool base64Encode) {
			byte[] buffer = this.InternalExportCER(certificate);
			if (base64Encode) {
				buffer = CryptEncoder.EncodeToBytes(buffer, CryptDataType.Certificate);
			}

			if (buffer != null && buffer.Length > 0) {
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		//
		// Certificate chain routines
		//

		public CertificateList GetCertificateChain(Certificate certificate) {			
			// Returns a new list the caller must dispose, ordered root first, and fires
			// CertificateVerified per element; on failure the partial list is disposed before
			// rethrowing. Issuers are searched in the certificate's own store.
			CertificateList chain = new CertificateList(true);
			try {
				int trustStatus = 0;
				int trustInfo = 0;

				GetCertificateChain(certificate.Context.hCertStore, certificate, ref trustStatus, ref trustInfo, chain);

				return chain;
			} catch (Exception) {
				chain.Dispose();
				throw;
			}

		}
		
		/// <summary>
		/// Copies extraCerts into a temporary memory store that chain building searches, and
		/// returns true when the chain error status is zero, passing both statuses back. The chain
		/// wrappers serve only the events and are disposed before returning.
		/// </summary>
		public bool Verify(Certificate certificate, CertificateList extraCerts, ref int trustStatus, ref int trustInfo) {
			IntPtr hStore = CertificateStoreWin32.CertOpenStore(CertificateStoreWin32.CERT_STORE_PROV_MEMORY, 0, HCRYPTPROV.Zero, 0, IntPtr.Zero);
			if (hStore == IntPtr.Zero) {
				throw new CryptError(CryptWin32.GetLastErrorText("CertOpenStore"), CryptWin32.GetLastError());
			}

			try {
				using (CertificateList chain = new CertificateList(true)) {

					AddCertificatesToStore(hStore, extraCerts);

					GetCertificateChain(hStore, certificate, ref trustStatus, ref trustInfo, chain);

					return (trustStatus == 0);
				}
			} finally {
				CertificateStoreWin32.CertCloseStore(hStore, 0);
			}
		}

		/// <summary>
		/// Same check, with issuers searched in the store the certificate's context came from.
		/// </summary>
		public bool Verify(Certificate certificate, ref int trustStatus, ref int trustInfo) {
			using (CertificateList chain = new CertificateList(true)) {
				GetCertificateChain(certificate.Context.hCertStore, certificate, ref trustStatus, ref trustInfo, chain);

				return (trustStatus == 0);
			}
		}

		/// <summary>
		/// Discards the statuses and reports only the verdict.
		/// </summary>
		public bool Verify(Certificate certificate) {
			int trustStatus = 0;
			int trustInfo = 0;
			return Verify(certificate, ref trustStatus, ref trustInfo);
		}

		//
		// Installing the certificate
		//

		public void Install(Certificate certificate) {
			// Adds the certificate to the open store, or, when none is open, to the system store
			// named by StoreName and StoreLocation, opened for this call only. A failed open is
			// reported through the same CryptError as a failed add.
			IntPtr hStore = IntPtr.Zero;
			IntPtr hStoreUsed = this.storeHandle;
			try {
				if (hStoreUsed == IntPtr.Zero) {
					hStore = CertificateStoreWin32.CertOpenStore(
									CertificateStoreWin32.CERT_STORE_PROV_SYSTEM, 
									CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
									HCRYPTPROV.Zero,
									(int)this.StoreLocation,
									this.StoreName);
					hStoreUsed = hStore;
				}

				if (hStoreUsed == IntPtr.Zero || !CryptWin32.CertAddCertificateContextToStore(hStoreUsed, certificate.ContextPtr, 1, IntPtr.Zero)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertAddCertificateContextToStore"), CryptWin32.GetLastError());
				}

			} finally {
				if (hStore != IntPtr.Zero) {
					// Only the temporarily opened store is closed; the component's own handle
					// stays open.
					CertificateStoreWin32.CertCloseStore(hStore, CertificateStoreWin32.CERT_CLOSE_STORE_FORCE_FLAG);
				}

			}
		}

		/// <summary>
		/// Deletes the certificate from the store its context belongs to. A duplicate is passed
		/// because CertDeleteCertificateFromStore frees the context it receives, which keeps the
		/// Certificate's own context valid. Items is not updated.
		/// </summary>
		public void Uninstall(Certificate certificate) {
			if (!CryptWin32.CertDeleteCertificateFromStore(CryptWin32.CertDuplicateCertificateContext(certificate.ContextPtr))) {
				throw new CryptError(CryptWin32.GetLastErrorText("CertDeleteCertificateFromStore"), CryptWin32.GetLastError());
			}
		}

		/// <summary>
		/// Looks the certificate up by the issuer and serial number in its CERT_INFO, in the open
		/// store or the configured system store; the found context is freed and only the boolean is
		/// returned.
		/// </summary>
		public bool IsInstalled(Certificate certificate) {
			var retVal = false;
			IntPtr hStore = IntPtr.Zero;
			IntPtr hStoreUsed = this.storeHandle;
			try {
				if (hStoreUsed == IntPtr.Zero) {
					hStore = CertificateStoreWin32.CertOpenStore(
									CertificateStoreWin32.CERT_STORE_PROV_SYSTEM,
									CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
									HCRYPTPROV.Zero,
									(int)this.StoreLocation,
									this.StoreName);
					hStoreUsed = hStore;
				}

				if (hStoreUsed == IntPtr.Zero) {
					throw new CryptError(CryptWin32.GetLastErrorText("CertOpenStore"), CryptWin32.GetLastError());
				}

				IntPtr cert = CryptWin32.CertGetSubjectCertificateFromStore(
								hStoreUsed, CryptWin32.X509_ASN_ENCODING | CryptWin32.PKCS_7_ASN_ENCODING,
								certificate.Context.pCertInfo);

				retVal = (cert != IntPtr.Zero);
				if (retVal) {
					CryptWin32.CertFreeCertificateContext(cert);
				}

			} finally {
				if (hStore != IntPtr.Zero) {
					CertificateStoreWin32.CertCloseStore(hStore, 0);
				}
			}
			return retVal;
		}

		//
		// Finding an existing certificate
		//

		public Certificate CertificateByEmail(string email) {
			// The CertificateBy methods wrap the matching Find methods and throw CryptError with
			// code -2 instead of returning null; none of them requires a private key.
			var cert = this.FindByEmail(email);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateByIssuedTo(string issuedTo) {
			var cert = this.FindByIssuedTo(issuedTo);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateBySerialNo(string serialNumber, string issuedBy) {
			var cert = this.FindBySerialNo(serialNumber, issuedBy);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateByThumbprint(string thumbprint) {
			var cert = this.FindByThumbprint(thumbprint);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateBySKI(string subjectKeyIdentifier) {
			var cert = this.FindBySKI(subjectKeyIdentifier);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateByIssuerSerial(string issuer, string serialNumber) {
			var cert = this.FindByIssuerSerial(issuer, serialNumber);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}

		public Certificate CertificateBySubject(string subject) {
			var cert = this.FindBySubject(subject);
			if (cert == null) {
				throw new CryptError("The specified certificate not found", -2);
			}
			return cert;
		}
		
		/// <summary>
		/// Each Find method returns the first match in Items order, comparing case-insensitively
		/// with the invariant culture, or null; the overloads without requirePrivateKey accept
		/// certificates with or without one.
		/// </summary>
		public Certificate FindByEmail(string email) {
			return this.FindByEmail(email, false);
		}

		/// <summary>
		/// With requirePrivateKey, certificates whose PrivateKey is empty are skipped. Certificates
		/// without an email are skipped too, so an empty search string matches nothing.
		/// </summary>
		public Certificate FindByEmail(string email, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (!StringUtils.IsEmpty(cert.Email)) {
					if (string.Compare(cert.Email, email, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
						return cert;
					}
				}
			}
			return null;
		}

		public Certificate FindByIssuedTo(string issuedTo) {
			return this.FindByIssuedTo(issuedTo, false);
		}

		public Certificate FindByIssuedTo(string issuedTo, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (!StringUtils.IsEmpty(cert.IssuedTo)) {
					if (string.Compare(cert.IssuedTo, issuedTo, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
						return cert;
					}
				}
			}
			return null;
		}

		public Certificate FindBySerialNo(string serialNumber, string issuedBy) {
			return this.FindBySerialNo(serialNumber, issuedBy, false);
		}

		/// <summary>
		/// An empty issuedBy matches any issuer. Serials are compared as text, so "00A1" does not
		/// match "A1" here, unlike FindByIssuerSerial; InternalLoad relies on this method for
		/// duplicate detection.
		/// </summary>
		public Certificate FindBySerialNo(string serialNumber, string issuedBy, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (!StringUtils.IsEmpty(issuedBy)) {
					if (StringUtils.IsEmpty(cert.IssuedBy) || string.Compare(cert.IssuedBy, issuedBy, true, System.Globalization.CultureInfo.InvariantCulture) != 0) {
						continue;
					}
				}
				if (!StringUtils.IsEmpty(cert.SerialNumber)) {
					if (string.Compare(cert.SerialNumber, serialNumber, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
						return cert;
					}
				}
			}
			return null;
		}

		public Certificate FindByThumbprint(string thumbprint) {
			return this.FindByThumbprint(thumbprint, false);
		}

		public Certificate FindByThumbprint(string thumbprint, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (!StringUtils.IsEmpty(cert.Thumbprint)) {
					if (string.Compare(cert.Thumbprint, thumbprint, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
						return cert;
					}
				}
			}
			return null;
		}

		public Certificate FindBySKI(string subjectKeyIdentifier) {
			return this.FindBySKI(subjectKeyIdentifier, false);
		}

		public Certificate FindBySKI(string subjectKeyIdentifier, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (!StringUtils.IsEmpty(cert.SubjectKeyIdentifier)) {
					if (string.Compare(cert.SubjectKeyIdentifier, subjectKeyIdentifier, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
						return cert;
					}
				}
			}
			return null;
		}

		public Certificate FindByIssuerSerial(string issuer, string serialNumber) {
			return FindByIssuerSerial(issuer, serialNumber, false);
		}
		
		/// <summary>
		/// The issuer may match either form returned by GetIssuer, and serials are normalised on
		/// both sides, so "00a1" finds a certificate whose serial is "A1".
		/// </summary>
		public Certificate FindByIssuerSerial(string issuer, string serialNumber, bool requirePrivateKey) {
			var normalizedSN = NormalizeSerial(serialNumber);
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (string.Compare(cert.GetIssuer(false), issuer, true, System.Globalization.CultureInfo.InvariantCulture) != 0 
					&& string.Compare(cert.GetIssuer(true), issuer, true, System.Globalization.CultureInfo.InvariantCulture) != 0) {
					continue;
				}
				if (string.Compare(NormalizeSerial(cert.SerialNumber), normalizedSN, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
					return cert;
				}
			}
			return null;
		}

		public Certificate FindBySubject(string subject) {
			return FindBySubject(subject, false);
		}

		/// <summary>
		/// The subject may match either form returned by GetSubject.
		/// </summary>
		public Certificate FindBySubject(string subject, bool requirePrivateKey) {
			foreach (Certificate cert in this.Items) {
				if (requirePrivateKey && StringUtils.IsEmpty(cert.PrivateKey)) {
					continue;
				}
				if (string.Compare(cert.GetSubject(false), subject, true, System.Globalization.CultureInfo.InvariantCulture) == 0
					|| string.Compare(cert.GetSubject(true), subject, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
					return cert;
				}
			}
			return null;
		}

		//
		// Keys manipulation
		//

		public void CreateKey(string name) {
			// Opens container name or creates it, refuses with code -3 when it already holds a
			// KeyType key, and otherwise generates one of KeyLength bits; the handle is destroyed
			// and the key persists in the container.
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			try {
				if (!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, 0) &&
					!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, CryptApi.CryptWin32.CRYPT_NEWKEYSET)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

				if (CryptWin32.CryptGetUserKey(context, (ALG_ID)this.KeyType, ref key)) {
					throw new CryptError("A key with such name already exists", -3);
				}

				key = this.GenerateKey(context, (ALG_ID)this.KeyType);

			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// CRYPT_DELETEKEYSET removes the whole container with every key in it, not only the
		/// KeyType key.
		/// </summary>
		public void DeleteKey(string name) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			try {
				if (!CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, CryptApi.CryptWin32.CRYPT_DELETEKEYSET)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

			} finally {
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// Lists container names of the configured provider through a context that opens no
		/// container. The first call with a null buffer yields the buffer size needed for names,
		/// each later call fills nameBuffer, and the loop ends when the provider reports no more;
		/// if the first call fails the list is returned empty.
		/// </summary>
		public System.Collections.IList GetKeyList() {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			try {
				if (!CryptWin32.CryptAcquireContext(ref context, IntPtr.Zero, this.CSP, this.ProviderType, CryptApi.CryptWin32.CRYPT_VERIFYCONTEXT)) {
					throw new CryptError(CryptWin32.GetLastErrorText("CryptAcquireContext"), CryptWin32.GetLastError());
				}

				int bufferLen = 0;
				GET_PROV_PARAM_ENUM_FLAGS flags = GET_PROV_PARAM_ENUM_FLAGS.CRYPT_FIRST;

				StringCollectionEx list = new StringCollectionEx();

				if (CryptWin32.CryptGetProvParam(context, CryptApi.CryptWin32.PP_ENUMCONTAINERS, IntPtr.Zero, ref bufferLen, (int)flags)) {
					byte[] nameBuffer = new byte[bufferLen];

					while (CryptWin32.CryptGetProvParam(context, CryptApi.CryptWin32.PP_ENUMCONTAINERS, nameBuffer, ref bufferLen, (int)flags)) {
						flags = GET_PROV_PARAM_ENUM_FLAGS.CRYPT_NEXT;

						// Names are null-terminated, so the text ends at the first zero byte.
						var nameEndIndex = Array.IndexOf(nameBuffer, (byte)0);
						var name = Translator.GetString(nameBuffer, 0, nameEndIndex, string.Empty);
						list.Add(name);

						// The call overwrote bufferLen with the length it used, so it is reset to
						// the full buffer size before the next call.
						bufferLen = nameBuffer.Length;
					}
				}

				return list;
			} finally {
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// Returns true only when the container exists and holds a KeyType key; failures give false
		/// rather than an exception.
		/// </summary>
		public bool KeyExists(string name) {
			HCRYPTPROV context = HCRYPTPROV.Zero;
			HCRYPTKEY key = HCRYPTKEY.Zero;
			try {
				bool result = CryptWin32.CryptAcquireContext(ref context, name, this.CSP, this.ProviderType, 0);
				if (result) {
					result = CryptWin32.CryptGetUserKey(context, (ALG_ID)this.KeyType, ref key);
				}
				return result;
			} finally {
				if (key != HCRYPTKEY.Zero) {
					CryptWin32.CryptDestroyKey(key);
				}
				if (context != HCRYPTPROV.Zero) {
					CryptWin32.CryptReleaseContext(context, 0);
				}
			}
		}

		/// <summary>
		/// Creates the wrapper without checking that the container exists.
		/// </summary>
		public CertificateKey GetKey(string name) {
			return new CertificateKey(name, this.CSP, this.ProviderType);
		}

		/// <summary>
		/// Writes the exported private key blob raw or encoded through CryptEncoder as an RSA
		/// private key.
		/// </summary>
		public void ExportKey(string name, Stream stream, bool base64Encode) {
			byte[] buffer = this.InternalExportKey(name);
			if (base64Encode) {
				buffer = CryptEncoder.EncodeToBytes(buffer, CryptDataType.RsaPrivateKey);
			}

			if (buffer != null && buffer.Length > 0) {
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Creates or overwrites fileName with the base64 form.
		/// </summary>
		public void ExportKey(string name, string fileName) {
			using (FileStream keyFile = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				ExportKey(name, keyFile, true);
			}
		}

		/// <summary>
		/// Reads the stream from its current position, decodes it through CryptEncoder and imports
		/// it; an empty stream imports nothing.
		/// </summary>
		public void ImportKey(string name, Stream stream) {
			var bytesRead = (int)(stream.Length - stream.Position);
			if (bytesRead <= 0) {
				return;
			}
			var buffer = new byte[bytesRead];
			stream.Read(buffer, 0, bytesRead);
			buffer = CryptEncoder.DecodeBytes(buffer);
			this.InternalImportKey(name, buffer);
		}

		public void ImportKey(string name, string fileName) {
			using (Stream keyFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				ImportKey(name, keyFile);
			}
		}

		//
		// Properties
		//

		[Browsable(false)]
		public CertificateList Items {
			// Certificates loaded or imported so far; set to null only in Dispose, after being
			// disposed.
			get;
			private set;
		}

		/// <summary>
		/// System store name opened by Open and used by Install and IsInstalled when no store is
		/// open.
		/// </summary>
		[DefaultValue("MY")]
		public string StoreName {
			get;
			set;
		}

		/// <summary>
		/// Passed as the store-open flags by the two-argument Open and by Install and IsInstalled.
		/// </summary>
		[DefaultValue(CertificateStoreLocation.CurrentUser)]
		public CertificateStoreLocation StoreLocation {
			get;
			set;
		}

		/// <summary>
		/// Provider name passed to every CryptAcquireContext call here, to SetPrivateKey and to
		/// GetKey.
		/// </summary>
		[DefaultValue(CryptWin32.MS_DEF_PROV)]
		public string CSP {
			get;
			set;
		}

		[DefaultValue(CryptWin32.PROV_RSA_FULL)]
		public int ProviderType {
			get;
			set;
		}

		/// <summary>
		/// Key container used when creating certificates and requests and when binding signed
		/// requests; when empty, the next creation generates a name and stores it here.
		/// </summary>
		[DefaultValue("")]
		public string KeyName { 
			get; 
			set; 
		}

		/// <summary>
		/// Key size in bits, placed in the upper half of the CryptGenKey flags; read only when a
		/// key is generated.
		/// </summary>
		[DefaultValue(1024)]
		public int KeyLength {
			get;
			set;
		}

		/// <summary>
		/// Cast to the CryptoAPI key spec for generating, finding, exporting and binding keys.
		/// </summary>
		[DefaultValue(CertificateKeyType.KeyExchange)]
		public CertificateKeyType KeyType {
			get;
			set;
		}

		/// <summary>
		/// Start of validity written by FillCertInfo and converted to UTC there.
		/// </summary>
		public DateTime ValidFrom {
			get;
			set;
		}

		public DateTime ValidTo {
			get;
			set;
		}

		/// <summary>
		/// Chain-building flags passed to CertGetCertificateChain by Verify, GetCertificateChain
		/// and ExportToPFX with includeAll.
		/// </summary>
		[DefaultValue(CertificateChainVerifyFlags.None)]
		public CertificateChainVerifyFlags CertChainFlags {
			get;
			set;
		}

		/// <summary>
		/// Key usage bits; only a positive value adds a key usage extension.
		/// </summary>
		[DefaultValue(0)]
		public int KeyUsage {
			get;
			set;
		}

		/// <summary>
		/// Enhanced key usage identifiers; a null or empty array adds no extension.
		/// </summary>
		[DefaultValue(null)]
		public string[] EnhancedKeyUsage {
			get;
			set;
		}
	}
}
