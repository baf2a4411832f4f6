/*
 * Immutable event data naming a click position by item index and column index. Both values are
 * stored unchecked, so handlers receive whatever the raiser passed.
 */
using System;

namespace JaldeMex.CCTV.UI
{
    public class ClickEventArgs : EventArgs
    {
        private int m_nItemIndex;
        private int m_nColumnIndex;

        public ClickEventArgs(int itemindex, int columnindex)
        {
            m_nItemIndex = itemindex;
            m_nColumnIndex = columnindex;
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
