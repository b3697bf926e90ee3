namespace PelsaLio.InetSuite
{
	/// <summary>  
	/// The specific bounce signatures of the BounceChecker.CheckBounced method.  
	/// </summary>  
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class BounceCheckSignatures
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BounceCheckSignatures"/> class.
		/// </summary>
		public BounceCheckSignatures()
			: base()
		{
			// The constructor calls Clear, so a new instance starts with every signature list
			// null, matching the DefaultValue(null) attributes.
			Clear();
		}

		/// <summary>
		/// Clears all signatures.
		/// </summary>
		public virtual void Clear()
		{
			// Null means no signatures are set; the designer treats null as the default value and
			// does not serialize it.
			this.TemporaryFailed = null;
			this.Blocked = null;
			this.Failed = null;
		}

		/// <summary>
		/// Gets or sets the temporary failed signatures.
		/// </summary>
		/// <value>The temporary failed signatures.</value>
		[System.ComponentModel.DefaultValue(null)]
		public string[] TemporaryFailed
		{
			get;
			// The array is stored as given, without a copy, so later changes to the array are seen
			// here.
			set;
		}

		/// <summary>
		/// Gets or sets the blocked signatures.
		/// </summary>
		/// <value>The blocked signatures.</value>
		[System.ComponentModel.DefaultValue(null)]
		public string[] Blocked
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the failed signatures.
		/// </summary>
		/// <value>The failed signatures.</value>
		[System.ComponentModel.DefaultValue(null)]
		public string[] Failed
		{
			get;
			set;
		}
	}
}
