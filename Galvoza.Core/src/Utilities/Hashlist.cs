using System;
using System.Collections;

namespace Galvoza.Core.Utilities
{
    #region Hashlist

    /// <summary>
    /// Hashtable that keeps its entries in the order they were added, so an entry can be reached
    /// by key or by position. Keys, Values and enumeration follow that order.
    /// </summary>
    public class Hashlist : IEnumerable
    {
        private Hashtable m_table = new Hashtable();
        private ArrayList m_keys = new ArrayList();

        public Hashlist()
        {
        }

        /// <summary>
        /// Adds an entry at the end; a key that is already present throws, as Hashtable.Add does.
        /// </summary>
        public void Add(object key, object value)
        {
            m_table.Add(key, value);
            m_keys.Add(key);
        }

        /// <summary>
        /// Value stored under key, or null if the key is absent. Setting an absent key adds it at
        /// the end.
        /// </summary>
        public object this[object key]
        {
            get { return m_table[key]; }
            set
            {
                if (!m_table.ContainsKey(key))
                    m_keys.Add(key);
                m_table[key] = value;
            }
        }

        /// <summary>
        /// Value at a position; an index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        public object this[int nIndex]
        {
            get { return m_table[m_keys[nIndex]]; }
            set { m_table[m_keys[nIndex]] = value; }
        }

        public void Remove(object key)
        {
            if (m_table.ContainsKey(key))
            {
                m_table.Remove(key);
                m_keys.Remove(key);
            }
        }

        /// <summary>
        /// Removes nCount entries starting at position nIndex.
        /// </summary>
        public void RemoveRange(int nIndex, int nCount)
        {
            for (int n = nIndex; n < nIndex + nCount; n++)
                m_table.Remove(m_keys[n]);
            m_keys.RemoveRange(nIndex, nCount);
        }

        public void Clear()
        {
            m_table.Clear();
            m_keys.Clear();
        }

        public bool Contains(object key)
        {
            return m_table.ContainsKey(key);
        }

        public int Count
        {
            get { return m_keys.Count; }
        }

        public ICollection Keys
        {
            get { return (ICollection)m_keys.Clone(); }
        }

        public ICollection Values
        {
            get
            {
                ArrayList aValues = new ArrayList(m_keys.Count);
                foreach (object key in m_keys)
                    aValues.Add(m_table[key]);
                return aValues;
            }
        }

        /// <summary>
        /// Copies the values, in order, into array from index on.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            Values.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return m_table.SyncRoot; }
        }

        /// <summary>
        /// Yields a DictionaryEntry per entry, in order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            ArrayList aEntries = new ArrayList(m_keys.Count);
            foreach (object key in m_keys)
                aEntries.Add(new DictionaryEntry(key, m_table[key]));
            return aEntries.GetEnumerator();
        }
    }

    #endregion Hashlist
}
