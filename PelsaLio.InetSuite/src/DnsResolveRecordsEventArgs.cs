namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Carries a record resolution request together with the response being built, so a handler can
    /// fill it directly.
    /// </summary>
    public class DnsResolveRecordsEventArgs : DnsConnectionEventArgs
    {
        string name;
        int recordType;
        /// <summary>
        /// Held by reference, so records a handler adds go into the caller's message.
        /// </summary>
        DnsMessage response;
        /// <summary>
        /// Starts false; a handler sets it to report that it has already filled the response.
        /// </summary>
        bool handled;

        /// <summary>
        /// Constructs a new DnsResolveRecordsEventArgs object with the specified parameters.
        /// </summary>
        /// <param name="connection">The connection object.</param>
        /// <param name="name">Name of the record.</param>
        /// <param name="recordType">DNS type of the record to be resolved.</param>
        /// <param name="response">DNS response object.</param>
        public DnsResolveRecordsEventArgs(UdpUserConnection connection, string name, int recordType, DnsMessage response)
            : base(connection)
        {
            this.name = name;
            this.recordType = recordType;
            this.response = response;
        }

        /// <summary>
        /// Gets the record name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Gets the DNS record type.
        /// </summary>
        public int RecordType
        {
            get
            {
                return recordType;
            }
        }

        /// <summary>
        /// Gets a reference to the DNS response.
        /// </summary>
        public DnsMessage Response
        {
            get
            {
                return response;
            }
        }

        /// <summary>
        /// Determines if the response is fully prepopulated.
        /// </summary>
        /// <returns><b>true</b> if response is fully set up; <b>false</b> otherwise.</returns>
        public bool Handled
        {
            get
            {
                return handled;
            }
            // Setting this to true claims that Response is complete as given.
            set
            {
                handled = value;
            }
        }

    }
}
