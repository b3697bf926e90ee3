namespace PelsaLio.InetSuite.Debug {
	/// <summary>
	/// Specifies a direction of a procedure execution
	/// </summary>
	public enum LogEntryDirection
	{
		/// <summary>
		/// Indicates a starting point for a procedure.
		/// </summary>
		Enter,

		/// <summary>
		/// Indicates the exit point for a procedure.
		/// </summary>
		Leave,

		/// <summary>
		/// Indicates a point inside a procedure.
		/// </summary>
		Inside
	}

}
