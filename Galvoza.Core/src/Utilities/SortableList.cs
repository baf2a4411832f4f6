using System;
using System.Collections;

namespace Galvoza.Core.Utilities
{
    #region SortableList

    /// <summary>
    /// List of IComparable objects kept in ascending order. Add puts an object after any equal
    /// ones, so equal objects stay in the order they were added.
    /// </summary>
    public class SortableList
    {
        private ArrayList m_list = new ArrayList();

        public SortableList()
        {
        }

        /// <summary>
        /// Inserts obj at its sorted position and returns that position.
        /// </summary>
        public int Add(object obj)
        {
            int nIndex = m_list.BinarySearch(obj);
            if (nIndex < 0)
                nIndex = ~nIndex;
            while (nIndex < m_list.Count && ((IComparable)m_list[nIndex]).CompareTo(obj) <= 0)
                nIndex++;
            m_list.Insert(nIndex, obj);
            return nIndex;
        }

        /// <summary>
        /// Removes the first entry that Equals obj.
        /// </summary>
        public void Remove(object obj)
        {
            m_list.Remove(obj);
        }

        public void RemoveAt(int nIndex)
        {
            m_list.RemoveAt(nIndex);
        }

        public void Clear()
        {
            m_list.Clear();
        }

        public bool Contains(object obj)
        {
            return m_list.Contains(obj);
        }

        /// <summary>
        /// Binary search: the position of an entry that compares equal to obj, else the bitwise
        /// complement of the position of the first entry greater than obj (Count if none).
        /// </summary>
        public int IndexOf(object obj)
        {
            return m_list.BinarySearch(obj);
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public object this[int nIndex]
        {
            get { return m_list[nIndex]; }
        }
    }

    #endregion SortableList
}
