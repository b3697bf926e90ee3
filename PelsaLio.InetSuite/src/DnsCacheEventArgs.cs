namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Carries the name and type of a cache lookup; a handler may supply the entry through
    /// CacheEntry.
    /// </summary>
    public class DnsCacheEventArgs : DnsConnectionEventArgs
    {
        string name;
        int recordType;
        /// <summary>
        /// Stays null until a handler assigns it, since the constructor never sets it.
        /// </summary>
        DnsCacheEntry cacheEntry;

        /// <summary>
        /// Constructs a new DnsCacheEventArgs object with the specified parameters.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">Name of the record.</param>
        /// <param name="recordType">The type of the DNS record.</param>
        public DnsCacheEventArgs(UdpUserConnection connection, string name, int recordType)
            : base(connection)
        {
            this.name = name;
            this.recordType = recordType;
        }

        /// <summary>
        /// Gets a record name being queried.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
        
        /// <summary>
        /// Gets a DNS record type being queried.
        /// </summary>
        public int RecordType
        {
            get
            {
                return recordType;
            }
        }

        /// <summary>
        /// Gets or sets a cache entry object.
        /// </summary>
        public DnsCacheEntry CacheEntry
        {
            get
            {
                return cacheEntry;
            }
            // Settable so the event's receiver can hand back the entry it found; null means
            // nothing was supplied.
            set
            {
                cacheEntry = value;
            }
        }
    }
}
