using System;
using System.Collections;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Column sorter for a ListView (set as its ListViewItemSorter). Compares the text of the
    /// sort column, the items' image indices, or the IComparable values kept in the sort
    /// column's sub-item Tag, ascending unless Order says otherwise.
    /// </summary>
    public class RCListViewSorter : IComparer
    {
        /// <summary>
        /// What the sorter compares.
        /// </summary>
        public enum SortOnItem
        {
            /// <summary>The sort column's text, ignoring case.</summary>
            Text,
            /// <summary>The item's ImageIndex.</summary>
            ImageIndex,
            /// <summary>The sort column's sub-item Tag (IComparable, such as a DateTime).</summary>
            SubItemTag
        }

        private int m_sortColumn = 0;
        private SortOrder m_order = SortOrder.Ascending;
        private SortOnItem m_sortOn = SortOnItem.Text;

        /// <summary>
        /// Index of the column that is compared.
        /// </summary>
        public int SortColumn
        {
            get { return m_sortColumn; }
            set { m_sortColumn = value; }
        }

        /// <summary>
        /// Ascending or Descending; None leaves the items unordered.
        /// </summary>
        public SortOrder Order
        {
            get { return m_order; }
            set { m_order = value; }
        }

        public SortOnItem SortOn
        {
            get { return m_sortOn; }
            set { m_sortOn = value; }
        }

        /// <summary>
        /// Descending after Ascending, else Ascending.
        /// </summary>
        public void ToggleSortOrder()
        {
            m_order = (m_order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
        }

        public int Compare(object x, object y)
        {
            ListViewItem itemX = (ListViewItem)x;
            ListViewItem itemY = (ListViewItem)y;
            int result;

            switch (m_sortOn)
            {
                case SortOnItem.ImageIndex:
                    result = itemX.ImageIndex.CompareTo(itemY.ImageIndex);
                    break;
                case SortOnItem.SubItemTag:
                    result = CompareTags(SubItemOf(itemX), SubItemOf(itemY));
                    break;
                default:
                    result = String.Compare(TextOf(itemX), TextOf(itemY), StringComparison.CurrentCultureIgnoreCase);
                    break;
            }

            switch (m_order)
            {
                case SortOrder.Ascending:
                    return result;
                case SortOrder.Descending:
                    return -result;
                default:
                    return 0;
            }
        }

        private ListViewItem.ListViewSubItem SubItemOf(ListViewItem item)
        {
            return (m_sortColumn >= 0 && m_sortColumn < item.SubItems.Count) ? item.SubItems[m_sortColumn] : null;
        }

        private string TextOf(ListViewItem item)
        {
            ListViewItem.ListViewSubItem subItem = SubItemOf(item);
            return (subItem == null) ? String.Empty : subItem.Text;
        }

        /// <summary>
        /// A missing sub-item or tag sorts before any value.
        /// </summary>
        private static int CompareTags(ListViewItem.ListViewSubItem x, ListViewItem.ListViewSubItem y)
        {
            object tagX = (x == null) ? null : x.Tag;
            object tagY = (y == null) ? null : y.Tag;

            if (tagX == null || tagY == null)
                return (tagX == null ? 0 : 1) - (tagY == null ? 0 : 1);

            IComparable comparable = tagX as IComparable;
            if (comparable != null)
                return comparable.CompareTo(tagY);

            return String.Compare(tagX.ToString(), tagY.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
