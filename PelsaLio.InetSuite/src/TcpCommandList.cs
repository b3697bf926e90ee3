using System;
using System.Collections;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// List of predefined commands.
    /// </summary>
    public class TcpCommandList : ICollection
    {

        public TcpCommandList(TcpCommandServer server)
        {
            this.list = new Hashtable();
            this.Server = server;
        }

        private readonly Hashtable list;

        /// <summary>
        /// Gets the command object by name.
        /// </summary>
        public TcpCommandInfo this[string name]
        {
            get { return (TcpCommandInfo)list[name]; }
        }

        /// <summary>
        /// Adds a command to the collection.
        /// </summary>
        /// <param name="info">A command to add.</param>
        public TcpCommandInfo Add(TcpCommandInfo info)
        {
            // Hashtable.Add throws on a duplicate name. Keys are case-sensitive and parsed names
            // are upper-cased, so names should be registered in upper case.
            list.Add(info.Name, info);
            // The list owns the back-reference to the server; Remove and Clear reset it.
            info.server = this.Server;
            return info;
        }

        public TcpCustomCommandInfo AddCustomCommand(string name)
        {
            TcpCustomCommandInfo result = new TcpCustomCommandInfo(name);
            Add(result);
            return result;
        }

        /// <summary>
        /// Removes a command from the collection.
        /// </summary>
        /// <param name="name">Command name to remove.</param>
        public void Remove(string name)
        {
            // An unknown name makes the indexer return null, so this line throws
            // NullReferenceException.
            this[name].server = null;
            list.Remove(name);
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear()
        {
            foreach (TcpCommandInfo info in list.Values)
            {
                info.server = null;
            }
            list.Clear();
        }

        /// <summary>
        /// The parent server object.
        /// </summary>
        public TcpCommandServer Server
        {
            get;
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the TcpCommandList.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Enumerates DictionaryEntry pairs, not TcpCommandInfo objects.
            return list.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of commands contained in the TcpCommandList.
        /// </summary>
        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the TcpCommandList is synchronized..
        /// </summary>
        public bool IsSynchronized
        {
            get { return list.IsSynchronized; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the TcpCommandList.
        /// </summary>
        public object SyncRoot
        {
            get { return list.SyncRoot; }
        }

        /// <summary>
        /// Copies the entire TcpCommandList to a compatible one-dimensional Array, starting at the specified index of the target array.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            list.CopyTo(array, index);
        }
    }
}
