using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDANIX.Web.Hubs
{
    /// <summary>
    /// A multi-value dictionary
    /// </summary>
    public class ConnectionMapping<T>
    {
        /// <summary>
        /// Each key maps to a set of connection ids. A key exists only while its set is non-empty,
        /// because Remove drops a key when its last connection goes.
        /// </summary>
        private readonly Dictionary<T, HashSet<string>> _connections =
            new Dictionary<T, HashSet<string>>();

        /// <summary>
        /// Get count of UI clients connecting to GARDANIX
        /// </summary>
        public int Count
        {
            get
            {
                // Counts keys, not connections.
                return _connections.Count;
            }
        }
        
        /// <summary>
        /// Assign a connect Id for key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="connectionId"></param>
        public void Add(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (!_connections.TryGetValue(key, out connections))
                {
                    connections = new HashSet<string>();
                    _connections.Add(key, connections);
                }

                lock (connections)
                {
                    connections.Add(connectionId);
                }
            }
        }

        /// <summary>
        /// Get all connections associate with key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IEnumerable<string> GetConnections(T key)
        {
            HashSet<string> connections;
            lock (_connections)
            {
                if (_connections.TryGetValue(key, out connections))
                {
                    // Returns a copy, so callers can enumerate after the lock is released while
                    // other threads add or remove.
                    return connections.ToList();
                }
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Get Key by connection Id
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public T GetKeyByConnectionId(string connectionId)
        {
            lock (_connections)
            {
               // With no match this returns default(T), which is null for string keys. If several
               // keys hold the id, only the first one found is returned.
               return _connections.FirstOrDefault(x => x.Value.Contains(connectionId)).Key;
            }
        }

        /// <summary>
        /// Remove a connection of key, and the key when it has no connection left
        /// </summary>
        /// <param name="key"></param>
        /// <param name="connectionId"></param>
        public void Remove(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (!_connections.TryGetValue(key, out connections))
                {
                    // Removing from an unknown key does nothing.
                    return;
                }

                lock (connections)
                {
                    connections.Remove(connectionId);

                    if (connections.Count == 0)
                    {
                        _connections.Remove(key);
                    }
                }
            }
        }
        
        /// <summary>
        /// Check if the key is exist
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(T key)
        {
            lock (_connections)
            {
                return _connections.ContainsKey(key);
            }
        }
    }
}
