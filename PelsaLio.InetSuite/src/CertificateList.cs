using System;
using System.Collections;
using System.ComponentModel;


using PelsaLio.InetSuite.CryptApi;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Represents a list of certificates.
	/// </summary>
	/// <remarks>
	/// Certificates listed in a request response from the specified server.
	/// </remarks>	
	[ListBindable(BindableSupport.No)]
	public class CertificateList : CollectionBase, IDisposable
	{
		/// <summary>
		/// When true, the list disposes certificates as they leave it through Clear or RemoveAt.
		/// </summary>
		bool ownsObjects;

		/// <summary>
		/// Disposal only clears the list, which disposes members when the list owns them. The
		/// finalizer path never touches other managed objects.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing) 
			{
				Clear();
			}
		}

		/// <summary>
		/// Destroys the instance of the <see cref="CertificateList">CertificateList</see> class.
		/// </summary>
		~CertificateList()
		{
			Dispose(false);
		}

		/// <summary>
		/// Creates an instance of the <see cref="CertificateList">CertificateList</see> class.
		/// </summary>
		public CertificateList(bool ownsObjects)
		{
			this.ownsObjects = ownsObjects;
		}

		/// <summary>
		/// This method is invoked before the contents of a collection instance are cleared.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear ();

			if (ownsObjects) 
			{
				// OnClear runs before the items are removed, so List still holds the certificates
				// that are about to be dropped.
				foreach (object c in this.List) 
				{
					((Certificate)c).Dispose();
				}
			}
		}

		/// <summary>
		/// This method is invoked before an element is removed from the collection.
		/// </summary>
		protected override void OnRemove(int index, object theValue)
		{
			base.OnRemove (index, theValue);

			if (ownsObjects) 
			{
				Certificate cert = theValue as Certificate;
				cert.Dispose();
			}
		}

		/// <summary>
		/// Indexer method.
		/// </summary>
		public Certificate this[int index]
		{
			get
			{
				return (Certificate)InnerList[index];
			}
		}

		/// <summary>
		/// Adds an item to the collection .
		/// </summary>
		/// <param name="certificate">
		/// A <b>Certificate</b> object to add.
		/// </param>
		public void Add(Certificate certificate)
		{
			List.Add(certificate);
		}

		/// <summary>
		/// Adds an items to the collection .
		/// </summary>
		/// <param name="certificates">
		/// Array of <b>Certificate</b> objects to add.
		/// </param>
		public void AddRange(Certificate[] certificates)
		{
			foreach (Certificate cert in certificates)
			{
				this.Add(cert);
			}
		}
		/// <summary>
		/// Removes an item from the collection .
		/// </summary>
		/// <param name="certificate">
		/// A <b>Certificate</b> object to remove.
		/// </param>
		public void Remove(Certificate certificate)
		{
			// Remove always disposes the certificate, whatever ownsObjects says. Callers must not
			// use the object afterwards.
			List.Remove(certificate);
			certificate.Dispose();
		}

		/// <summary>
		/// Returns a certificate which is not the subject of other certificates in the list.
		/// </summary>
		/// <returns>
		/// Returns a certificate which is not the subject of other certificates in the list.
		/// </returns>
		public Certificate GetTopInChain()
		{
			Certificate retVal = null;
			foreach (Certificate cert1 in this)
			{
				bool isSubject = false;
				foreach (Certificate cert2 in this)
				{
					if ((cert1 != cert2) && (cert1.GetSubject(false) == cert2.GetIssuer(false)))
					{
						isSubject = true;
						break;
					}
				}

				if (!isSubject)
				{
					retVal = cert1;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Releases the resources occupied by the <see cref="CertificateList">CertificateList</see> class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
