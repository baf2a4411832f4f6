/*
 * Immutable event data for a hover notification: the hover kind, the item and column indices, and
 * the list region under the pointer, all fixed at construction.
 */
using System;

namespace JaldeMex.CCTV.UI
{
    public class HoverEventArgs : EventArgs
    {
        private int m_nItemIndex;
        private int m_nColumnIndex;
        private RCControlListRegion m_Region;
        private HoverTypes m_HoverType;

        /// <summary>
        /// Stores the arguments unchecked, so out-of-range indices or a null region reach handlers
        /// unchanged.
        /// </summary>
        public HoverEventArgs(HoverTypes hovertype, int itemindex, int columnindex, RCControlListRegion region)
        {
            m_Region = region;
            m_nItemIndex = itemindex;
            m_nColumnIndex = columnindex;
            m_HoverType = hovertype;
        }

        public HoverTypes HoverType
        {
            get { return m_HoverType; }
        }
        public RCControlListRegion Region
        {
            get { return m_Region; }
        }
        public int ItemIndex
        {
            get { return m_nItemIndex; }
        }
        public int ColumnIndex
        {
            get { return m_nColumnIndex; }
        }
    }
}
