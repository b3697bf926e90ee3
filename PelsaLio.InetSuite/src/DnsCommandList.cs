using System;
using System.Collections;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Maps record type codes to command handlers and assigns this list's server to each handler
    /// while it is in the list.
    /// </summary>
    public class DnsCommandList : ICollection
    {
        Hashtable list;
        DnsServer server;

        /// <summary>
        /// Constructs a new DnsCommandList object
        /// </summary>
        public DnsCommandList(DnsServer server)
        {
            list = new Hashtable();
            this.server = server;
        }

        /// <summary>
        /// Gets a DnsCommandInfo object with the specified code.
        /// </summary>
        /// <param name="code">The command code to get.</param>
        public DnsCommandInfo this[int code]
        {
            get
            {
                // Returns null for an unknown code rather than throwing.
                return list[code] as DnsCommandInfo;
            }
        }

        /// <summary>
        /// Adds a new DnsCommandInfo object to the list.
        /// </summary>
        /// <param name="info">A DnsCommandInfo object to add.</param>
        public void Add(DnsCommandInfo info)
        {
            // Hashtable.Add throws on a duplicate code, and the server is not assigned in that
            // case.
            list.Add(info.Code, info);
            info.server = this.Server;
        }

        /// <summary>
        /// Removes a DnsCommandInfo object specified by a code parameter.
        /// </summary>
        /// <param name="code">A code of DnsCommand To remove.</param>
        public void Remove(int code)
        {
            // An unknown code makes the indexer return null, so this line throws before the Remove
            // call.
            this[code].server = null;
            list.Remove(code);
        }

        /// <summary>
        /// Removes all DnsCommandInfo objects.
        /// </summary>
        public void Clear()
        {
            // Detaches every handler before the table is emptied.
            foreach (DnsCommandInfo info in list.Values)
            {
                info.server = null;
            }
            list.Clear();
        }

        /// <summary>
        /// Gets a reference to a parent DnsServer object.
        /// </summary>
        public DnsServer Server
        {
            get
            {
                return server;
            }
        }

        #region ICollection members

        /// <summary>
        /// Returns an enumerator to use to iterate through the collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Enumerates DictionaryEntry pairs, not DnsCommandInfo objects.
            return list.GetEnumerator();
        }
        
        /// <summary>
        /// Returns a number of elements in the list.
        /// </summary>
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Copies the list to a compatible one-dimensional Array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        public void CopyTo(Array array, int index)
        {
            // Copies DictionaryEntry items, matching the enumerator.
            list.CopyTo(array, index);
        }

        /// <summary>
        /// Returns <b>true</b> if the collection is synchronized, or <b>false</b> otherwise.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return list.IsSynchronized;
            }
        }

        /// <summary>
        /// Returns an object than can be used to lock this collection.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return list.SyncRoot;
            }
        }
        
        #endregion
    }
}
