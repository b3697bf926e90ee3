namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Carries the name and type of a cache entry to delete; it holds no entry, only the key parts.
    /// </summary>
    public class DnsDeleteCacheEventArgs : DnsConnectionEventArgs
    {
        string name;
        int recordType;

        /// <summary>
        /// Constructs a new DnsDeleteCacheEventArgs object with the given parameters.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">The record name being deleted.</param>
        /// <param name="recordType">The type of the DNS record.</param>
        public DnsDeleteCacheEventArgs(UdpUserConnection connection, string name, int recordType)
            : base(connection)
        {
            // Both values are fixed at construction because the class exposes no setters.
            this.name = name;
            this.recordType = recordType;
        }

        /// <summary>
        /// Gets the record name being queried.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Gets the DNS record type being queried.
        /// </summary>
        public int RecordType
        {
            get
            {
                return recordType;
            }
        }
    }
}
