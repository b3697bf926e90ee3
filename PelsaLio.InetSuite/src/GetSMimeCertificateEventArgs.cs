using System;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides data for the OnGetCertificate event
	/// </summary>
	public class GetSMimeCertificateEventArgs : GetCertificateEventArgs
	{
		private SMimeCertificateType certificateType;

		/// <summary>
		/// Initializes a new instance of the GetSMimeCertificateEventArgs class
		/// </summary>
		/// <param name="certificateType">Type of requested certificate</param>
		public GetSMimeCertificateEventArgs(SMimeCertificateType certificateType) :
			base()
		{
			// Fixed at construction, so handlers learn which certificate type is wanted but cannot
			// change it.
			this.certificateType = certificateType;
		}

		/// <summary>
		/// Gets the certificate type
		/// </summary>
		public SMimeCertificateType CertificateType {get {return certificateType;}}

	}
}
