/*
 * Event data describing one change: its kind plus the column, item and subitem involved. The kind
 * is fixed by the constructor, while the three parts can be replaced later through their setters.
 */
using System;

namespace JaldeMex.CCTV.UI
{
    public class ChangedEventArgs : EventArgs
    {
        private RCColumn m_Column;
        private RCItem m_Item;
        private RCSubItem m_SubItem;
        private ChangedTypes m_ctType;

        /// <summary>
        /// Stores each argument exactly as passed, with no null checks, so handlers must allow for
        /// parts that are absent.
        /// </summary>
        public ChangedEventArgs(ChangedTypes ctType, RCColumn column, RCItem item, RCSubItem subItem)
        {
            m_Column = column;
            m_Item = item;
            m_SubItem = subItem;
            m_ctType = ctType;
        }

        public RCColumn Column
        {
            get { return m_Column; }
            set { m_Column = value; }
        }
        public RCItem Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }
        public RCSubItem SubItem
        {
            get { return m_SubItem; }
            set { m_SubItem = value; }
        }
        public ChangedTypes ChangedType
        {
            get { return m_ctType; }
        }
    }
}
