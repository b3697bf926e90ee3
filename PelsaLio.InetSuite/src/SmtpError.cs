using System;
using System.Collections;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// The exception that is thrown when SMTP error occurs.
	/// </summary>
	[Serializable]
	public class SmtpError : MailClientError
	{
		/// <summary>
		/// Error message: The data list is empty.
		/// </summary>
		public const string DataListInvalid = "The data list is empty";
		/// <summary>
		/// Error message: The recipient list is empty.
		/// </summary>
		public const string RcptListInvalid = "The recipient list is empty";
		/// <summary>
		/// Error message: There are recipients that failed to receive the message.
		/// </summary>
		public const string RecipientsFailed = "There are recipients that failed to receive the message";

		/// <summary>
		/// Error code: The data list is empty.
		/// </summary>
		public const int DataListInvalidCode = -200;
		/// <summary>
		/// Error code: The recipient list is empty.
		/// </summary>
		public const int RcptListInvalidCode = -201;
		/// <summary>
		/// Error code: There are recipients that failed to receive the message.
		/// </summary>
		public const int RecipientsFailedCode = -202;

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpError"/> class with a specified 
		/// message and error code.
		/// </summary>
		/// <param name="message"> A message that describes the error.</param>
		/// <param name="errorCode"> An integer that represents the error code.</param>
		public SmtpError(string message, int errorCode) : base (message, errorCode) 
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpError"/> class with a specified 
		/// message and error code and including inner exception.
		/// </summary>
		/// <param name="message"> A message that describes the error.</param>
		/// <param name="errorCode"> An integer that represents the error code.</param>
		/// <param name="exception"> The exception instance that caused the error.</param>
		public SmtpError(string message, int errorCode, Exception exception) : base (message, errorCode, exception) 
		{
		}
	}

	/// <summary>
	/// This class represents a failed recipient of a failed SMTP operation.
	/// </summary>
	public class FailedRecipient 
	{
		/// <summary>
		/// Fields are set only in the constructor, so a FailedRecipient is read-only.
		/// </summary>
		private string recipient;
		private string error;
		private int errorCode;

		/// <summary>
		/// Gets the failed recipient email address.
		/// </summary>
		public string Recipient
		{
			get {return recipient;}
		}

		/// <summary>
		/// Gets the error description of the failed operation for the recipient.
		/// </summary>
		public string Error 
		{
			get {return error;}
		}

		/// <summary>
		/// Gets the error code of the failed operation for the recipient.
		  /// </summary>
		public int ErrorCode 
		{
			get {return errorCode;}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="FailedRecipient"/> class with a specified
		/// recipient email address, error description and error code.
		/// </summary>
		/// <param name="recipient"> The recipient email address.</param>
		/// <param name="error"> The error description of the failed operation for the recipient.</param>
		/// <param name="errorCode"> The error code of the failed operation for the recipient.</param>
		public FailedRecipient(string recipient, string error, int errorCode) 
		{
			this.recipient = recipient;
			this.error = error;
			this.errorCode = errorCode;
		}
	}

	/// <summary>
	/// A strongly typed collection of <see cref="FailedRecipient"/> items.
	/// </summary>
	public class FailedRecipientList : ICollection 
	{
		private ArrayList list;

		/// <summary>
		/// Initializes a new instance of the <see cref='FailedRecipientList'/> class.
		/// </summary>
		public FailedRecipientList() 
		{
			list = new ArrayList();
		}

		/// <summary>
		/// Gets the <see cref='FailedRecipient'/> at a specified position in the list.
		/// </summary>
		public FailedRecipient this[int index] 
		{
			get {return (FailedRecipient) list[index];}
		}

		#region " List operations "

		/// <summary>
		/// Removes all elements from the <see cref="FailedRecipientList"/>. 
		/// </summary>
		public void Clear() 
		{
			list.Clear();
		}

		/// <summary>
		/// Adds the <see cref="FailedRecipient"/> to the end of the list.
		/// </summary>
		public void Add(FailedRecipient item) 
		{
			list.Add(item);
		}

		#endregion

		/// <summary>
		/// Converts the value of the FailedRecipientList to its equivalent string representation. 
		/// </summary>
		/// <returns>The string representation of the value of FailedRecipientList.</returns>
		public override string ToString() 
		{
			string s = string.Empty;
			foreach (FailedRecipient item in this) 
			{
				s += item.Recipient + ": (" + item.ErrorCode.ToString() + ") " + item.Error + "\r\n";
			}
			return s;
		}

		#region " ICollection implementation "

		/// <summary>
		/// Returns an enumerator that can iterate through the list.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> that iterates through the list.</returns>
		public IEnumerator GetEnumerator() 
		{
			// The enumerator comes from the inner ArrayList, so changing the list during
			// enumeration makes the enumerator throw.
			return list.GetEnumerator();
		}

		/// <summary>
		/// Copies the elements of the FailedRecipientList to an <see cref="Array"/>,
		/// starting at a particular Array index.
		  /// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from FailedRecipientList. 
		/// The Array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		public void CopyTo(Array array, int index) 
		{
			list.CopyTo(array, index);
		}

		/// <summary>
		/// Gets the number of items contained in the collection.
		  /// </summary>
		public int Count 
		{
			get {return list.Count;}
		}
		
		/// <summary>
		/// Gets whether the collection is synchronized (thread-safe).
		  /// </summary>
		public bool IsSynchronized 
		{
			// The inner ArrayList is created unsynchronized, so this reports false; callers that
			// share the list must lock SyncRoot themselves.
			get {return list.IsSynchronized;}
		}

		/// <summary>
		/// Gets an object to use to synchronize access to the collection.
		  /// </summary>
		public object SyncRoot 
		{
			get {return list.SyncRoot;}
		}
		#endregion
	}
}
