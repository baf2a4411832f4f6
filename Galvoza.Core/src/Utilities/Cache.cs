using System;
using System.Collections;

namespace Galvoza.Core.Utilities {
    #region Delegates
    /// <summary>
    /// Receives both the key and the removed value, so the handler needs no further lookup.
    /// </summary>
    public delegate void ObjectRemovedCallback(Cache sender, object key, object value);
    #endregion

    #region Cache
    /// <summary>
    /// Key/value store holding at most the given number of entries. Reading or setting an entry
    /// makes it the most recently used; adding to a full cache removes the least recently used
    /// entry and reports it through ObjectRemoved.
    /// </summary>
    public class Cache {
        private int m_nCapacity;
        private Hashtable m_table = new Hashtable();
        private ArrayList m_usage = new ArrayList();

        public event ObjectRemovedCallback ObjectRemoved;

        public Cache(int nCapacity) {
            m_nCapacity = nCapacity;
        }

        public bool Contains(object key) {
            lock (m_table) {
                return m_table.ContainsKey(key);
            }
        }

        /// <summary>
        /// Value under key, or null if it is not cached.
        /// </summary>
        public object this[object key] {
            get {
                lock (m_table) {
                    if (!m_table.ContainsKey(key))
                        return null;
                    Touch(key);
                    return m_table[key];
                }
            }
            set {
                object oldKey = null;
                object oldValue = null;
                bool fRemoved = false;
                lock (m_table) {
                    if (!m_table.ContainsKey(key) && m_table.Count >= m_nCapacity && m_usage.Count > 0) {
                        oldKey = m_usage[0];
                        oldValue = m_table[oldKey];
                        m_usage.RemoveAt(0);
                        m_table.Remove(oldKey);
                        fRemoved = true;
                    }
                    m_table[key] = value;
                    Touch(key);
                }
                // Fired outside the lock, so the handler may use the cache.
                if (fRemoved && ObjectRemoved != null)
                    ObjectRemoved(this, oldKey, oldValue);
            }
        }

        private void Touch(object key) {
            m_usage.Remove(key);
            m_usage.Add(key);
        }
    }
    #endregion
}
