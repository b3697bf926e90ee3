namespace PelsaLio.InetSuite
{
	/// <summary>  
	/// The results of bounced messages checking by the BounceChecker.CheckBounced method.  
	/// </summary>  
	public class BounceCheckResults
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="BounceCheckResults"/> class.
		/// </summary>
		public BounceCheckResults()
			: base()
		{
			// Every list is created here and never reassigned, because the setters are private, so
			// callers may add to any list without a null check.
			this.TemporaryFailed = new StringCollectionEx();
			this.Blocked = new StringCollectionEx();
			this.Failed = new StringCollectionEx();
			this.UnknownReason = new StringCollectionEx();
			this.All = new StringCollectionEx();
		}

		/// <summary>
		/// Clears all collections.
		/// </summary>
		public virtual void Clear()
		{
			// Clear empties the lists and keeps the same instances, so references that callers
			// already hold stay valid and become empty.
			this.TemporaryFailed.Clear();
			this.Blocked.Clear();
			this.Failed.Clear();
			this.UnknownReason.Clear();
			// All is cleared together with the other lists; clearing only some of them would leave
			// it holding addresses that are no longer in any category.
			this.All.Clear();
		}

		/// <summary>
		/// Gets the list of temporary failed email addresses.
		/// </summary>
		/// <value>The list of temporary failed email addresses.</value>
		public StringCollectionEx TemporaryFailed
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the list of blocked email addresses.
		/// </summary>
		/// <value>The list of blocked email addresses.</value>
		public StringCollectionEx Blocked
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the list of failed email addresses.
		/// </summary>
		/// <value>The list of failed email addresses.</value>
		public StringCollectionEx Failed
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the list of email addresses with the unknown bounce reasons.
		/// </summary>
		/// <value>The list of email addresses with the unknown bounce reasons.</value>
		public StringCollectionEx UnknownReason
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the full list of processed email addresses.
		/// </summary>
		/// <value>The full list of processed email addresses.</value>
		public StringCollectionEx All
		{
			// This list is filled separately from the category lists, so its count is not derived
			// from them.
			get;
			private set;
		}
	}
}
